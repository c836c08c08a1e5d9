/*
 * An AssemNode whose saved keyword starts with "ProxiedAssem" instead of "Assem"; everything else
 * is inherited.
 */
namespace Eds.DeviceNet
{
    public class ProxiedAssemNode : AssemNode
    {
        public ProxiedAssemNode(int number) : base(number)
        {
        }
        protected override string EntryPrefix
        {
            get { return "ProxiedAssem"; }
        }
    }
}
