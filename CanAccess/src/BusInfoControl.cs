/*
 * Hosts the bus device list with a tool bar and a right-click menu, and keeps it in step with the
 * open documents and the CAN interface. A scan runs off the UI thread and hands its result back
 * through BeginInvoke to RefreshAll, which merges the scanned devices into the current BusInfo.
 * The Application.Idle handler polls state: it enables buttons, shows or hides the vendor tools
 * and selects the device that matches the focused document. Selecting a device goes the other way
 * and activates its EDS document or passes its node number on. Context menu entries send CANopen
 * NMT frames or call into the selected BusInfo.Device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using CanComm;
using CanOpenProtocol;
using CanAccessControls;
using ControlsBase;
using ApplicationSettings;

namespace CanAccess
{
    public class BusInfoControl : UserControl
    {
        // Designer Controls
        private BusInfoList busInfoList;
        
        /// <summary>
        /// Model shown by busInfoList; the setter also subscribes to its DeviceChanged event, so
        /// both must always be assigned through the BusInfo property.
        /// </summary>
        private BusInfo busInfo;

        public BusInfo BusInfo
        {
            get 
            {
                return busInfo;
            }
            set 
            {
                // Unhooking the old instance first keeps a single DeviceChanged subscription, so a
                // replaced BusInfo can no longer push node numbers into documents.
                if (this.busInfo != null)
                    this.busInfo.DeviceChanged -= busInfo_DeviceChanged;
                this.busInfo = value;
                this.busInfoList.BusInfo = value;
                if (this.busInfo != null)
                    this.busInfo.DeviceChanged += busInfo_DeviceChanged;
            }
        }

        /// <summary>
        /// Values are indexes into menuImageList and must stay in the same order as the keys set in
        /// InitializeComponent: for example CanCommand is 3, which is "CANCommand.png", and Refresh
        /// is 10, which is "Refresh_16x.png".
        /// </summary>
        private enum MenuImage
        {
            Start = 0,
            Stop,
            Reset,
            CanCommand,
            CanAction,
            CanActionCyclic,
            CanActionCyclicRunning,            
            CanCommandCyclicRunning,
            CanCommandCyclic,
            Open,
            Refresh,
        }

        /// <summary>
        /// Swaps in a new BusInfo and tries to keep the user's selection. The selected device is
        /// looked up in the old model before the swap. In the new model it is found by Equals, not
        /// by reference. If no equal device exists and the device count is unchanged, the old index
        /// is restored. With 4 devices, index 2 selected and no match among 4 new devices, index 2
        /// is selected again.
        /// </summary>
        public void Select(BusInfo busInfo, BusInfo.Device add)
        {
            // Read from the old model, before the BusInfo assignment below replaces it.
            int c = BusInfo.Devices.Length;
            int selIndex = busInfoList.SelectedIndex;
            var sel = (selIndex >= 0 && selIndex < c) ? BusInfo.Devices[selIndex] : null;
            BusInfo = busInfo;
            if (sel == null)
                return;
            for (int i = 0; i < BusInfo.Devices.Length; i++)
            {
                var device = BusInfo.Devices[i];
                if (!device.Equals(sel))
                    continue;
                busInfoList.SelectedIndex = i;
                return;
            }
            if (c == BusInfo.Devices.Length)
                busInfoList.SelectedIndex = selIndex;
        }

        /// <summary>
        /// Public so the host can assign it. A null value only disables scanning in
        /// Application_Idle, but the NMT senders dereference it without a null check.
        /// </summary>
        public ActiveCanInterface CanInterface;
        private ToolStrip toolBar1;
        private ImageList imageList1;
        private System.ComponentModel.IContainer components;
        private ToolStripButton scanBusButton;
        private ToolStripButton addDeviceButton;
        private ToolStripButton removeDeviceButton;
        private ToolStripSeparator separator1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonRemoveAllDevices;
        private ImageList menuImageList;
        /// <summary>
        /// RefreshDelegate.BeginInvoke runs RefreshBusInfo on a thread-pool thread.
        /// RefreshAllDelegate carries the scan result back onto the UI thread through
        /// Control.BeginInvoke.
        /// </summary>
        private delegate void RefreshDelegate();
        private delegate void RefreshAllDelegate(BusInfo result);

        /// <summary>
        /// The list's events and the static Application.Idle event are hooked here. The documents
        /// container must be set before any handler can fire, because almost every handler uses it.
        /// </summary>
        public BusInfoControl(IDocumentContainer documents)
        {
            this.documents = documents;
            InitializeComponent();

            busInfoList.SelectedIndexChanged += busInfoList_SelectedIndexChanged;
            busInfoList.DoubleClick += busInfoList_DoubleClick;
            busInfoList.MouseDown += busInfoList_MouseDown;
            busInfoList.MouseUp += busInfoList_MouseUp;
            // Application.Idle is a static event that holds a reference to this control until
            // Dispose unhooks it.
            Application.Idle += Application_Idle;

            helpProvider1.HelpNamespace = App.Help;
            helpProvider1.SetHelpKeyword(this, "businfo.html");
            helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);

            VendorDB.Instance.Vendors.CollectionChanged += Vendors_CollectionChanged;
            this.toolStripVendorComboBox.Items.Clear();
            // Only vendors that have at least one product are offered, sorted by name.
            // Vendors_CollectionChanged keeps the same filter and order later.
            toolStripVendorComboBox.Items.AddRange(VendorDB.Instance.Vendors.Where(v => v.Products.Any()).OrderBy(v => v.Name).ToArray());
            toolBar1.ItemClicked += ToolBar1_ItemClicked;
            // Items moved into the overflow raise ItemClicked on the overflow drop-down, so the
            // same handler is attached there as well.
            toolBar1.OverflowButton.DropDown.ItemClicked += ToolBar1_ItemClicked;
            this.toolStripButtonAddFromVendor.ToolTipText = RM.GetString("businfo.tooltip.addAllProductsOfVendor");
            // Hidden at start; Application_Idle shows the vendor tools once
            // Settings.BusInfoAllowProductInsert is true.
            this.toolStripVendorComboBox.Visible = false;
            this.toolStripButtonAddFromVendor.Visible = false;
            this.toolStripButtonRemoveAllDevices.ToolTipText = RM.GetString("businfo.tooltip.removeAllDevices");
        }

        private HelpProvider helpProvider1 = new HelpProvider();
        /// <summary>
        /// Makes Dispose idempotent, so the Idle handler and the components are released only once.
        /// </summary>
        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            if (disposing)
            {
                Application.Idle -= Application_Idle;
                busInfoList.SelectedIndexChanged -= busInfoList_SelectedIndexChanged;
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer code
        /// <summary>
        /// The Tag strings set here ("AddDevice", "RemoveDevice", "Scan") are the cases switched on
        /// in ToolBar1_ItemClicked. The remove-all and add-from-vendor buttons have no Tag and work
        /// only through their Click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BusInfoControl));
            this.toolBar1 = new System.Windows.Forms.ToolStrip();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.addDeviceButton = new System.Windows.Forms.ToolStripButton();
            this.removeDeviceButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonRemoveAllDevices = new System.Windows.Forms.ToolStripButton();
            this.separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.scanBusButton = new System.Windows.Forms.ToolStripButton();
            this.separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripVendorComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonAddFromVendor = new System.Windows.Forms.ToolStripButton();
            this.menuImageList = new System.Windows.Forms.ImageList(this.components);
            this.busInfoList = new CanAccessControls.BusInfoList();
            this.toolBar1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolBar1
            // 
            resources.ApplyResources(this.toolBar1, "toolBar1");
            this.toolBar1.ImageList = this.imageList1;
            this.toolBar1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDeviceButton,
            this.removeDeviceButton,
            this.toolStripSeparator1,
            this.toolStripButtonRemoveAllDevices,
            this.separator1,
            this.scanBusButton,
            this.separator2,
            this.toolStripVendorComboBox,
            this.toolStripButtonAddFromVendor});
            this.toolBar1.Name = "toolBar1";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "clear_32x.png");
            // 
            // addDeviceButton
            // 
            resources.ApplyResources(this.addDeviceButton, "addDeviceButton");
            this.addDeviceButton.Name = "addDeviceButton";
            this.addDeviceButton.Tag = "AddDevice";
            // 
            // removeDeviceButton
            // 
            resources.ApplyResources(this.removeDeviceButton, "removeDeviceButton");
            this.removeDeviceButton.Name = "removeDeviceButton";
            this.removeDeviceButton.Tag = "RemoveDevice";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripButtonRemoveAllDevices
            // 
            this.toolStripButtonRemoveAllDevices.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonRemoveAllDevices, "toolStripButtonRemoveAllDevices");
            this.toolStripButtonRemoveAllDevices.Name = "toolStripButtonRemoveAllDevices";
            this.toolStripButtonRemoveAllDevices.Click += new System.EventHandler(this.ToolStripButtonRemoveAllDevices_Click);
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            resources.ApplyResources(this.separator1, "separator1");
            // 
            // scanBusButton
            // 
            resources.ApplyResources(this.scanBusButton, "scanBusButton");
            this.scanBusButton.Name = "scanBusButton";
            this.scanBusButton.Tag = "Scan";
            // 
            // separator2
            // 
            this.separator2.Name = "separator2";
            resources.ApplyResources(this.separator2, "separator2");
            // 
            // toolStripVendorComboBox
            // 
            this.toolStripVendorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripVendorComboBox.DropDownWidth = 160;
            this.toolStripVendorComboBox.Name = "toolStripVendorComboBox";
            resources.ApplyResources(this.toolStripVendorComboBox, "toolStripVendorComboBox");
            this.toolStripVendorComboBox.SelectedIndexChanged += new System.EventHandler(this.ToolStripVendorComboBox_SelectedIndexChanged);
            // 
            // toolStripButtonAddFromVendor
            // 
            this.toolStripButtonAddFromVendor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonAddFromVendor, "toolStripButtonAddFromVendor");
            this.toolStripButtonAddFromVendor.Name = "toolStripButtonAddFromVendor";
            this.toolStripButtonAddFromVendor.Click += new System.EventHandler(this.ToolStripButtonAddFromVendor_Click);
            // 
            // menuImageList
            // 
            this.menuImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("menuImageList.ImageStream")));
            this.menuImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.menuImageList.Images.SetKeyName(0, "");
            this.menuImageList.Images.SetKeyName(1, "");
            this.menuImageList.Images.SetKeyName(2, "");
            this.menuImageList.Images.SetKeyName(3, "CANCommand.png");
            this.menuImageList.Images.SetKeyName(4, "CANAction.png");
            this.menuImageList.Images.SetKeyName(5, "CANCyclicAction.png");
            this.menuImageList.Images.SetKeyName(6, "CANCyclicActionActive.png");
            this.menuImageList.Images.SetKeyName(7, "CANCyclicActive.png");
            this.menuImageList.Images.SetKeyName(8, "CANCyclic.png");
            this.menuImageList.Images.SetKeyName(9, "open.png");
            this.menuImageList.Images.SetKeyName(10, "Refresh_16x.png");
            // 
            // busInfoList
            // 
            resources.ApplyResources(this.busInfoList, "busInfoList");
            this.busInfoList.BackColor = System.Drawing.SystemColors.Window;
            this.busInfoList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.busInfoList.BusInfo = null;
            this.busInfoList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.busInfoList.Name = "busInfoList";
            // 
            // BusInfoControl
            // 
            this.Controls.Add(this.toolBar1);
            this.Controls.Add(this.busInfoList);
            this.Name = "BusInfoControl";
            resources.ApplyResources(this, "$this");
            this.toolBar1.ResumeLayout(false);
            this.toolBar1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Puts the list under the tool bar with a 1-pixel margin on the left, right and bottom, so
        /// the border drawn in OnPaint stays visible. For a 200×150 client area and a tool bar
        /// bottom of 25, the list sits at (1,25) with size 198×124.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            busInfoList.Location = new Point(
                1, this.toolBar1.Bottom);
            busInfoList.Size = new Size(
                ClientSize.Width - busInfoList.Location.X - 1,
                ClientSize.Height - busInfoList.Location.Y - 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The rectangle is inset by one pixel because DrawRectangle covers width+1 by height+1
            // pixels.
            using (Pen pen = new Pen(SystemColors.ControlDark))
                e.Graphics.DrawRectangle(pen, 0, 0, this.Size.Width - 1, this.Size.Height - 1);
        }
        
        /// <summary>
        /// Runs every time the UI thread goes idle, so it must stay cheap. It does nothing while
        /// the control is hidden. Scanning is allowed only when no scan is running and the active
        /// interface is online.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            if (!Visible) return;
            scanBusButton.Enabled = !scanInrogress && CanInterface != null && CanInterface.Active.Online;

            // The visibility checks mean the items are toggled only when the setting and the
            // current state differ, not on every idle pass.
            if (Settings.Instance.BusInfoAllowProductInsert == true && toolStripVendorComboBox.Visible == false)
            {
                this.separator2.Visible = true;
                this.toolStripVendorComboBox.Visible = true;
                this.toolStripButtonAddFromVendor.Visible = true;
            }
            else if (Settings.Instance.BusInfoAllowProductInsert == false && toolStripVendorComboBox.Visible == true)
            {
                this.separator2.Visible = false;
                this.toolStripVendorComboBox.Visible = false;
                this.toolStripButtonAddFromVendor.Visible = false;
            }
            // Assumes busInfoList.BusInfo has been set; Devices is read here on every idle pass.
            toolStripButtonRemoveAllDevices.Enabled = 
                busInfoList.BusInfo.Devices.Length != 0;
            removeDeviceButton.Enabled = 
                    busInfoList.SelectedIndex != -1 && 
                    busInfoList.BusInfo.Devices.Length != 0;
            
            // Selection follows the focused document first; the property grid then refreshes only
            // if a selection change has raised updateProperties.
            SelectItemForActiveEds();
            UpdatePropertyGrid();
        }
        
        /// <summary>
        /// Set by the scan thread in RefreshBusInfo and cleared on the UI thread in RefreshAll's
        /// finally block; while set, Application_Idle keeps the scan button disabled.
        /// </summary>
        private bool scanInrogress = false;

        /// <summary>
        /// Dispatches on the clicked item's Tag string, so an item without a Tag, such as the
        /// remove-all button, falls through without any effect here.
        /// </summary>
        private void ToolBar1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // An item in the overflow reaches the tool bar as the overflow button (Mono) or comes
            // from both tool bar and overflow (.NET): it is taken from the overflow only.
            if (sender == toolBar1 && e.ClickedItem.IsOnOverflow)
                return;
            switch ((string)e.ClickedItem.Tag)
            {
                case "Scan":
                    // Disabled right away so a second click cannot start an overlapping scan
                    // before the idle handler runs.
                    scanBusButton.Enabled = false;
                    new RefreshDelegate(RefreshBusInfo).BeginInvoke(null, null);
                    break;

                case "AddDevice":
                    try
                    {
                        // Adds an empty device, which the user then fills in through the property
                        // grid.
                        busInfoList.BusInfo.AddDevice(new BusInfo.Device());
                    }
                    catch
                    {
                    }
                    break;
                
                case "RemoveDevice":
                    RemoveDevice(busInfoList.SelectedIndex);
                    break;
            }
        }

        /// <summary>
        /// Removes the device at index after closing its matching EDS document, if one is open. If
        /// the user refuses to close the document, nothing is removed. Closing can run other code
        /// that changes the list, so the removal goes ahead only when the count is unchanged and
        /// the same device object is still at index.
        /// </summary>
        private void RemoveDevice(int index)
        {
            int nDevices = busInfoList.BusInfo.Devices.Length;
            if (index != -1 && index < nDevices)
            {
                BusInfo.Device removeDevice = busInfoList.BusInfo.Devices[index];
                // The device reference is captured before Close, because Close may reorder or
                // shrink the device array.
                IDocument removeDocument = MatchBusInfoEds.FindEdsDocument(
                    removeDevice, documents);

                if (removeDocument != null && !documents.Close(removeDocument))
                    return;
                
                if (nDevices != busInfoList.BusInfo.Devices.Length ||
                    busInfoList.BusInfo.Devices.Length <= index ||
                    busInfoList.BusInfo.Devices[index] != removeDevice)
                {
                    nDevices = busInfoList.BusInfo.Devices.Length;
                    for (index = 0; index < nDevices; index++)
                        if (busInfoList.BusInfo.Devices[index] == removeDevice)
                            break;
                }
                else
                {
                    // SignalRemoved is raised after the device has left the list, so listeners see
                    // the final state.
                    busInfoList.BusInfo.RemoveDeviceAt(index);
                    removeDevice.SignalRemoved();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The scan reports through its Complete event, and
        /// busScan_Complete marshals the result back to the UI thread.
        /// </summary>
        private void RefreshBusInfo()
        {
            scanInrogress = true;
            BusScan aBusScan = new BusScan(CanInterface.Active);
            aBusScan.Complete +=busScan_Complete;
            aBusScan.Start();
        }
        
        private void busScan_Complete(object sender, BusScan.CompleteEventArgs e)
        {
            // Control.BeginInvoke queues RefreshAll on the UI thread, because Complete may be
            // raised on another thread and RefreshAll changes the model and the controls.
            this.BeginInvoke(new RefreshAllDelegate(RefreshAll), e.Result);
        }

        /// <summary>
        /// Finds where insert goes so that devices stay sorted by node number, with invalid node
        /// numbers at the end. For nodes [2, 5, invalid]: inserting 4 returns 1, inserting 7
        /// returns 2 (before the first invalid), and an invalid insert returns 3.
        /// </summary>
        private int InsertIndex(BusInfo.Device[] devices, BusInfo.Device insert)
        {
            if (!insert.IsNodeNumberValid)
                return devices.Length;
            for (int i=0; i<devices.Length; i++)
            {
                BusInfo.Device current = devices[i];
                if (!current.IsNodeNumberValid || current.NodeNumber > insert.NodeNumber)
                    return i;
            }
            return devices.Length;
        }

        /// <summary>
        /// Merges a scan result into the current model. All existing node numbers are reset to -1
        /// first. A scanned device that matches an existing entry by vendor ID and product code
        /// takes over its EDS and CCD file names, and that entry is removed. Entries left unmatched
        /// stay in the list with node number -1. Every scanned device is then inserted in node
        /// order.
        /// </summary>
        private void RefreshAll(BusInfo result)
        {
            try
            {
                foreach (var device in busInfo.Devices)
                    device.NodeNumber = -1;

                // Runs before the matching, so vendor data fetched for unknown vendors can be used
                // by the VendorDB lookup in the insert loop.
                UpdateVendorDB(result);

                // Remove matches by product code
                int nDevices = busInfo.Devices.Length;

                // Each scanned device takes over at most one existing entry (the break), and
                // nDevices shrinks with every removal so the loop never reads past the array. If
                // two scanned devices share vendor and product, they take over two separate
                // entries.
                foreach (var device in result.Devices)
                {
                    for (int index = 0; index < nDevices; index++)
                    {
                        BusInfo.Device current = busInfo.Devices[index];
                        if (!current.IsVendorIDValid ||
                            !current.IsProductCodeValid ||
                            current.VendorID != device.VendorID ||
                            current.ProductCode != device.ProductCode)
                            continue;
                        device.EdsFileName = current.EdsFileName;
                        device.CcdFileName = current.CcdFileName;
                        device.VendorID = current.VendorID;
                        device.ProductCode = current.ProductCode;
                        busInfo.RemoveDeviceAt(index);
                        index--; nDevices--;
                        break;
                    }
                }

                // Insert the scanned devices
                foreach (var device in result.Devices)
                {
                    if (device.IsVendorIDValid && device.IsProductCodeValid)
                    {
                        // File names from the vendor database override the ones carried over from
                        // the removed entry, but only when they are non-empty.
                        var product = VendorDB.Instance[device.VendorID][device.ProductCode];
                        if (!string.IsNullOrEmpty(product.EdsFile))
                            device.EdsFileName = product.EdsFile;
                        if (!string.IsNullOrEmpty(product.CcdFile))
                            device.CcdFileName = product.CcdFile;
                    }
                    busInfo.InsertDevice(InsertIndex(busInfo.Devices, device), device);
                }
                Invalidate();
            }
            finally
            {
                // The finally block clears the scan state even if the merge throws, so the scan
                // button cannot stay disabled.
                scanInrogress = false;
                scanBusButton.Enabled = true;
            }
        }

        /// <summary>
        /// Triggers an update of the vendor list only when at least one device with a valid vendor
        /// ID maps to an entry marked Unknown, and only when Settings.UpdateCIAVendorList allows
        /// it. Progress goes to the shared message window.
        /// </summary>
        private void UpdateVendorDB(BusInfo busInfo)
        {
            bool hasUnknownVendors = false;
            foreach (var device in busInfo.Devices)
            {
                if (device.IsVendorIDValid && VendorDB.Instance[device.VendorID].Unknown)
                {
                    hasUnknownVendors = true;
                    break;
                }
            }
            if (!hasUnknownVendors)
                return;
            if (Settings.Instance.UpdateCIAVendorList)
            {
                VendorDatabase.UpdateVendorList update =
                    new VendorDatabase.UpdateVendorList(CommonWindows.Instance.MessageWindow);
                update.Update();
            }
        }

        /// <summary>
        /// Each raised updateProperties flag is consumed once, even when the grid is not updated
        /// because neither this control nor the list has focus, so a later focus change alone does
        /// not refresh it. The list's selected items are device indexes. Indexes past the end of
        /// Devices are skipped. An empty selection clears the grid by passing null.
        /// </summary>
        private void UpdatePropertyGrid()
        {
            if (!updateProperties) return;
            updateProperties = false;
            if (!Focused && !busInfoList.Focused)
                return;
            
            IPropertyEditor propertyEditor = CommonWindows.Instance.PropertyEditor;
            if (propertyEditor == null)
                return;
            
            if (busInfo == null)
                return;

            ArrayList properties = new ArrayList();
            foreach (object o in busInfoList.SelectedItems)
            {
                if (o is int)
                {
                    int index = (int)o;
                    if (index >= busInfo.Devices.Length)
                        continue;
                    properties.Add(busInfo.Devices[index].Property);
                }
            }
            if (properties.Count == 0)
                propertyEditor.SelectProperties(null);
            else 
                propertyEditor.SelectProperties((CanPropertyBag[])properties.ToArray(typeof(CanPropertyBag)));
        }
        
        /// <summary>
        /// The EDS document is activated only when the list has focus, which means the user changed
        /// the selection. Selections made in code, such as those from SelectItemForActiveEds, do
        /// not switch documents and so cannot start a feedback loop.
        /// </summary>
        private void busInfoList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (busInfoList.Focused)
            {
                busInfoList.BeginUpdate();
                ActivateEdsForSelectedItem();
                // Activating a document can take the focus; it is handed back to the list so
                // keyboard navigation goes on. BeginUpdate/EndUpdate suppress repainting in
                // between.
                busInfoList.Focus();
                busInfoList.EndUpdate();
            }
            updateProperties = true;
            UpdatePropertyGrid();
        }

        /// <summary>
        /// When a CAN document is active, it only receives the device's node number and stays
        /// active. Otherwise the device's EDS document is looked up, given the node number (or -1
        /// when the number is invalid) and activated. Nothing happens if no matching document is
        /// open.
        /// </summary>
        private void ActivateEdsForSelectedItem()
        {
            BusInfo.Device device = SelectedDevice;
            if (device == null) return;
            if (documents.Active != null && documents.Active.Type == DocumentType.CanDocument)
            {
                if (device.IsNodeNumberValid)
                    ((IUseCanInterface)documents.Active).NodeNumber = device.NodeNumber;
                return;
            }
            IDocument document = MatchBusInfoEds.FindEdsDocument(
                device, documents);
            if (document == null)
                return;

            if (document is IUseCanInterface)
            {
                if (device.IsNodeNumberValid)
                    ((IUseCanInterface)document).NodeNumber = device.NodeNumber;
                else
                    ((IUseCanInterface)document).NodeNumber = -1;
            }
            documents.Activate(document);
        }

        /// <summary>
        /// Reverse of ActivateEdsForSelectedItem: when the user works in a document, the matching
        /// device is selected. It is skipped while this control or the list has focus so the user's
        /// own selection is not overridden. CAN documents match by node number; -1 means none.
        /// Other documents match by their file name against device EDS files, with the current
        /// selection passed as a hint.
        /// </summary>
        private void SelectItemForActiveEds()
        {
            if (Focused || busInfoList.Focused)
                return;

            IDocument document = documents.Active;
            if (document == null || !document.Focused)
                return;
            int selectedIndex = busInfoList.SelectedIndex;

            // Match using node number
            if (document.Type == DocumentType.CanDocument)
            {
                int nodeNumber = ((IUseCanInterface)document).NodeNumber;
                if (nodeNumber == -1)
                    return;
                // Returning here avoids re-selecting the same index on every idle pass, which
                // would raise SelectedIndexChanged again and again.
                if (selectedIndex != -1 && selectedIndex < busInfo.Devices.Length && busInfo.Devices[selectedIndex].NodeNumber == nodeNumber)
                    return; // Already showing the correct item
                for (int i = 0; i < busInfoList.Items.Count; i++)
                {
                    // The list's item count and Devices can differ for a moment, so indexing stops
                    // at the shorter of the two.
                    if (i >= busInfo.Devices.Length) return;
                    BusInfo.Device current = busInfo.Devices[i];
                    if (!current.IsNodeNumberValid)
                        continue;
                    if (current.NodeNumber == nodeNumber)
                    {
                        busInfoList.SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                BusInfo.Device match = MatchBusInfoEds.FindDeviceUsingEds(
                    document.FileName, busInfo, SelectedDevice);
                if (match != null)
                    SelectedDevice = match;
            }
        }

        /// <summary>
        /// The getter returns null when nothing is selected or the index is stale. The setter
        /// matches by reference and leaves the selection unchanged if the device is not in the
        /// model.
        /// </summary>
        public BusInfo.Device SelectedDevice
        {
            get 
            {
                int i = busInfoList.SelectedIndex;
                if (i == -1 || i >= busInfo.Devices.Length)
                    return null;
                return busInfo.Devices[i];
            }
            set 
            {
                for (int i=0; i<busInfo.Devices.Length; i++)
                    if (busInfo.Devices[i] == value)
                    {
                        busInfoList.SelectedIndex = i;
                        break;
                    }
            }
        }

        /// <summary>
        /// Only node number changes are forwarded, and only to the active CANopen document whose
        /// file is this device's EDS file, so editing a node number in the grid retargets that
        /// document.
        /// </summary>
        private void busInfo_DeviceChanged(BusInfo.Device sender, BusInfo.Device.ChangedElement changed)
        {
            if (changed != BusInfo.Device.ChangedElement.NodeNumber)
                return;
            if (documents.Active != null &&
                documents.Active.Type == DocumentType.CanOpenDocument &&
                documents.Active.FileName == sender.EdsFileName)
                ((IUseCanInterface)documents.Active).NodeNumber = sender.NodeNumber;
        }

        /// <summary>
        /// Opens the device's EDS file on double click only when it is not already open; an open
        /// one is left as it is, since selection has already activated it.
        /// </summary>
        private void busInfoList_DoubleClick(object sender, EventArgs e)
        {
            BusInfo.Device device = this.SelectedDevice;
            if (device == null || device.EdsFileName.Length <= 0) 
                return;
            IDocument document = MatchBusInfoEds.FindEdsDocument(
                device, documents);
            if (document != null) 
                return;
            documents.OpenFile(device.EdsFileName);
        }

        private void busInfoList_MouseDown(object sender, MouseEventArgs e)
        {
            // The button is remembered here because MouseUp alone decides whether to show the
            // context menu.
            bRight = e.Button == MouseButtons.Right;
        }
        
        private void ReloadCcdFile_Click(object sender, EventArgs e)
        {
            var device = this.SelectedDevice;
            if (device == null || string.IsNullOrEmpty(device.CcdFileName))
                return;
            // Only signals the device that its CCD file changed; the reload itself happens in
            // whatever listens to that signal.
            device.SignalCcdFileChanged();
        }
        
        private void OpenCcdFile_Click(object sender, EventArgs e)
        {
            var device = this.SelectedDevice;
            if (device == null || string.IsNullOrEmpty(device.CcdFileName))
                return;

            documents.OpenFile(device.CcdFileName);
        }
        
        /// <summary>
        /// Builds a new context menu on each right-button release. Per-device NMT items appear only
        /// with a selection; the broadcast start and stop items always appear. Predefined MSCs and
        /// DCF values need a valid node number other than -1, and DCF also needs a non-blank EDS
        /// file name. CCD items need a CCD file, followed by the device's own commands.
        /// </summary>
        private void busInfoList_MouseUp(object sender, MouseEventArgs e)
        {
            if (sender as Control == null) return;
            base.OnMouseUp(e);
            if (bRight)
            {
                ContextMenuStrip menu = new ContextMenuStrip();
                var device = SelectedDevice;
                if (device != null)
                {                    
                    ToolStripMenuItem startItem = new ToolStripMenuItem(RM.GetString("businfo.context.start"));
                    startItem.Image = menuImageList.Images[(int)MenuImage.Start];
                    startItem.Click += start_Click;
                    
                    ToolStripMenuItem stopItem = new ToolStripMenuItem(RM.GetString("businfo.context.stop"));
                    stopItem.Image = menuImageList.Images[(int)MenuImage.Stop];
                    stopItem.Click += stop_Click;
                    
                    ToolStripMenuItem preItem = new ToolStripMenuItem(RM.GetString("businfo.context.pre_op"));
                    preItem.Click += preOp_Click;
                    
                    ToolStripMenuItem resetItem = new ToolStripMenuItem(RM.GetString("businfo.context.reset"));
                    resetItem.Image = menuImageList.Images[(int)MenuImage.Reset];
                    resetItem.Click += reset_Click;
                    
                    ToolStripMenuItem resetCommItem = new ToolStripMenuItem(RM.GetString("businfo.context.reset_comm"));
                    resetCommItem.Click += resetComm_Click;

                    menu.Items.AddRange(new ToolStripItem[] {
                        startItem, stopItem, preItem, resetItem, resetCommItem, new ToolStripSeparator()
                    });
                }

                ToolStripMenuItem startAllItem = new ToolStripMenuItem(RM.GetString("businfo.context.start_all"));
                startAllItem.Image = menuImageList.Images[(int)MenuImage.Start];
                startAllItem.Click += startAll_Click;

                ToolStripMenuItem stopAllItem = new ToolStripMenuItem(RM.GetString("businfo.context.stop_all"));
                stopAllItem.Image = menuImageList.Images[(int)MenuImage.Stop];
                stopAllItem.Click += stopAll_Click;

                menu.Items.AddRange(new ToolStripItem[] {
                    startAllItem,
                    stopAllItem
                });
            
                if (device != null && 
                    device.IsNodeNumberValid &&
                    device.NodeNumber != -1)
                {
                    ToolStripMenuItem predefItem = new ToolStripMenuItem(RM.GetString("businfo.context.apply_predef_mscs"));
                    predefItem.Click += applyPredefMscs_Click;
                    menu.Items.AddRange(new ToolStripItem[] {
                        new ToolStripSeparator(),
                        predefItem
                    });
                    if (device.EdsFileName.Trim() != string.Empty)
                    {
                        ToolStripMenuItem dcfItem = new ToolStripMenuItem(RM.GetString("businfo.context.apply_dcfValues"));
                        dcfItem.Click += applyDcfValues_Click;
                        menu.Items.Add(dcfItem);
                    }
                }

                if (device != null)
                {
                    if (!string.IsNullOrEmpty(device.CcdFileName))
                    {
                        menu.Items.Add(new ToolStripSeparator());

                        ToolStripMenuItem ccdFileItem = new ToolStripMenuItem(RM.GetString("businfo.context.openCcd"));
                        ccdFileItem.Image = menuImageList.Images[(int)MenuImage.Open];
                        ccdFileItem.Click += OpenCcdFile_Click;
                        menu.Items.Add(ccdFileItem);

                        ToolStripMenuItem reloadCcdItem = new ToolStripMenuItem(RM.GetString("businfo.context.reloadCcd"));
                        reloadCcdItem.Image = menuImageList.Images[(int)MenuImage.Refresh];
                        reloadCcdItem.Click += ReloadCcdFile_Click;
                        menu.Items.Add(reloadCcdItem);
                    }

                    var commands = device.Commands;
                    if (commands.Any())
                    {
                        menu.Items.Add(new ToolStripSeparator());
                        foreach (var command in commands)
                        {
                            // The icon depends on three flags: send action or not, cyclic or not,
                            // and running or not. A command with a send action that is cyclic but
                            // not running gets CanActionCyclic; one without a send action that is
                            // not cyclic gets CanCommand.
                            var image = !command.HasSendAction ?
                                (command.IsCyclic ?
                                    (command.IsCyclicRunning ?
                                        menuImageList.Images[(int)MenuImage.CanCommandCyclicRunning] :
                                        menuImageList.Images[(int)MenuImage.CanCommandCyclic]) :
                                    menuImageList.Images[(int)MenuImage.CanCommand]) :
                                (command.IsCyclic ? 
                                    (command.IsCyclicRunning ? 
                                        menuImageList.Images[(int)MenuImage.CanActionCyclicRunning] : 
                                        menuImageList.Images[(int)MenuImage.CanActionCyclic]) : 
                                    menuImageList.Images[(int)MenuImage.CanAction]);
                            // The device is stored in Tag when the menu is built, so the command
                            // still runs on that device even if the selection changes before the
                            // click.
                            ToolStripMenuItem commandItem = new ToolStripMenuItem(command.Name, image) { Tag = device };
                            commandItem.Click += CommandItem_Click;
                            menu.Items.Add(commandItem);
                        }
                    }
                }
                // Converts e.X and e.Y from list coordinates to screen coordinates, since the menu
                // is shown at a screen position.
                menu.Show(((Control)sender).PointToScreen(new Point(e.X, e.Y)));
            }
        }

        /// <summary>
        /// Runs the command whose name is the item's text on the device stored in Tag; the lookup
        /// is by name, so the text must stay equal to command.Name.
        /// </summary>
        private void CommandItem_Click(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            if (item == null ||
                !(item.Tag is BusInfo.Device)) 
                return;
            var device = (BusInfo.Device)item.Tag;
            device.ExecuteCommand(item.Text);
        }

        private void start_Click(object sender, EventArgs e)
        {
            SendNmtCommand(NmtCommand.Start);
        }
        
        private void stop_Click(object sender, EventArgs e)
        {
            SendNmtCommand(NmtCommand.Stop);
        }
        
        private void preOp_Click(object sender, EventArgs e)
        {
            SendNmtCommand(NmtCommand.EnterPreOperational);
        }

        private void reset_Click(object sender, EventArgs e)
        {
            SendNmtCommand(NmtCommand.Reset);
        }
        
        private void resetComm_Click(object sender, EventArgs e)
        {
            SendNmtCommand(NmtCommand.ResetCommunication);
        }

        private void startAll_Click(object sender, EventArgs e)
        {
            SendNmtBroadcastCommand(NmtCommand.Start);
        }
        
        private void stopAll_Click(object sender, EventArgs e)
        {
            SendNmtBroadcastCommand(NmtCommand.Stop);
        }

        private void applyPredefMscs_Click(object sender, EventArgs e)
        {
            ApplyPreDefMscs(SelectedDevice);
        }

        /// <summary>
        /// Same guard as in the context menu, repeated here because
        /// ToolStripButtonAddFromVendor_Click calls this directly with devices built from product
        /// data.
        /// </summary>
        private void ApplyPreDefMscs(BusInfo.Device device)
        {
            if (device == null || !device.IsNodeNumberValid || device.NodeNumber == -1)
                return;
            device.ApplyPredefMscs();
        }

        private void applyDcfValues_Click(object sender, EventArgs e)
        {
            ApplyDcfValues(SelectedDevice);
        }

        private void ApplyDcfValues(BusInfo.Device device)
        {
            if (device == null || !device.IsNodeNumberValid || device.NodeNumber == -1)
                return;
            device.ApplyDcfValues();
        }

        #region NMT Commands
        /// <summary>
        /// CANopen NMT command specifiers; they are sent as the first data byte of the NMT frame.
        /// </summary>
        private enum NmtCommand : byte
        {
            Start                   = 0x01,
            Stop                    = 0x02,
            EnterPreOperational     = 0x80,
            Reset                   = 0x81,
            ResetCommunication      = 0x82
        }
        
        /// <summary>
        /// Sends a two-byte NMT frame on CAN ID 0 to the selected device: the command byte, then
        /// the node ID. Starting node 5 sends {0x01, 0x05}. Nothing is sent without a selection,
        /// with an invalid node number or when the interface is inactive. The name only labels the
        /// message in the CanComm layer.
        /// </summary>
        private void SendNmtCommand(NmtCommand command)
        {
            var device = SelectedDevice;
            if (device == null || !device.IsNodeNumberValid) 
                return;
            if (!CanInterface.IsActive) return;
            var ci = CanInterface.Active;
            int nodeID = device.NodeNumber;

            string name;
            switch (command)
            {
                case NmtCommand.Start:
                    name = "Start Node " + nodeID;
                    break;

                case NmtCommand.Stop:
                    name = "Stop Node " + nodeID;
                    break;

                case NmtCommand.EnterPreOperational:
                    name = "Enter Pre-Operatinal Node " + nodeID;
                    break;

                case NmtCommand.Reset:
                    name = "Reset Node " + nodeID;
                    break;

                case NmtCommand.ResetCommunication:
                    name = "Reset Communication Node " + nodeID;
                    break;

                default:
                    return;
            }

            ci.Send(
                new CanComm.CanOutgoing(
                    name,					// Name
                    0x00,				    // Id
                    new Byte[]{
                                               (byte)command,
                                               (byte)nodeID}));
        }
        
        /// <summary>
        /// Same frame as SendNmtCommand but with node ID 0, which in CANopen addresses every node
        /// on the bus; stopping all sends {0x02, 0x00}.
        /// </summary>
        private void SendNmtBroadcastCommand(NmtCommand command)
        {
            if (!CanInterface.IsActive) return;
            var ci = CanInterface.Active;

            string name;
            switch (command)
            {
                case NmtCommand.Start:
                    name = "NMT-Broadcast Start";
                    break;

                case NmtCommand.Stop:
                    name = "NMT-Broadcast Stop";
                    break;

                case NmtCommand.EnterPreOperational:
                    name = "NMT-Broadcast Enter Pre-Operatinal";
                    break;

                case NmtCommand.Reset:
                    name = "NMT-Broadcast Reset";
                    break;

                case NmtCommand.ResetCommunication:
                    name = "NMT-Broadcast Reset Communication0";
                    break;

                default:
                    return;
            }

            ci.Send(
                new CanComm.CanOutgoing(
                    name,					// Name
                    0x00,				    // Id
                    new Byte[]{
                                               (byte)command,
                                               0}));
        }
        #endregion

        /// <summary>
        /// Set on MouseDown and read on MouseUp to tell a right-click from other buttons.
        /// </summary>
        private bool bRight;

        private IDocumentContainer documents;
        private ToolStripSeparator separator2;
        private ToolStripComboBox toolStripVendorComboBox;
        private ToolStripButton toolStripButtonAddFromVendor;
        /// <summary>
        /// Raised by selection changes and consumed by UpdatePropertyGrid, so the grid is rebuilt
        /// only after the selection has changed.
        /// </summary>
        private bool updateProperties = false;

        /// <summary>
        /// Mirrors the vendor database into the combo box. Adds keep only vendors with products,
        /// removes drop only entries that are present, and Reset empties the box. In every case the
        /// items are then rebuilt sorted by name. Clearing the items drops the combo box's current
        /// selection, so the user has to choose a vendor again after any change.
        /// </summary>
        private void Vendors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        var vendor = item as VendorDB.Vendor;
                        if (vendor == null || !vendor.Products.Any())
                            continue;
                        toolStripVendorComboBox.Items.Add(vendor);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        var vendor = item as VendorDB.Vendor;
                        if (vendor == null || !toolStripVendorComboBox.Items.Contains(vendor))
                            continue;
                        toolStripVendorComboBox.Items.Remove(vendor);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    toolStripVendorComboBox.Items.Clear();
                    break;
            }
            var objs = (from VendorDB.Vendor v in toolStripVendorComboBox.Items
                        orderby v.Name
                        select v).ToList();
            toolStripVendorComboBox.Items.Clear();
            toolStripVendorComboBox.Items.AddRange(objs.ToArray<VendorDB.Vendor>());
        }

        /// <summary>
        /// The add button is usable only while a vendor is chosen.
        /// </summary>
        private void ToolStripVendorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.toolStripButtonAddFromVendor.Enabled = toolStripVendorComboBox.SelectedItem != null;
        }

        /// <summary>
        /// Inserts one device per product of the chosen vendor, skipping products whose standard
        /// node ID is 0. Each device starts at its product's standard node ID with the product's
        /// EDS and CCD files, and is inserted in node order. Depending on settings, predefined MSCs
        /// and DCF values are applied right after each insert.
        /// </summary>
        private void ToolStripButtonAddFromVendor_Click(object sender, EventArgs e)
        {
            var selected = toolStripVendorComboBox.SelectedItem as VendorDB.Vendor;
            if (selected == null)
                return;
            var products = (from VendorDB.Vendor.Product product in selected.Products
                            where product.StandardNodeId != 0
                            select (BusInfo.Device)new BusInfo.Device
                            {
                                Name = product.Name,
                                NodeNumber = (int)product.StandardNodeId,
                                ProductCode = product.ID,
                                EdsFileName = product.EdsFile,
                                CcdFileName = product.CcdFile,
                                VendorID = selected.ID,
                                StandardNodeID = product.StandardNodeId,
                            }).ToList<BusInfo.Device>();

            foreach (BusInfo.Device device in products)
            {
                busInfo.InsertDevice(InsertIndex(busInfo.Devices, device), device);
                if (Settings.Instance.BusInfoApplyPredefOnInsert == true)
                {
                    this.ApplyPreDefMscs(device);
                }
                if (Settings.Instance.BusInfoApplyDcfOnInsert == true)
                {
                    this.ApplyDcfValues(device);
                }
            }
        }

        /// <summary>
        /// Always removes the first device until the list is empty. Each removal may ask to close
        /// that device's document first; when the user cancels that, the device stays and the
        /// removal stops there.
        /// </summary>
        private void ToolStripButtonRemoveAllDevices_Click(object sender, EventArgs e)
        {
            while (busInfoList.BusInfo.Devices.Length != 0)
            {
                int nDevices = busInfoList.BusInfo.Devices.Length;
                RemoveDevice(0);
                if (busInfoList.BusInfo.Devices.Length == nDevices)
                    break;
            }
        }
    }
}
