/*
 * Shows one DeviceInfo as a row whose second column holds its comment, and hands out a
 * DeviceInfoPropertyBag built on first request. The constructor subscribes to the info's
 * ChangedEvent and Remove unsubscribes, so the row refreshes its texts on each change while it
 * exists.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using ControlsBase;

namespace SysaTix.ObjDir
{
    public class DeviceItem : TreeItem, IHaveProperties
    {
        private Eds.ObjDir.DeviceInfo deviceInfo = null;
        private DeviceInfoPropertyBag propertyBag = null;

        public DeviceItem(Eds.ObjDir.DeviceInfo deviceInfo)
            : base("DeviceInfo")
        {
            this.deviceInfo = deviceInfo;
            SubItems.Add(new ListViewItem.ListViewSubItem(this, deviceInfo.Comment));
            this.deviceInfo.ChangedEvent += new Eds.ObjDir.DeviceInfo.DeviceInfoDelegate(deviceInfo_ChangedEvent);
        }

        #region IHaveProperties Member

        public CanPropertyBag Property
        {
            get
            {
                if (propertyBag == null) propertyBag = new DeviceInfoPropertyBag(deviceInfo);
                return propertyBag;
            }
        }

        #endregion

        public override void Remove()
        {
            deviceInfo.ChangedEvent -= new Eds.ObjDir.DeviceInfo.DeviceInfoDelegate(deviceInfo_ChangedEvent);
            base.Remove();
        }

        private void deviceInfo_ChangedEvent(Eds.ObjDir.DeviceInfo sender, Eds.ObjDir.DeviceInfo.DeviceInfoEventArgs args)
        {
            // Index 1 is the subitem added in the constructor, because index 0 of a ListViewItem's
            // SubItems is the item's own text.
            SubItems[1].Text = deviceInfo.Comment;
            Text = RM.GetString("deviceInfo");
        }
    }
}
