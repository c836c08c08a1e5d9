/*
 * Lets the user pick one of the CAN interfaces known to an ICanInterfaceManager, or an offline
 * entry, and set its baud rate, passive and transmit-echo flags and CAN 2.0A/2.0B mode. The
 * constructor fills the combo box with the offline string at index 0, then one wrapped item per
 * interface, preselecting the manager's active one and copying its flags into the controls.
 * Enabled and checked states are not kept in sync by each handler but recomputed on every
 * Application.Idle pass. Settings are written back to the chosen interface only when OK is
 * pressed, and the caller then reads CanInterface, which is null for offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CommBase;
using ControlsBase;
using log4net;

namespace CanComm
{
    public class CANInterfaceDlg : Form
    {
        private Button browseInterface;
        private Label manufacturer;
        private Label info;
        private GroupBox interfaceGroup;
        private GroupBox settingsGroup;
        private BaudRateList baudList;
        private ColumnHeader columnHeader1;
        private Button okButton;
        private Button cancelButton;
        private HelpProvider helpProvider1;
        private System.ComponentModel.IContainer components;
        private ComboBox selectedInterfaceCombo;
        private CheckBox passiveCheck;
        private CheckBox txEchoCheck;
        /// <summary>
        /// Supplies the interface list and the active interface; Application_Idle consults it again
        /// to restore the mode radios.
        /// </summary>
        private readonly ICanInterfaceManager canInterfaceManager;
        private RadioButton can20aRadio;
        private RadioButton can20bRadio;
        private ImageList imageList1;
        /// <summary>
        /// A running detection is disposed and cleared before a selection change, the settings
        /// dialog, OK or Cancel, so none outlives the choice it was started for.
        /// </summary>
        private DetectBaudRate detectBaudRate;
        private ColumnHeader columnHeader2;

        /// <summary>
        /// The interface that was active when the dialog opened; Cancel tries to reselect it.
        /// </summary>
        private ICanInterface oldSelectedInterface;

        /// <summary>
        /// Null for the offline string at index 0 and when nothing is selected, because only
        /// wrapped items carry an interface; the rest of the dialog treats null as offline.
        /// </summary>
        private ICanInterface SelectedInterface
        {
            get
            {
                if (selectedInterfaceCombo.SelectedItem is CanInterfaceComboItem)
                    return ((CanInterfaceComboItem)selectedInterfaceCombo.SelectedItem).CanInterface;
                return null; 
            }
        }

        public ICanInterface CanInterface
        {
            get { return SelectedInterface; }
        }

        public CANInterfaceDlg(ICanInterfaceManager canInterfaceManager)
        {
            this.canInterfaceManager = canInterfaceManager;
            InitializeComponent();

            // Adds a button column to the baud-rate list; its clicks go to ButtonAction_Click,
            // which edits the rate of the clicked row.
            ListViewExtender extender = new ListViewExtender(baudList);
            ListViewButtonColumn buttonAction = new ListViewButtonColumn(1, true);
            buttonAction.Click += ButtonAction_Click;
            buttonAction.FixedWidth = true;
            extender.AddColumn(buttonAction);

            // The offline string must be added first: index 0 is what the OK handler and
            // Application_Idle test as offline, and what the combo falls back to when OnSelect
            // refuses an interface.
            selectedInterfaceCombo.Items.Add(RM.GetString("offline"));
            foreach (ICanInterface canInterface in canInterfaceManager.Interfaces)
            {
                int index = selectedInterfaceCombo.Items.Add(new CanInterfaceComboItem(canInterface));
                if (canInterface == canInterfaceManager.Active)
                {
                    // Setting the index raises SelectedIndexChanged, wired in InitializeComponent,
                    // so the baud list is bound to this interface before its flags are copied
                    // below.
                    selectedInterfaceCombo.SelectedIndex = index;
                    passiveCheck.Checked = canInterface.Passive;
                    txEchoCheck.Checked = canInterface.TxEcho;
                    can20aRadio.Checked = canInterface.CAN20Aactive;
                    can20bRadio.Checked = canInterface.CAN20Bactive;
                    oldSelectedInterface = canInterface;
                }
            }
            // No listed interface is the active one, so the dialog opens offline.
            if (selectedInterfaceCombo.SelectedIndex == -1)
                selectedInterfaceCombo.SelectedIndex = 0;

            // Application.Idle is a static event, so Dispose must remove this handler or it keeps
            // running against a disposed form and keeps the form alive.
            Application.Idle += Application_Idle;
        }

        private void ButtonAction_Click(object sender, ListViewColumnMouseEventArgs e)
        {
            // Only left clicks edit, and rows whose Tag is not an IBaudRate are ignored; after
            // Change the row text is refreshed because the rate's Name may now differ.
            if (e.Button != MouseButtons.Left)
                return;
            
            IBaudRate baudRate = e.Item.Tag as IBaudRate;
            if (baudRate == null)
                return;
            baudRate.Change();
            e.Item.Text = baudRate.Name;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.Idle -= Application_Idle;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CANInterfaceDlg));
            this.browseInterface = new System.Windows.Forms.Button();
            this.manufacturer = new System.Windows.Forms.Label();
            this.info = new System.Windows.Forms.Label();
            this.interfaceGroup = new System.Windows.Forms.GroupBox();
            this.selectedInterfaceCombo = new System.Windows.Forms.ComboBox();
            this.settingsGroup = new System.Windows.Forms.GroupBox();
            this.can20bRadio = new System.Windows.Forms.RadioButton();
            this.can20aRadio = new System.Windows.Forms.RadioButton();
            this.txEchoCheck = new System.Windows.Forms.CheckBox();
            this.passiveCheck = new System.Windows.Forms.CheckBox();
            this.baudList = new BaudRateList();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.interfaceGroup.SuspendLayout();
            this.settingsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // browseInterface
            // 
            resources.ApplyResources(this.browseInterface, "browseInterface");
            this.browseInterface.Name = "browseInterface";
            this.helpProvider1.SetShowHelp(this.browseInterface, ((bool)(resources.GetObject("browseInterface.ShowHelp"))));
            this.browseInterface.Click += new System.EventHandler(this.browseInterface_Click);
            // 
            // manufacturer
            // 
            this.manufacturer.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.manufacturer, "manufacturer");
            this.manufacturer.Name = "manufacturer";
            this.helpProvider1.SetShowHelp(this.manufacturer, ((bool)(resources.GetObject("manufacturer.ShowHelp"))));
            // 
            // info
            // 
            this.info.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.info, "info");
            this.info.Name = "info";
            this.helpProvider1.SetShowHelp(this.info, ((bool)(resources.GetObject("info.ShowHelp"))));
            // 
            // interfaceGroup
            // 
            this.interfaceGroup.Controls.Add(this.selectedInterfaceCombo);
            this.interfaceGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.interfaceGroup, "interfaceGroup");
            this.interfaceGroup.Name = "interfaceGroup";
            this.helpProvider1.SetShowHelp(this.interfaceGroup, ((bool)(resources.GetObject("interfaceGroup.ShowHelp"))));
            this.interfaceGroup.TabStop = false;
            // 
            // selectedInterfaceCombo
            // 
            this.selectedInterfaceCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.selectedInterfaceCombo, "selectedInterfaceCombo");
            this.selectedInterfaceCombo.Name = "selectedInterfaceCombo";
            this.helpProvider1.SetShowHelp(this.selectedInterfaceCombo, ((bool)(resources.GetObject("selectedInterfaceCombo.ShowHelp"))));
            this.selectedInterfaceCombo.SelectedIndexChanged += new System.EventHandler(this.selectedInterfaceCombo_SelectedIndexChanged);
            // 
            // settingsGroup
            // 
            this.settingsGroup.Controls.Add(this.can20bRadio);
            this.settingsGroup.Controls.Add(this.can20aRadio);
            this.settingsGroup.Controls.Add(this.txEchoCheck);
            this.settingsGroup.Controls.Add(this.passiveCheck);
            this.settingsGroup.Controls.Add(this.baudList);
            this.settingsGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.settingsGroup, "settingsGroup");
            this.settingsGroup.Name = "settingsGroup";
            this.helpProvider1.SetShowHelp(this.settingsGroup, ((bool)(resources.GetObject("settingsGroup.ShowHelp"))));
            this.settingsGroup.TabStop = false;
            // 
            // can20bRadio
            // 
            resources.ApplyResources(this.can20bRadio, "can20bRadio");
            this.can20bRadio.Name = "can20bRadio";
            this.helpProvider1.SetShowHelp(this.can20bRadio, ((bool)(resources.GetObject("can20bRadio.ShowHelp"))));
            this.can20bRadio.UseVisualStyleBackColor = true;
            // 
            // can20aRadio
            // 
            resources.ApplyResources(this.can20aRadio, "can20aRadio");
            this.can20aRadio.Checked = true;
            this.can20aRadio.Name = "can20aRadio";
            this.helpProvider1.SetShowHelp(this.can20aRadio, ((bool)(resources.GetObject("can20aRadio.ShowHelp"))));
            this.can20aRadio.TabStop = true;
            this.can20aRadio.UseVisualStyleBackColor = true;
            // 
            // txEchoCheck
            // 
            resources.ApplyResources(this.txEchoCheck, "txEchoCheck");
            this.txEchoCheck.Name = "txEchoCheck";
            this.helpProvider1.SetShowHelp(this.txEchoCheck, ((bool)(resources.GetObject("txEchoCheck.ShowHelp"))));
            // 
            // passiveCheck
            // 
            resources.ApplyResources(this.passiveCheck, "passiveCheck");
            this.passiveCheck.Name = "passiveCheck";
            this.helpProvider1.SetShowHelp(this.passiveCheck, ((bool)(resources.GetObject("passiveCheck.ShowHelp"))));
            // 
            // baudList
            // 
            this.baudList.BaudRate = null;
            this.baudList.CanInterface = null;
            this.baudList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            resources.ApplyResources(this.baudList, "baudList");
            this.baudList.FullRowSelect = true;
            this.baudList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.baudList.HideSelection = false;
            this.baudList.MultiSelect = false;
            this.baudList.Name = "baudList";
            this.baudList.ShowGroups = false;
            this.helpProvider1.SetShowHelp(this.baudList, ((bool)(resources.GetObject("baudList.ShowHelp"))));
            this.baudList.UseCompatibleStateImageBehavior = false;
            this.baudList.View = System.Windows.Forms.View.Details;
            this.baudList.SelectedIndexChanged += new System.EventHandler(this.baudList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.helpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Hw.ico");
            // 
            // CANInterfaceDlg
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.settingsGroup);
            this.Controls.Add(this.info);
            this.Controls.Add(this.manufacturer);
            this.Controls.Add(this.browseInterface);
            this.Controls.Add(this.interfaceGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CANInterfaceDlg";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowInTaskbar = false;
            this.interfaceGroup.ResumeLayout(false);
            this.settingsGroup.ResumeLayout(false);
            this.settingsGroup.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Wraps an interface so the combo box shows its Name through ToString while
        /// SelectedInterface can still recover the interface object.
        /// </summary>
        private class CanInterfaceComboItem
        {
            public ICanInterface CanInterface;

            public CanInterfaceComboItem(ICanInterface canInterface)
            {
                CanInterface = canInterface;
            }

            public override string ToString()
            {
                return CanInterface.Name;
            }
        }

        /// <summary>
        /// Application_Idle enables this button only when the selected interface implements
        /// ICanInterfaceSettings, which is what the cast below relies on.
        /// </summary>
        private void browseInterface_Click(object sender, EventArgs e)
        {
            if (detectBaudRate != null)
            {
                detectBaudRate.Dispose();
                detectBaudRate = null;
            }
            ((ICanInterfaceSettings)SelectedInterface).ShowSettings();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Outside offline mode at least one of 2.0A or 2.0B must be chosen; otherwise an error
            // is shown and the dialog stays open.
            if (!can20aRadio.Checked && !can20bRadio.Checked && selectedInterfaceCombo.SelectedIndex != 0)
            {
                MessageBox.Show(RM.GetString("msgSelectCanMode"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (detectBaudRate != null)
            {
                detectBaudRate.Dispose();
                detectBaudRate = null;
            }
            // The only place settings reach the interface; offline writes nothing, and setting
            // DialogResult closes the modal dialog.
            if (SelectedInterface != null)
            {
                SelectedInterface.Passive = passiveCheck.Checked;
                SelectedInterface.TxEcho = txEchoCheck.Checked;
                SelectedInterface.BaudRate = baudList.BaudRate;
                SelectedInterface.CAN20Aactive = can20aRadio.Checked;
                SelectedInterface.CAN20Bactive = can20bRadio.Checked;
            }
            DialogResult = DialogResult.OK;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (detectBaudRate != null)
            {
                detectBaudRate.Dispose();
                detectBaudRate = null;
            }
            // Restores the choice made before the dialog opened, then closes with Cancel.
            selectedInterfaceCombo.SelectedItem = oldSelectedInterface;
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Choosing a rate by hand stops any running detection.
        /// </summary>
        private void baudList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (detectBaudRate != null)
            {
                detectBaudRate.Dispose();
                detectBaudRate = null;
            }
        }

        /// <summary>
        /// Runs on each idle pass so control states follow the current selection whatever order the
        /// user edits in; OK is enabled offline or once a baud rate is chosen.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            browseInterface.Enabled = SelectedInterface != null && SelectedInterface is ICanInterfaceSettings;
            okButton.Enabled = selectedInterfaceCombo.SelectedIndex == 0 || baudList.BaudRate != null;
            if (SelectedInterface != null)
            {
                manufacturer.Text = SelectedInterface.Name;
                info.Text = SelectedInterface.Info;
                // Disabled radios mean the previous pass was offline; on returning to an interface
                // they are re-enabled and reloaded from the manager's active interface, with 2.0A
                // as the default when neither is set.
                if (!can20aRadio.Enabled)
                {
                    can20aRadio.Enabled = true;
                    can20bRadio.Enabled = true;
                    foreach (ICanInterface canInterface in canInterfaceManager.Interfaces)
                    {
                        if (canInterface == canInterfaceManager.Active)
                        {
                            can20aRadio.Checked = canInterface.CAN20Aactive;
                            can20bRadio.Checked = canInterface.CAN20Bactive;
                        }
                    }
                    if (!can20aRadio.Checked && !can20bRadio.Checked)
                    {
                        can20aRadio.Checked = true;
                    }
                }
                can20aRadio.Enabled = true;
                // An interface whose CAN20B is false is forced to 2.0A only.
                if (SelectedInterface.CAN20B)
                {
                    can20bRadio.Enabled = true;
                }
                else
                {
                    can20bRadio.Checked = false;
                    can20bRadio.Enabled = false;
                    can20aRadio.Checked = true;
                }

                
                // Passive and transmit echo exclude each other, so a checked box disables the
                // other; when both are checked, as the active interface may already have them,
                // both stay enabled so one can be cleared.
                if (passiveCheck.Checked && txEchoCheck.Checked)
                {
                    passiveCheck.Enabled = true;
                    txEchoCheck.Enabled = true;
                }
                else
                {
                    passiveCheck.Enabled = !txEchoCheck.Checked;
                    txEchoCheck.Enabled = !passiveCheck.Checked;
                }
            }
            else
            {
                // Offline clears and disables everything, which also makes the re-enable branch
                // above run on the next return to an interface.
                manufacturer.Text = string.Empty;
                info.Text = string.Empty;
                passiveCheck.Enabled = false;
                txEchoCheck.Enabled = false;
                can20aRadio.Enabled = false;
                can20bRadio.Enabled = false;
                can20aRadio.Checked = false;
                can20bRadio.Checked = false;
            }
        }

        private void selectedInterfaceCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (detectBaudRate != null)
            {
                detectBaudRate.Dispose();
                detectBaudRate = null;
            }

            // OnSelect lets the interface refuse selection; the combo then falls back to offline,
            // which re-enters this handler with a null interface before this call continues.
            if (SelectedInterface != null && SelectedInterface is ICanInterfaceSettings)
                if (!((ICanInterfaceSettings)SelectedInterface).OnSelect())
                    selectedInterfaceCombo.SelectedIndex = 0;

            // The baud list follows the selection and is unbound when offline.
            baudList.CanInterface = SelectedInterface;
            

            if (SelectedInterface != null)
            {
                baudList.Focus();
            }
        }

        private delegate void SetBaudRateDelegate(IBaudRate baudRate);
        
        /// <summary>
        /// BeginInvoke queues SetBaudRate onto the form's UI thread and returns without waiting, so
        /// this may be called from another thread.
        /// </summary>
        private void BaudRateDetected(ICanInterface canInterface, IBaudRate baudRate)
        {
            BeginInvoke(new SetBaudRateDelegate(SetBaudRate), baudRate);
        }

        private void SetBaudRate(IBaudRate baudRate)
        {
            // A detected rate only fills an empty selection; a rate the user has already picked is
            // kept.
            if (baudList.BaudRate != null)
                return;
            baudList.BaudRate = baudRate;
        }

    }
}
