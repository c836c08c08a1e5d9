/*
 * Lets the user pick one gateway from a list, view its details and switch its device mode. The
 * form never finds gateways itself: it raises GatewaysRequested synchronously, copies
 * args.Gateways into gateways, and FillList rebuilds the list view in that order. Selecting a row
 * fills the detail boxes, stores selectedDevice, name and manufacturer, and raises
 * HardwareChanged. The list is loaded when the handle is created, loaded again each time the form
 * becomes visible or the refresh button is clicked, and UpdateList may load it from another
 * thread. The device mode buttons build a ControlCanCouplerPacket and hand it out through
 * InvokePacket.
 */
namespace EvraRel {

    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;
    using QuanoTia;
    using QuanoTia.ControlCommunication;
    using SelveRel.Tools.EventHandling;
    using ControlCanCouplerPacket = QuanoTia.ControlCommunication.ControlCanCouplerPacket;

    /// <summary>
    /// displays hardware capabilities
    /// </summary>
    public class HardwareSelection : Form {

        /// <summary>
        /// The list view items are added in this collection's order, so a selected index maps
        /// directly to an entry here.
        /// </summary>
        private ReadOnlyCollection<GatewayInfo> gateways;
        /// <summary>
        /// Null until one row is selected and matched to gateways; ClearDisplay resets it, so
        /// callers see null after an empty or failed selection.
        /// </summary>
        private GatewayInfo selectedDevice;
        /// <summary>
        /// Volatile because UpdateList may set these flags from a thread other than the UI thread.
        /// </summary>
        private volatile bool requestListUpdate;
        private volatile bool handleCreated;

        /// <summary>
        /// Holds imageList1 and toolTip1, which Dispose releases; the other controls are released
        /// with the form's Controls.
        /// </summary>
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnID;
        private TextBox textManufacturer;
        private Label label2;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textHardV;
        private Label label3;
        private TextBox textFirmwareSystemVersion;
        private TextBox textHwSerial;
        private Label label5;
        private ImageList imageList1;
        private Button buttonRefresh;
        private ToolTip toolTip1;
        private TextBox textUdpPort;
        private Label label6;
        private TextBox textChannel;
        private Label label7;
        private TextBox textFirmwareApplicationVersion;
        private Label label8;
        private Label label9;
        private ToolStrip toolStrip1;
        private ToolStripButton refreshButton;
        private TextBox textFirmwareBootloaderVersion;
        private Label label1;
        /// <summary>
        /// Holds the node id that the activate button parses; the deactivate button ignores it.
        /// </summary>
        private TextBox tbDeviceModeNode;
        private ToolStripButton buttonActivateDeviceMode;
        private ToolStripButton buttonDeactivateDeviceMode;
        private Label label4;

        /// <remarks>
        /// https://docs.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-run-an-operation-on-a-separate-thread-using-backgroundworker
        /// https://docs.microsoft.com/de-de/dotnet/api/system.componentmodel.isynchronizeinvoke
        /// https://docs.microsoft.com/en-us/dotnet/standard/threading/asynchronous-programming-model
        /// https://docs.microsoft.com/en-us/dotnet/framework/asynchronous-programming/calling-synchronous-methods-asynchronously
        /// </remarks>
        public event EventHandler<EventArgs>              HardwareChanged;

        /// <summary>
        /// Handlers must fill args.Gateways before returning, because callers read it straight
        /// after the event is raised.
        /// </summary>
        public event EventHandler<GatewayListEventArgs>   GatewaysRequested;

        /// <summary>
        /// Carries the ControlCanCouplerPacket built by ToggleDeviceMode; it is raised
        /// asynchronously, so a handler's work is not finished when the click handler returns.
        /// </summary>
        public event EventHandler<ControlPacketEventArgs> InvokePacket;

        /// <summary>
        /// returns the selected hardware
        /// </summary>
        public GatewayInfo SelectedDevice { get { return this.selectedDevice; } }

        /// <summary>
        /// Set only when a row is selected; ClearDisplay does not reset name or manufacturer, so
        /// HardwareName keeps the last selected device's text after the selection is lost.
        /// </summary>
        private string name         = String.Empty;
        private string manufacturer = String.Empty;

       /// <summary>
        /// ctor
        /// </summary>
        public HardwareSelection() {
            // Must run first, because every following line uses controls it creates.
            this.InitializeComponent();
            // Stretches the single column across the list, overriding the designer width. With the
            // list 140 wide, the column becomes 135.
            this.columnID.Width        = this.listView1.Width - 5;
            // Overrides the designer's None, so the header is visible but cannot be clicked.
            this.listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            // Starts with no device selected, so Select and the device mode buttons stay disabled
            // until a valid selection.
            this.ClearDisplay();
            this.buttonOK.Enabled                 = false;
            this.buttonActivateDeviceMode.Enabled = false;
            this.buttonDeactivateDeviceMode.Enabled = false;
            // Subscribed in the constructor so that an UpdateList made before the form is shown
            // still fills the list once the handle exists.
            this.HandleCreated += this.HardwareSelection_HandleCreated;
        }

       

        /// <summary>
        /// Runs on every visibility change, including hiding; only the change to visible triggers a
        /// refresh.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            if (this.Visible) {
                // The refresh is posted back through BeginInvoke, so it runs on the UI thread only
                // after the current visibility change has finished. This refresh asks for an
                // updated list (true), unlike the one made at handle creation.
                ThreadPool.QueueUserWorkItem(x => {
                    this.BeginInvoke(new Action(RefreshGateways));
               });
            }
        }

        /// <summary>
        /// Completes an UpdateList call that came before the window handle existed, since Invoke
        /// cannot be used without a handle.
        /// </summary>
        void HardwareSelection_HandleCreated(object sender, System.EventArgs e) {
            // Set before the check, so an UpdateList arriving after this point marshals through
            // Invoke instead of setting the flag.
            this.handleCreated = true;
            if (this.requestListUpdate) {
                this.FillList();
            }
        }


        /// <summary>
        /// forces updates of the list
        /// </summary>
        public void UpdateList() {
                // The gateway request runs on the caller's thread; only FillList is marshalled to
                // the UI thread.
                GatewayListEventArgs args = new GatewayListEventArgs(false);

                // Synchronous, so args.Gateways is already filled when the next line reads it.
                this.OnGatewaysRequested(args);


                this.gateways = args.Gateways;
                if (this.handleCreated) {
                    // Invoke blocks the calling thread until FillList has run on the UI thread.
                    this.Invoke(new FillListDelegate(this.FillList));
                } else {
                    this.requestListUpdate = true;
                }
        }

        /// <summary>
        /// Touches controls, so it must run on the UI thread; clearing the items also drops the
        /// selection, and ClearDisplay sets selectedDevice back to null.
        /// </summary>
        private void FillList() {
            this.listView1.Items.Clear();
            this.ClearDisplay();
            this.buttonOK.Enabled = false;
            // A null or empty list leaves the view empty and Select disabled.
            if (this.gateways == default || this.gateways.Count == 0) {
                return;
            }
            foreach (var item in this.gateways) {
                // Image index 0 is the active card icon and 1 the disabled one, matching the key
                // names set in imageList1.
                this.listView1.Items.Add(item.ToString(), item.IsActive ? 0 : 1);
            }
        }

        /// <summary>
        /// Matches FillList's signature, so Invoke can call FillList on the UI thread.
        /// </summary>
        private delegate void FillListDelegate();

        /// <summary>
        /// The designer also gives this button DialogResult.OK, so ShowDialog returns OK and the
        /// caller can then read SelectedDevice.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e) {
            this.Close();
        }

        public String HardwareName { get { return this.name; } }

        public String HardwareManufacturer { get { return this.manufacturer; } }

        private void buttonCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e) {
            // Needs exactly one selected item whose index still lies inside gateways; anything
            // else disables the device buttons and clears the details.
            if (this.listView1.SelectedIndices.Count != 1 || this.listView1.SelectedIndices[0] >= this.gateways.Count) {
                this.buttonOK.Enabled = false;
                this.buttonActivateDeviceMode.Enabled = false;
                this.buttonDeactivateDeviceMode.Enabled = false;
                this.ClearDisplay();
                return;
            }
            this.buttonActivateDeviceMode.Enabled = true;
            this.buttonDeactivateDeviceMode.Enabled = true;
            var selectedDeviceInfo = this.gateways[this.listView1.SelectedIndices[0]];
            // A fixed text, not a value read from the device; it matches the manufacturer stored a
            // few lines below.
            this.textManufacturer.Text = "Sample Devices Ltd";
            this.textHardV.Text        = selectedDeviceInfo.HardwareVariant.ToString(CultureInfo.CurrentCulture);
            // A serial number of uint.MaxValue is shown as "<invalid>" instead of 4294967295.
            this.textHwSerial.Text     = selectedDeviceInfo.SerialNo == uint.MaxValue ? "<invalid>" : selectedDeviceInfo.SerialNo.ToString(CultureInfo.CurrentCulture);
            // The version values are formatted with their own ToString, without a culture
            // argument.
            this.textFirmwareSystemVersion.Text      = selectedDeviceInfo.FirmwareVersionSystem.ToString();
            this.textFirmwareApplicationVersion.Text = selectedDeviceInfo.FirmwareVersionApplication.ToString();
            // Likewise, a bootloader version of 65535 is shown as "<invalid>".
            this.textFirmwareBootloaderVersion.Text  = selectedDeviceInfo.FirmwareVersionBootloader == UInt16.MaxValue ? "<invalid>" : selectedDeviceInfo.FirmwareVersionBootloader.ToString();
            this.textChannel.Text                    = selectedDeviceInfo.CommLine;
            this.textUdpPort.Text                    = selectedDeviceInfo.Port.ToString(CultureInfo.CurrentCulture);
            // With a device whose text is "X", HardwareName becomes "SelveRel USB to CAN: X".
            this.name                                = "SelveRel USB to CAN: " + selectedDeviceInfo.ToString();
            this.manufacturer                        = "Sample Devices Ltd";
            this.selectedDevice                      = selectedDeviceInfo;
            this.buttonOK.Enabled                    = true;
            // Raised only after selectedDevice, name and manufacturer are set, so handlers read
            // the new selection.
            this.OnHardwareChanged();
        }

        /// <summary>
        /// Leaves the buttons, name and manufacturer alone; each caller disables the buttons it
        /// needs.
        /// </summary>
        private void ClearDisplay() {
            this.textFirmwareSystemVersion.Text    = String.Empty;
            this.textFirmwareBootloaderVersion.Text= String.Empty;
            this.textFirmwareApplicationVersion.Text= String.Empty;
            this.textHardV.Text                    = String.Empty;
            this.textManufacturer.Text             = String.Empty;
            this.textHwSerial.Text                 = String.Empty;
            this.textUdpPort.Text                  = String.Empty;
            this.textChannel.Text                  = String.Empty;
            this.selectedDevice = null;
        }

        /// <summary>
        /// sets a device in the list
        /// </summary>
        /// <param name="gateway">
        /// the device to set
        /// </param>
        public void SetDevice(GatewayInfo gateway) {
            // Selecting an item raises SelectedIndexChanged, which fills the details and raises
            // HardwareChanged as a click would.
            foreach (ListViewItem item in this.listView1.Items) {
                // Items are matched by display text; a null gateway is compared as an empty
                // string.
                if (item.Text == (gateway?.ToString() ?? String.Empty)) {
                    item.Selected = true;
                } else {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// base.OnHandleCreated raises HandleCreated first, so HardwareSelection_HandleCreated may
        /// fill the list with UpdateList's data; the request below then replaces gateways and fills
        /// the list again.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            // Asks for the list without an update (false); only RefreshGateways passes true.
            GatewayListEventArgs args = new GatewayListEventArgs(false);
            this.OnGatewaysRequested(args);
            this.gateways             = args.Gateways;
            this.FillList();
        }

        private void refreshButton_Click(object sender, EventArgs e) {
            this.RefreshGateways();
        }

        /// <summary>
        /// Called from the refresh button and from the BeginInvoke in OnVisibleChanged, so it
        /// always runs on the UI thread.
        /// </summary>
        private void RefreshGateways() {
            try {
                this.Cursor = Cursors.WaitCursor;
                GatewayListEventArgs args = new GatewayListEventArgs(true);
                this.OnGatewaysRequested(args);
                this.gateways = args.Gateways;
                this.FillList();
            } finally {
                // The cursor is restored even if a GatewaysRequested handler throws.
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Value is set only when enabling, so nodeId is ignored for DisableDeviceMode.
        /// </summary>
        private void ToggleDeviceMode(uint hwSerialNo, CanControllerInfoEnum controller, ControlEnum mode, uint nodeId)
        {
            // Each click builds a new packet addressed by the selected gateway's serial number and
            // CAN controller.
            var pkt     = new ControlCanCouplerPacket();

            pkt.Device  = controller;
            pkt.Control = mode;
            pkt.HwSerialNo = hwSerialNo;

            if (mode == ControlEnum.EnableDeviceMode) {
                pkt.Value = nodeId;
            }

            // Handing the packet out is the only effect here; this form does not send it.
            this.OnInvokePacket(pkt);
        }
        /// <summary>
        /// The null check makes a click with no selection do nothing.
        /// </summary>
        private void buttonActivateDeviceMode_Click(object sender, EventArgs e)
        {
            if (this.selectedDevice == null) {
                return;
            }
            try {
                // Empty or non-numeric text throws FormatException. A value above 4294967295
                // throws OverflowException, which the general handler below reports.
                this.ToggleDeviceMode(this.selectedDevice.SerialNo, this.selectedDevice.CanController, ControlEnum.EnableDeviceMode, UInt32.Parse(this.tbDeviceModeNode.Text));
            }
            catch (FormatException) {
                MessageBox.Show("Please enter a valid NodeID", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                this.tbDeviceModeNode.Focus();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The deactivate packet carries no Value, so the node text box is not read.
        /// </summary>
        private void buttonDeactivateDeviceMode_Click(object sender, EventArgs e)
        {
            if (this.selectedDevice == null) {
                return;
            }
            try {
                // Node 0 is passed only to fill the parameter; the text box is not read here.
                this.ToggleDeviceMode(this.selectedDevice.SerialNo, this.selectedDevice.CanController, ControlEnum.DisableDeviceMode, 0x00);
            }
            catch (FormatException) {
                MessageBox.Show("Please enter a valid NodeID", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.tbDeviceModeNode.Focus();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Raised asynchronously, so the selection handler continues without waiting for
        /// subscribers.
        /// </summary>
        protected virtual void OnHardwareChanged() {
            EventHelpers<EventArgs>.SignalEventAsync(this.HardwareChanged, this);
        }

        /// <summary>
        /// Synchronous on purpose: UpdateList, OnHandleCreated and RefreshGateways read
        /// args.Gateways right after this returns.
        /// </summary>
        protected virtual void OnGatewaysRequested(GatewayListEventArgs args) {
            EventHelpers<GatewayListEventArgs>.SignalEvent(this.GatewaysRequested, this, args);
        }

        /// <summary>
        /// Wraps the packet in ControlPacketEventArgs for subscribers of InvokePacket.
        /// </summary>
        protected virtual void OnInvokePacket(ControlPacket packet) {
            EventHelpers<ControlPacketEventArgs>.SignalEventAsync(this.InvokePacket, this, new ControlPacketEventArgs(packet));
        }

        /// <summary>
        /// Releases the components container only when disposing; base.Dispose then releases the
        /// form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control and wires the click and selection handlers;
        /// imageList1 gets its pictures from the form's resources, and the constructor overrides
        /// the column width and header style set here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HardwareSelection));
            this.listView1                      = new ListView();
            this.columnID                       = new ColumnHeader();
            this.imageList1                     = new ImageList(this.components);
            this.textManufacturer               = new TextBox();
            this.label2                         = new Label();
            this.buttonOK                       = new Button();
            this.buttonCancel                   = new Button();
            this.textHardV                      = new TextBox();
            this.label3                         = new Label();
            this.textFirmwareSystemVersion      = new TextBox();
            this.textHwSerial                   = new TextBox();
            this.label5                         = new Label();
            this.buttonRefresh                  = new Button();
            this.toolTip1                       = new ToolTip(this.components);
            this.textUdpPort                    = new TextBox();
            this.label6                         = new Label();
            this.textChannel                    = new TextBox();
            this.label7                         = new Label();
            this.textFirmwareApplicationVersion = new TextBox();
            this.label8                         = new Label();
            this.label9                         = new Label();
            this.toolStrip1                     = new ToolStrip();
            this.refreshButton                  = new ToolStripButton();
            this.buttonActivateDeviceMode       = new ToolStripButton();
            this.buttonDeactivateDeviceMode     = new ToolStripButton();
            this.textFirmwareBootloaderVersion  = new TextBox();
            this.label1                         = new Label();
            this.tbDeviceModeNode               = new TextBox();
            this.label4                         = new Label();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new ColumnHeader[] { this.columnID });
            this.listView1.FullRowSelect             = true;
            this.listView1.HeaderStyle               = ColumnHeaderStyle.None;
            this.listView1.HideSelection             = false;
            this.listView1.LargeImageList            = this.imageList1;
            this.listView1.Location                  = new Point(12, 41);
            this.listView1.MultiSelect               = false;
            this.listView1.Name                      = "listView1";
            this.listView1.Size                      = new Size(140, 198);
            this.listView1.SmallImageList            = this.imageList1;
            this.listView1.TabIndex                  = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View                      = View.Details;
            this.listView1.SelectedIndexChanged     += this.listView1_SelectedIndexChanged;
            // 
            // columnID
            // 
            this.columnID.Text  = "Interface";
            this.columnID.Width = 103;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream      = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "networkCard.png");
            this.imageList1.Images.SetKeyName(1, "networkCardDisabled.png");
            // 
            // textManufacturer
            // 
            this.textManufacturer.Location = new Point(234, 38);
            this.textManufacturer.Name     = "textManufacturer";
            this.textManufacturer.ReadOnly = true;
            this.textManufacturer.Size     = new Size(181, 20);
            this.textManufacturer.TabIndex = 1;
            this.textManufacturer.TabStop  = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(158, 41);
            this.label2.Name     = "label2";
            this.label2.Size     = new Size(70, 13);
            this.label2.TabIndex = 2;
            this.label2.Text     = "Manufacturer";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor       = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location     = new Point(338, 266);
            this.buttonOK.Name         = "buttonOK";
            this.buttonOK.Size         = new Size(77, 23);
            this.buttonOK.TabIndex     = 1;
            this.buttonOK.Text         = "Select";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click       += this.buttonOK_Click;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor       = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location     = new Point(255, 266);
            this.buttonCancel.Name         = "buttonCancel";
            this.buttonCancel.Size         = new Size(77, 23);
            this.buttonCancel.TabIndex     = 2;
            this.buttonCancel.Text         = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click       += this.buttonCancel_Click;
            // 
            // textHardV
            // 
            this.textHardV.Location = new Point(255, 142);
            this.textHardV.Name     = "textHardV";
            this.textHardV.ReadOnly = true;
            this.textHardV.Size     = new Size(63, 20);
            this.textHardV.TabIndex = 1;
            this.textHardV.TabStop  = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(158, 145);
            this.label3.Name     = "label3";
            this.label3.Size     = new Size(89, 13);
            this.label3.TabIndex = 2;
            this.label3.Text     = "Hardware Variant";
            // 
            // textFirmwareSystemVersion
            // 
            this.textFirmwareSystemVersion.Location = new Point(255, 194);
            this.textFirmwareSystemVersion.Name     = "textFirmwareSystemVersion";
            this.textFirmwareSystemVersion.ReadOnly = true;
            this.textFirmwareSystemVersion.Size     = new Size(63, 20);
            this.textFirmwareSystemVersion.TabIndex = 1;
            this.textFirmwareSystemVersion.TabStop  = false;
            // 
            // textHwSerial
            // 
            this.textHwSerial.Location = new Point(234, 90);
            this.textHwSerial.Name     = "textHwSerial";
            this.textHwSerial.ReadOnly = true;
            this.textHwSerial.Size     = new Size(181, 20);
            this.textHwSerial.TabIndex = 1;
            this.textHwSerial.TabStop  = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(158, 93);
            this.label5.Name     = "label5";
            this.label5.Size     = new Size(33, 13);
            this.label5.TabIndex = 2;
            this.label5.Text     = "Serial";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new Point(0, 0);
            this.buttonRefresh.Name     = "buttonRefresh";
            this.buttonRefresh.Size     = new Size(75, 23);
            this.buttonRefresh.TabIndex = 5;
            // 
            // textUdpPort
            // 
            this.textUdpPort.Location = new Point(234, 64);
            this.textUdpPort.Name     = "textUdpPort";
            this.textUdpPort.ReadOnly = true;
            this.textUdpPort.Size     = new Size(181, 20);
            this.textUdpPort.TabIndex = 1;
            this.textUdpPort.TabStop  = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(158, 67);
            this.label6.Name     = "label6";
            this.label6.Size     = new Size(52, 13);
            this.label6.TabIndex = 2;
            this.label6.Text     = "UDP-Port";
            // 
            // textChannel
            // 
            this.textChannel.Location = new Point(234, 116);
            this.textChannel.Name     = "textChannel";
            this.textChannel.ReadOnly = true;
            this.textChannel.Size     = new Size(181, 20);
            this.textChannel.TabIndex = 1;
            this.textChannel.TabStop  = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(158, 119);
            this.label7.Name     = "label7";
            this.label7.Size     = new Size(46, 13);
            this.label7.TabIndex = 2;
            this.label7.Text     = "Channel";
            // 
            // textFirmwareApplicationVersion
            // 
            this.textFirmwareApplicationVersion.Location = new Point(255, 220);
            this.textFirmwareApplicationVersion.Name     = "textFirmwareApplicationVersion";
            this.textFirmwareApplicationVersion.ReadOnly = true;
            this.textFirmwareApplicationVersion.Size     = new Size(63, 20);
            this.textFirmwareApplicationVersion.TabIndex = 1;
            this.textFirmwareApplicationVersion.TabStop  = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(158, 171);
            this.label8.Name     = "label8";
            this.label8.Size     = new Size(58, 13);
            this.label8.TabIndex = 2;
            this.label8.Text     = "BL Version";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(158, 197);
            this.label9.Name     = "label9";
            this.label9.Size     = new Size(79, 13);
            this.label9.TabIndex = 2;
            this.label9.Text     = "System Version";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.refreshButton,
                this.buttonActivateDeviceMode,
                this.buttonDeactivateDeviceMode});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name     = "toolStrip1";
            this.toolStrip1.Size     = new Size(427, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text     = "toolStrip1";
            // 
            // refreshButton
            // 
            this.refreshButton.DisplayStyle          = ToolStripItemDisplayStyle.Image;
            this.refreshButton.Image                 = EvraRel.Properties.Resources._112_RefreshArrow_Blue_16x16_72;
            this.refreshButton.ImageTransparentColor = Color.Magenta;
            this.refreshButton.Name                  = "refreshButton";
            this.refreshButton.Size                  = new Size(23, 22);
            this.refreshButton.Text                  = "refreshButton";
            this.refreshButton.ToolTipText           = "requests an update of the hardware list";
            this.refreshButton.Click                += this.refreshButton_Click;
            // 
            // buttonActivateDeviceMode
            // 
            this.buttonActivateDeviceMode.DisplayStyle          = ToolStripItemDisplayStyle.Image;
            this.buttonActivateDeviceMode.Image                 = (Image)resources.GetObject("buttonActivateDeviceMode.Image");
            this.buttonActivateDeviceMode.ImageTransparentColor = Color.Magenta;
            this.buttonActivateDeviceMode.Name                  = "buttonActivateDeviceMode";
            this.buttonActivateDeviceMode.Size                  = new Size(23, 22);
            this.buttonActivateDeviceMode.Text                  = "toolStripButton1";
            this.buttonActivateDeviceMode.ToolTipText           = "activate deviceMode";
            this.buttonActivateDeviceMode.Click                += this.buttonActivateDeviceMode_Click;
            // 
            // buttonDeactivateDeviceMode
            // 
            this.buttonDeactivateDeviceMode.DisplayStyle          = ToolStripItemDisplayStyle.Image;
            this.buttonDeactivateDeviceMode.Image                 = (Image)resources.GetObject("buttonDeactivateDeviceMode.Image");
            this.buttonDeactivateDeviceMode.ImageTransparentColor = Color.Magenta;
            this.buttonDeactivateDeviceMode.Name                  = "buttonDeactivateDeviceMode";
            this.buttonDeactivateDeviceMode.Size                  = new Size(23, 22);
            this.buttonDeactivateDeviceMode.Text                  = "toolStripButton2";
            this.buttonDeactivateDeviceMode.ToolTipText           = "deactivate deviceMode";
            this.buttonDeactivateDeviceMode.Click                += this.buttonDeactivateDeviceMode_Click;
            // 
            // textFirmwareBootloaderVersion
            // 
            this.textFirmwareBootloaderVersion.Location = new Point(255, 168);
            this.textFirmwareBootloaderVersion.Name     = "textFirmwareBootloaderVersion";
            this.textFirmwareBootloaderVersion.ReadOnly = true;
            this.textFirmwareBootloaderVersion.Size     = new Size(63, 20);
            this.textFirmwareBootloaderVersion.TabIndex = 1;
            this.textFirmwareBootloaderVersion.TabStop  = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(158, 223);
            this.label1.Name     = "label1";
            this.label1.Size     = new Size(64, 13);
            this.label1.TabIndex = 2;
            this.label1.Text     = "App Version";
            // 
            // tbDeviceModeNode
            // 
            this.tbDeviceModeNode.Location = new Point(374, 142);
            this.tbDeviceModeNode.Name     = "tbDeviceModeNode";
            this.tbDeviceModeNode.Size     = new Size(41, 20);
            this.tbDeviceModeNode.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(335, 145);
            this.label4.Name     = "label4";
            this.label4.Size     = new Size(33, 13);
            this.label4.TabIndex = 2;
            this.label4.Text     = "Node";
            // 
            // HardwareSelection
            // 
            this.AcceptButton        = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode       = AutoScaleMode.Font;
            this.CancelButton        = this.buttonCancel;
            this.ClientSize          = new Size(427, 301);
            this.Controls.Add(this.tbDeviceModeNode);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textFirmwareBootloaderVersion);
            this.Controls.Add(this.textFirmwareApplicationVersion);
            this.Controls.Add(this.textFirmwareSystemVersion);
            this.Controls.Add(this.textChannel);
            this.Controls.Add(this.textHwSerial);
            this.Controls.Add(this.textUdpPort);
            this.Controls.Add(this.textHardV);
            this.Controls.Add(this.textManufacturer);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon            = (Icon)resources.GetObject("$this.Icon");
            this.Name            = "HardwareSelection";
            this.StartPosition   = FormStartPosition.CenterParent;
            this.Text            = "HardwareSelection";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
