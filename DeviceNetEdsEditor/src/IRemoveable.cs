/*
 * Lets an item delete a given value from a DnEds document.
 */
using Eds.DeviceNet;

namespace DeviceNetEdsEditor
{
    internal interface IRemoveable
    {
        void DoDelete(DnEds eds, object value);
    }
}
