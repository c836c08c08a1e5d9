/*
 * Modal dialog that lists device profiles and lets the user pick one. The constructor fills the
 * list with "Number - Name" entries, each tagged with its profile, and preselects the entry equal
 * to the given profile. OK, or a double-click, copies the profile of the single selected item into
 * SelectedProfile and closes with DialogResult.OK; Cancel leaves SelectedProfile as it was passed
 * in.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Eds.CODB;
using System.Resources;

namespace SysaTix.CODB
{
	public class SelectDeviceProfile : SelveRel.Visuals.BaseForm
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ListView profileList;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.ComponentModel.Container components = null;

		private DeviceProfiles profiles = null;
        public DeviceProfile SelectedProfile = null;
        public SelectDeviceProfile(DeviceProfiles profiles, DeviceProfile selectedProfile)
		{
			InitializeComponent();
			this.profiles = profiles;
			this.SelectedProfile = selectedProfile;

			foreach( DeviceProfile profile in profiles.profiles )
			{
				ListViewItem newItem = new ListViewItem(
					string.Format("{0} - {1}", profile.Number, profile.Name));
				newItem.Tag = profile;
                this.profileList.Items.Add(newItem);
                if (profile == this.SelectedProfile)
                    newItem.Selected = true;
            }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDeviceProfile));
			this.profileList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// profileList
			// 
			resources.ApplyResources(this.profileList, "profileList");
			this.profileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.profileList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.profileList.HideSelection = false;
			this.profileList.Name = "profileList";
			this.helpProvider1.SetShowHelp(this.profileList, ((bool)(resources.GetObject("profileList.ShowHelp"))));
			this.profileList.UseCompatibleStateImageBehavior = false;
			this.profileList.View = System.Windows.Forms.View.Details;
			this.profileList.DoubleClick += new System.EventHandler(this.profileList_DoubleClick);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.helpProvider1.SetShowHelp(this.buttonCancel, ((bool)(resources.GetObject("buttonCancel.ShowHelp"))));
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.ForeColor = System.Drawing.Color.Black;
			this.buttonOK.Name = "buttonOK";
			this.helpProvider1.SetShowHelp(this.buttonOK, ((bool)(resources.GetObject("buttonOK.ShowHelp"))));
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.profileList);
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.helpProvider1.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectDeviceProfile";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ResumeLayout(false);
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// With zero or several items selected, the previous SelectedProfile is kept, but the
			// dialog still closes with OK.
			if( profileList.SelectedItems.Count == 1 )
				SelectedProfile = (DeviceProfile)profileList.SelectedItems[0].Tag;
			DialogResult = DialogResult.OK;
		}

		private void profileList_DoubleClick(object sender, System.EventArgs e)
		{
			if( profileList.SelectedItems.Count == 1 )
				buttonOK_Click(sender, e);
		}
	}
}
