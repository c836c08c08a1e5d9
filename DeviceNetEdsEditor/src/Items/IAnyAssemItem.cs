using Eds.DeviceNet;

namespace DeviceNetEdsEditor.Items
{
    /// <summary>
    /// Since both assemblies and parameter groups 
    /// have methods to add/remove elements, this interface is used
    /// to check for them and call methods uniformly where possible.
    /// </summary>
    interface IAnyAssemItem
    {
        void DoAddMember();
        void DoRemoveMember(AssemNode.Member member);
        bool DoMoveMember(AssemItem.Direction direction, AssemNode.Member member);
        bool CanMove { get; }
    }
}
