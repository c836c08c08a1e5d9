namespace SysaTix.Options
{
	partial class AdvancedOptionsPanel
	{
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cbSdoAutoRead;
		private System.Windows.Forms.CheckBox cbPostfixEdsComments;
		private System.Windows.Forms.CheckBox cbUseDeviceNet;
		private System.Windows.Forms.CheckBox cbSdoAutoReadOnlyOnLeftMouseButton;
		private System.ComponentModel.Container components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbUseDeviceNet = new System.Windows.Forms.CheckBox();
			this.cbPostfixEdsComments = new System.Windows.Forms.CheckBox();
			this.cbSdoAutoRead = new System.Windows.Forms.CheckBox();
			this.cbSdoAutoReadOnlyOnLeftMouseButton = new System.Windows.Forms.CheckBox();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.groupBox2.Controls.Add(this.cbUseDeviceNet);
			this.groupBox2.Controls.Add(this.cbPostfixEdsComments);
			this.groupBox2.Controls.Add(this.cbSdoAutoReadOnlyOnLeftMouseButton);
			this.groupBox2.Controls.Add(this.cbSdoAutoRead);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(416, 147);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Enable / Disable";
			// 
			// cbUseDeviceNet
			// 
			this.cbUseDeviceNet.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbUseDeviceNet.Location = new System.Drawing.Point(16, 114);
			this.cbUseDeviceNet.Name = "cbUseDeviceNet";
			this.cbUseDeviceNet.Size = new System.Drawing.Size(392, 24);
			this.cbUseDeviceNet.TabIndex = 0;
			this.cbUseDeviceNet.Text = "Use DeviceNet (please restart SysaTix after change)";
			// 
			// cbPostfixEdsComments
			// 
			this.cbPostfixEdsComments.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbPostfixEdsComments.Location = new System.Drawing.Point(16, 84);
			this.cbPostfixEdsComments.Name = "cbPostfixEdsComments";
			this.cbPostfixEdsComments.Size = new System.Drawing.Size(392, 24);
			this.cbPostfixEdsComments.TabIndex = 0;
			this.cbPostfixEdsComments.Text = "postfix EDS-comments";
			// 
			// cbSdoAutoRead
			// 
			this.cbSdoAutoRead.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbSdoAutoRead.Location = new System.Drawing.Point(16, 24);
			this.cbSdoAutoRead.Name = "cbSdoAutoRead";
			this.cbSdoAutoRead.Size = new System.Drawing.Size(392, 24);
			this.cbSdoAutoRead.TabIndex = 0;
			this.cbSdoAutoRead.Text = "SDO-Read on click";
			this.cbSdoAutoRead.CheckedChanged += new System.EventHandler(this.cbSdoAutoRead_CheckedChanged);
			// 
			// cbSdoAutoReadOnlyOnLeftMouseButton
			// 
			this.cbSdoAutoReadOnlyOnLeftMouseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbSdoAutoReadOnlyOnLeftMouseButton.Location = new System.Drawing.Point(36, 54);
			this.cbSdoAutoReadOnlyOnLeftMouseButton.Name = "cbSdoAutoReadOnlyOnLeftMouseButton";
			this.cbSdoAutoReadOnlyOnLeftMouseButton.Size = new System.Drawing.Size(372, 24);
			this.cbSdoAutoReadOnlyOnLeftMouseButton.TabIndex = 0;
			this.cbSdoAutoReadOnlyOnLeftMouseButton.Text = "Only on left mouse button click";
			// 
			// AdvancedOptionsPanel
			// 
			this.Controls.Add(this.groupBox2);
			this.Name = "AdvancedOptionsPanel";
			this.Size = new System.Drawing.Size(432, 296);
			this.Load += new System.EventHandler(this.AdvancedOptionsPanel_Load);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
