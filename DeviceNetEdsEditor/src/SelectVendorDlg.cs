/*
 * Modal dialog that lets the user pick a vendor and returns its numeric ID in the public VendorID
 * field, with DialogResult.OK. The list shows either every known vendor or only those whose IDs
 * appear among the pool's racks, modules and linear modules; the show-all check box switches
 * between the two. Both lists are sorted by vendor name. While the dialog is open, an
 * Application.Idle handler keeps OK enabled only when a vendor is selected, and typed letters
 * build a prefix search that a timer clears after half a second without typing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using ApplicationSettings;

using Eds;
using Eds.DeviceNet;

namespace DeviceNetEdsEditor
{
	/// <summary>
	/// Summary description for SelectVendorDlg.
	/// </summary>
	public class SelectVendorDlg : Form
	{
        private Pool pool = Pool.Instance;
        private VendorIDs vendorIDs = VendorIDs.Instance;
        private ListBox vendorListBox;
        private Button okButton;
        private Button cancelButton;
        private CheckBox showAllCheck;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.HelpProvider helpProvider1;

        /// <summary>
        /// Set to the chosen vendor's numeric ID only when OK is accepted; the caller reads it
        /// after the dialog closes.
        /// </summary>
        public ushort VendorID;
        /// <summary>
        /// Letters typed so far for the prefix search; cleared by keyboardTimeout_Tick.
        /// </summary>
        private string keyboardSearch = string.Empty;
        private System.Windows.Forms.Timer keyboardTimeout;

        /// <summary>
        /// Object used to keep EdsFiles (DnEds) in the vendorListBox
        /// </summary>
        private class EdsItem
        {
            public DnEds Eds;

            public EdsItem(DnEds eds)
            {
                Eds = eds;
            }

            /// <summary>
            /// The list box would show the device's product name for this item.
            /// </summary>
            public override string ToString()
            {
                return Eds.DeviceSection.ProdName;
            }
        }

		public SelectVendorDlg()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

            // Starts in the filtered view when the first recent-vendor slot holds a value;
            // otherwise show-all starts checked.
            bool show = (ApplicationSettings.Settings.Instance.DeviceNetRecentVendors[0] != null);
            // Setting Checked can raise CheckedChanged, which rebuilds the list before the call
            // below also does.
            showAllCheck.Checked = !show;
            InitVendorList(show);

            // Application.Idle is a static event, so Dispose must remove this handler or the
            // application keeps a reference to the closed form.
            Application.Idle += new EventHandler(Application_Idle);
		}

        /// <summary>
        /// Rebuilds vendorListBox. When mruOnly is true, the list is limited to vendors whose ID is
        /// used in the pool.
        /// </summary>
        void InitVendorList(bool mruOnly)
        {
            VendorIDs.VendorNameComparer comp = new VendorIDs.VendorNameComparer();
            // Sorts a copy so the shared vendor table keeps its own order.
            VendorID[] vendors = (VendorID[])vendorIDs.Vendors.Clone();
            Array.Sort(vendors, comp);

            if (vendorListBox.SelectedItem != null)
            {
                VendorID vid = (VendorID)vendorListBox.SelectedItem;
            }

            vendorListBox.Items.Clear();
            if (mruOnly)
            {
                // Make a list of all the vendor Ids used by the Racks and modules
                ArrayList vendorIdList = new ArrayList();
                foreach (Pool.EdsInfo edsInfo in pool.GetRacks())
                    vendorIdList.Add(edsInfo.Key.VendCode);
                // Sorted so that duplicates sit side by side and the list can later be merged and
                // binary-searched.
                ushort[] vendorIdsOfRacks = (ushort[])vendorIdList.ToArray(typeof(ushort));
                Array.Sort(vendorIdsOfRacks);

                // Remove duplicates
                ArrayList vendorIdsUsed = new ArrayList();
                for (int i = 0; i < vendorIdsOfRacks.Length; i ++)
                {
                    ushort vendorId = vendorIdsOfRacks[i];
                    // Skips an ID equal to the last one kept, so [2, 2, 5] becomes [2, 5]. When i
                    // is 0 the kept list is still empty, so the comparison is not evaluated.
                    if (i > 0 && (ushort)vendorIdsUsed[vendorIdsUsed.Count - 1] == vendorId)
                        continue;

                    vendorIdsUsed.Add(vendorId);
                }

                // Add vendor Ids used by the Modules
                int startIdx = 0;
                foreach (ushort vid in pool.GetAllModuleVendors())
                {
                    // Merges module vendor IDs into the sorted list. startIdx only moves forward,
                    // so the order stays sorted when the pool yields IDs in ascending order.
                    // Example: merging [5, 7, 9] into [3, 7] inserts 5 at index 1, skips 7 as
                    // already present, and appends 9, giving [3, 5, 7, 9].
                    while (startIdx < vendorIdsUsed.Count && (ushort)vendorIdsUsed[startIdx] < vid)
                        startIdx ++;
                    if (startIdx < vendorIdsUsed.Count && (ushort)vendorIdsUsed[startIdx] == vid)
                        continue;
                    vendorIdsUsed.Insert(startIdx++, vid);
                }

                // Add vendor Ids used by the Linear modules
                startIdx = 0;
                // Same merge for linear-module vendors, starting again from the front of the list.
                foreach (ushort vid in pool.GetAllLinearVendors())
                {
                    while (startIdx < vendorIdsUsed.Count && (ushort)vendorIdsUsed[startIdx] < vid)
                        startIdx ++;
                    if (startIdx < vendorIdsUsed.Count && (ushort)vendorIdsUsed[startIdx] == vid)
                        continue;
                    vendorIdsUsed.Insert(startIdx++, vid);
                }

                // Copy the list of Vendor IDs to an array
                ushort[] vendIdArray = (ushort[])vendorIdsUsed.ToArray(typeof(ushort));

                // Put the vendors with matching IDs into the list
                foreach (VendorID vendorId in vendors)
                {
                    // Look up the vendor ID in the list.
                    if (Array.BinarySearch(vendIdArray, vendorId.ID) < 0)
                        continue;

                    // Vendors keep the name order of the sorted copy; the BinarySearch above needs
                    // vendIdArray sorted by ID, which the merges preserve.
                    vendorListBox.Items.Add(vendorId);
                }

                // If the the user was not shown any vendors,
                // hide the check box, and show all vendors.
                if (vendorListBox.Items.Count == 0)
                {
                    // Checked is false whenever the filtered list is built, so setting it here
                    // raises CheckedChanged, and that handler refills the box with all vendors.
                    showAllCheck.Visible = false;
                    showAllCheck.Checked = true;
                }
            }
            else
            {           // Show all vendors
                foreach (VendorID vid in vendors)
                    vendorListBox.Items.Add(vid);
            }
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// A new delegate for the same method and target compares equal, so this removes
				// the handler added in the constructor.
				Application.Idle -= new EventHandler(Application_Idle);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectVendorDlg));
            this.vendorListBox = new System.Windows.Forms.ListBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.showAllCheck = new System.Windows.Forms.CheckBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.keyboardTimeout = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // vendorListBox
            // 
            resources.ApplyResources(this.vendorListBox, "vendorListBox");
            this.vendorListBox.BackColor = System.Drawing.SystemColors.Window;
            this.vendorListBox.Name = "vendorListBox";
            this.helpProvider1.SetShowHelp(this.vendorListBox, ((bool)(resources.GetObject("vendorListBox.ShowHelp"))));
            this.vendorListBox.DoubleClick += new System.EventHandler(this.vendorListBox_DoubleClick);
            this.vendorListBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.vendorListBox_KeyPress);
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
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            // 
            // showAllCheck
            // 
            resources.ApplyResources(this.showAllCheck, "showAllCheck");
            this.showAllCheck.Name = "showAllCheck";
            this.helpProvider1.SetShowHelp(this.showAllCheck, ((bool)(resources.GetObject("showAllCheck.ShowHelp"))));
            this.showAllCheck.CheckedChanged += new System.EventHandler(this.showAllCheck_CheckedChanged);
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // keyboardTimeout
            // 
            this.keyboardTimeout.Enabled = true;
            this.keyboardTimeout.Interval = 500;
            this.keyboardTimeout.Tick += new System.EventHandler(this.keyboardTimeout_Tick);
            // 
            // SelectVendorDlg
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.showAllCheck);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.vendorListBox);
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MinimizeBox = false;
            this.Name = "SelectVendorDlg";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Runs each time the message queue empties, so the button follows selection changes from
		/// mouse, keyboard or list rebuilds.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			// Enable the OK button only when there's a vendor selected
            okButton.Enabled = (vendorListBox.SelectedIndex != -1);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
            // Without a selection nothing happens, which also covers a double-click on empty
            // space.
            if (vendorListBox.SelectedItem == null)
                return;

            VendorID vendorID = (VendorID)vendorListBox.SelectedItem;
			
            // Records the vendor name in the recent-vendor settings before returning its ID.
            ApplicationSettings.Settings.Instance.AddDeviceNetRecentVendor(vendorID.Name);

            VendorID = vendorID.ID;

            // Setting DialogResult closes the modal form and makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
        }

        private void showAllCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Checked means show all vendors, so the filter flag is its negation.
            InitVendorList(! showAllCheck.Checked);
        }

		private void vendorListBox_DoubleClick(object sender, EventArgs e)
		{
			okButton_Click(sender, e);
		}

        private void vendorListBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only ASCII letters take part in the search; other keys are left to the list box.
            if (e.KeyChar >= 'a' && e.KeyChar <= 'z' || e.KeyChar >= 'A' && e.KeyChar <= 'Z')
            {
                keyboardSearch += e.KeyChar;
                if (vendorListBox.Items.Count > 0)
                {
                    foreach (VendorID listItem in vendorListBox.Items)
                    {
                        // Case-insensitive prefix match on vendor name; the first match in list
                        // order is selected. Typing m then o within half a second selects the
                        // first name starting with mo.
                        if (listItem.Name.StartsWith(keyboardSearch, true, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            try
                            {
                                vendorListBox.SelectedIndex = vendorListBox.Items.IndexOf(listItem);
                                break;
                            }
                            catch {}
                        }
                    }
                }
                // Each letter restarts the 500 ms interval, so the buffer clears half a second
                // after the last letter.
                keyboardTimeout.Stop();     // Restart the search timeout
                keyboardTimeout.Start();    // Restart the search timeout
                // Marks the key as handled so the list box's own first-letter selection does not
                // replace this one.
                e.Handled = true;
            }
        }

        private void keyboardTimeout_Tick(object sender, EventArgs e)
        {
            keyboardSearch = string.Empty;
        }
	}
}
