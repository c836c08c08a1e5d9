/*
 * Shows the devices of an attached BusInfo as an owner-drawn list, one 60-pixel row per device.
 * The list holds only index numbers, and each paint looks up the device by index under a lock on
 * the BusInfo, so the bus object stays the source of truth. Insert, remove and clear events
 * rebuild the index list, while device change events only repaint. Either is posted to the UI
 * thread with BeginInvoke when raised elsewhere. An Application.Idle handler enables the control
 * and sets its background by whether a BusInfo is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CanOpenProtocol;

namespace CanAccessControls {
    public class BusInfoList : ListBox {

        #region private data

        private delegate void RefreshItemsDelegate();
        /// <summary>
        /// Pen colour for the vertical state line and the online tick drawn in each row.
        /// </summary>
        private Color BusColor = SystemColors.ControlDarkDark;

        #endregion private data

        #region public properties

        private BusInfo busInfo;
        #endregion public properties

        #region public event definitions

        private delegate void InvalidateDelegate();

        #endregion public event definitions

        #region construction/destruction

        public BusInfoList(): base() {
            // Must match itemHeight in OnDrawItem, which lays out every row assuming 60 pixels;
            // OwnerDrawFixed routes all row painting through OnDrawItem.
            this.ItemHeight = 60;
            this.DrawMode = DrawMode.OwnerDrawFixed;
            Application.Idle += new EventHandler(Application_Idle);
        }

        ~BusInfoList() {
            DetachEvents();
        }

        protected override void Dispose(bool disposing) {
            // Goes through the property rather than the field so handlers are unsubscribed and the
            // item list is emptied.
            if (busInfo != null) BusInfo = null;
            if (disposing) Application.Idle -= new EventHandler(Application_Idle);
            base.Dispose(disposing);
        }

        #endregion construction/destruction

        #region public methods

        public BusInfo BusInfo {
            get { return busInfo; }
            set {
                // Unhooks from the previous bus before the swap, otherwise the old bus would keep
                // calling these handlers; RefreshItems then rebuilds rows for the new bus, or
                // leaves the list empty when value is null.
                DetachEvents();
                busInfo = value;
                AttachEvents();
                RefreshItems();
            }
        }

        #endregion public methods

        #region busInfo event handlers

        void AttachEvents() {
            if (busInfo != null) {
                busInfo.DeviceInserted += new BusInfo.DeviceEventHandler(busInfo_DeviceInserted);
                busInfo.DeviceRemoved += new BusInfo.DeviceEventHandler(busInfo_DeviceRemoved);
                busInfo.DevicesCleared += new EventHandler(busInfo_DevicesCleared);
                busInfo.DeviceChanged += new BusInfo.Device.DeviceEventHandler(busInfo_DeviceChanged);
            }
        }

        /// <summary>
        /// Removing with a new delegate instance works because delegate equality compares target
        /// object and method.
        /// </summary>
        void DetachEvents() {
            if (busInfo != null) {
                busInfo.DeviceInserted -= new BusInfo.DeviceEventHandler(busInfo_DeviceInserted);
                busInfo.DeviceRemoved -= new BusInfo.DeviceEventHandler(busInfo_DeviceRemoved);
                busInfo.DevicesCleared -= new EventHandler(busInfo_DevicesCleared);
                busInfo.DeviceChanged -= new BusInfo.Device.DeviceEventHandler(busInfo_DeviceChanged);
            }
        }

        /// <summary>
        /// Off the UI thread the rebuild is queued with BeginInvoke, so the raising thread does not
        /// wait for it.
        /// </summary>
        private void busInfo_DeviceInserted(object sender, BusInfo.DeviceEventArgs args) {
            if (this.InvokeRequired)
                this.BeginInvoke(new RefreshItemsDelegate(RefreshItems));
            else
                RefreshItems();
        }

        private void busInfo_DeviceRemoved(object sender, BusInfo.DeviceEventArgs args) {
            if (this.InvokeRequired)
                this.BeginInvoke(new RefreshItemsDelegate(RefreshItems));
            else
                RefreshItems();
        }

        private void busInfo_DevicesCleared(object sender, EventArgs e) {
            if (this.InvokeRequired)
                this.BeginInvoke(new RefreshItemsDelegate(RefreshItems));
            else
                RefreshItems();
        }

        /// <summary>
        /// Items are just the integers 0 to Length-1; three devices yield items 0, 1, 2, which
        /// OnDrawItem maps back to Devices[0..2] under the same lock.
        /// </summary>
        private void RefreshItems() {
            this.Items.Clear();
            if (this.busInfo == null) return;
            lock (busInfo) {
                for (int i = 0; i < busInfo.Devices.Length; i++) {
                    this.Items.Add(i);
                }
            }
        }

        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
        }

        private void UpdateSelection() {
        }

        /// <summary>
        /// Runs on every idle pass: with no bus attached the control is disabled and given the
        /// Control background colour.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e) {
            this.Enabled = busInfo != null;
            this.BackColor = this.Enabled ? SystemColors.Window : SystemColors.Control;
        }

        /// <summary>
        /// Only repaints the whole control; the item list is not rebuilt for this event.
        /// </summary>
        private void busInfo_DeviceChanged(BusInfo.Device sender, BusInfo.Device.ChangedElement changed) {
            if (this.InvokeRequired)
                this.BeginInvoke(new InvalidateDelegate(Invalidate));
            else
                Invalidate();
        }

        #endregion busInfo event handlers

        #region paint events

        private void DrawItemBackground(DrawItemEventArgs e) {
            Graphics g = e.Graphics;
            // Selected rows use a darker blue while the control has focus and a lighter one
            // otherwise.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
                using (SolidBrush b = new SolidBrush(this.Focused ? Color.LightSteelBlue : Color.LightBlue))
                    g.FillRectangle(b, e.Bounds);
            } else {
                using (SolidBrush b = new SolidBrush(this.BackColor))
                    g.FillRectangle(b, e.Bounds);
            }
        }

        private void DrawItemFocusRect(DrawItemEventArgs e) {
            Graphics g = e.Graphics;
            if ((e.State & DrawItemState.Focus) == DrawItemState.Focus) {
                Pen pen = Pens.DarkBlue;
                // One pixel is taken off width and height so the right and bottom edges stay
                // inside the row; ResetTransform drops OnDrawItem's translation because e.Bounds
                // is in control coordinates.
                Rectangle rect = new Rectangle(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width - 1, e.Bounds.Height - 1);
                g.ResetTransform();
                g.DrawRectangle(pen, rect);
            }
        }

        private bool DeviceOnline(BusInfo.Device device) {
            return device.IsNodeNumberValid;
        }


        protected override void OnDrawItem(DrawItemEventArgs e) {
            base.OnDrawItem(e);
            if (this.DesignMode) return;
            // Skips indices outside Items, such as -1 for an empty list.
            if (e.Index < 0 || e.Index >= this.Items.Count) return;
            DrawItemBackground(e);
            Graphics g = e.Graphics;
            g.ResetTransform();
            // From here on drawing uses row-local coordinates, with (0,0) at the row's top left
            // corner.
            g.TranslateTransform(e.Bounds.Left, e.Bounds.Top);
            int itemHeight = 60;
            int itemHeight2 = itemHeight / 2;
            int textColumn = 115;
            int nodeIdLinesOnlineY = 35;
            if (busInfo == null) return;
            // get a thread safe copy of the device reference
            BusInfo.Device device = null;
            lock (busInfo) {
                // Devices may have shrunk since Items was built; such a stale row keeps only its
                // background.
                if (busInfo.Devices.Length <= e.Index) return;
                device = busInfo.Devices[e.Index];
            }
            // draw state dial
            using (Pen pen = new Pen(BusColor, 3f)) {
                g.DrawLine(pen, 5, 0, 5, itemHeight);
                // horizontal if node is online
                if (DeviceOnline(device)) g.DrawLine(pen, 5, nodeIdLinesOnlineY, 40, nodeIdLinesOnlineY);
            }
            // The node number text ends just above the online tick at y=35: its top sits at 33
            // minus the font height.
            if (device.IsNodeNumberValid)
                g.DrawString(string.Format("#{0}", device.NodeNumber), e.Font, SystemBrushes.ControlText, 7f, nodeIdLinesOnlineY - 2 - e.Font.Height);
            // Draw device
            Image icon = VendorDB.Instance[device.VendorID][device.ProductCode].Image;
            // Centres the icon vertically: a 32-pixel image starts at (60-32)/2 = 14.
            if (icon != null) g.DrawImage(icon, 43, (itemHeight - icon.Height) / 2);
            if (device.IsVendorIDValid) {
                // The vendor line ends one pixel above the row middle (30) and the product line
                // starts one below it (31), both at x=115.
                g.DrawString(string.Format("{0} (0x{1:X})", VendorDB.Instance[device.VendorID].Name, device.VendorID), e.Font, SystemBrushes.ControlText, (float)textColumn, (float)(itemHeight2 - e.Font.Height - 1));
            }
            //Product line
            if (device.IsNameValid) {
                g.DrawString(string.Format("{0} (0x{1:X})", device.Name, device.ProductCode), e.Font, SystemBrushes.ControlText, (float)textColumn, (float)(itemHeight2 + 1));
            }
            DrawItemFocusRect(e);
        }

        #endregion

        #region mouse events

        // Right mouse clicking selects items just like left clicking
        protected override void OnMouseUp(MouseEventArgs e) {
            // A right click selects the row under the pointer, or -1 in empty space, which clears
            // the selection.
            if (e.Button == MouseButtons.Right) {
                this.SelectedIndex = GetItemAtPoint(new Point(e.X, e.Y));
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Linear scan over every item rectangle; returns -1 when none contains the point.
        /// </summary>
        int GetItemAtPoint(Point pt) {
            int items = this.Items.Count;
            for (int i = 0; i < items; i++)
                if (GetItemRectangle(i).Contains(pt))
                    return i;
            return -1;
        }

        protected override void OnSelectedIndexChanged(EventArgs e) {
            base.OnSelectedIndexChanged(e);
            UseNodeNumber(SelectedIndex);
        }

        void UseNodeNumber(int index) {
        }

        #endregion mouse events
    }
}
