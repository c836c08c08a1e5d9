/*
 * Declares creating and finding the tree Item for an object.
 */
using static DeviceNetEdsEditor.EdsTree;

namespace DeviceNetEdsEditor.Items
{
    interface IUseFolderHelper
    {
        Item CreateItem(object obj);
        Item FindItem(object obj);
    }
}
