/*
 * Edits an SDO access configuration object in a modal dialog. The constructor copies the node
 * number, timeout, verify flag and block transfer settings into the controls. The OK handler
 * checks the text fields and writes them back only when every check passes, so Cancel or a
 * rejected entry leaves the object as it was. The block size box and the fallback checkbox are
 * enabled only while block transfer is checked, both at start and on each toggle.
 */
namespace SysaTix.ObjDir.SDOAccess
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using SelveRel.Visuals;

	/// <summary>
	/// Zusammenfassung für SDOConfig.
	/// </summary>
	public class SDOConfigDlg : BaseForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.TextBox nodeNumberEdit;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox timeoutEdit;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.CheckBox verifyCheckBox;
		private CanAccess.SDOConfig sdoConfig;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.CheckBox cbUseBlockTransfer;
		private System.Windows.Forms.TextBox tbBlockSize;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox cbBlockTransferFallback;
		private System.ComponentModel.Container components = null;

		public SDOConfigDlg(CanAccess.SDOConfig sdoConfig)
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
			this.StartPosition = FormStartPosition.CenterParent;
			this.sdoConfig = sdoConfig;
			// A node number of -1 leaves the node field empty, so the user has to enter one before
			// OK can succeed.
			if (sdoConfig.NodeNumber != -1)
				nodeNumberEdit.Text = sdoConfig.NodeNumber.ToString();
			timeoutEdit.Text = sdoConfig.Timeout.ToString();
			verifyCheckBox.Checked = sdoConfig.Verify;
			cbUseBlockTransfer.Checked = sdoConfig.UseSdoBlockTransfer;
			tbBlockSize.Text = sdoConfig.SdoBlockTransferSize.ToString();
			tbBlockSize.Enabled = cbUseBlockTransfer.Checked;
			cbBlockTransferFallback.Enabled = cbUseBlockTransfer.Checked;
			cbBlockTransferFallback.Checked = sdoConfig.UseSdoBlockTransferFallback;
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SDOConfigDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.nodeNumberEdit = new System.Windows.Forms.TextBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.timeoutEdit = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.verifyCheckBox = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.tbBlockSize = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbUseBlockTransfer = new System.Windows.Forms.CheckBox();
			this.cbBlockTransferFallback = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.helpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// nodeNumberEdit
			// 
			resources.ApplyResources(this.nodeNumberEdit, "nodeNumberEdit");
			this.nodeNumberEdit.Name = "nodeNumberEdit";
			this.helpProvider1.SetShowHelp(this.nodeNumberEdit, ((bool)(resources.GetObject("nodeNumberEdit.ShowHelp"))));
			// 
			// OKButton
			// 
			resources.ApplyResources(this.OKButton, "OKButton");
			this.OKButton.Name = "OKButton";
			this.helpProvider1.SetShowHelp(this.OKButton, ((bool)(resources.GetObject("OKButton.ShowHelp"))));
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// timeoutEdit
			// 
			resources.ApplyResources(this.timeoutEdit, "timeoutEdit");
			this.timeoutEdit.Name = "timeoutEdit";
			this.helpProvider1.SetShowHelp(this.timeoutEdit, ((bool)(resources.GetObject("timeoutEdit.ShowHelp"))));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.helpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			// 
			// verifyCheckBox
			// 
			resources.ApplyResources(this.verifyCheckBox, "verifyCheckBox");
			this.verifyCheckBox.Name = "verifyCheckBox";
			this.helpProvider1.SetShowHelp(this.verifyCheckBox, ((bool)(resources.GetObject("verifyCheckBox.ShowHelp"))));
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// tbBlockSize
			// 
			resources.ApplyResources(this.tbBlockSize, "tbBlockSize");
			this.tbBlockSize.Name = "tbBlockSize";
			this.helpProvider1.SetShowHelp(this.tbBlockSize, ((bool)(resources.GetObject("tbBlockSize.ShowHelp"))));
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.helpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
			// 
			// cbUseBlockTransfer
			// 
			resources.ApplyResources(this.cbUseBlockTransfer, "cbUseBlockTransfer");
			this.cbUseBlockTransfer.Name = "cbUseBlockTransfer";
			this.cbUseBlockTransfer.UseVisualStyleBackColor = true;
			this.cbUseBlockTransfer.CheckedChanged += new System.EventHandler(this.CbUseBlockTransfer_CheckedChanged);
			// 
			// cbBlockTransferFallback
			// 
			resources.ApplyResources(this.cbBlockTransferFallback, "cbBlockTransferFallback");
			this.cbBlockTransferFallback.Name = "cbBlockTransferFallback";
			this.helpProvider1.SetShowHelp(this.cbBlockTransferFallback, ((bool)(resources.GetObject("cbBlockTransferFallback.ShowHelp"))));
			this.cbBlockTransferFallback.UseVisualStyleBackColor = true;
			this.cbBlockTransferFallback.CheckedChanged += new System.EventHandler(this.CbUseBlockTransfer_CheckedChanged);
			// 
			// SDOConfigDlg
			// 
			this.AcceptButton = this.OKButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.cbBlockTransferFallback);
			this.Controls.Add(this.cbUseBlockTransfer);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.verifyCheckBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbBlockSize);
			this.Controls.Add(this.timeoutEdit);
			this.Controls.Add(this.nodeNumberEdit);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SDOConfigDlg";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// Empty or non-numeric node or timeout text makes Convert.ToInt32 throw into the outer
			// catch, which returns without a message, so the dialog stays open.
			try
			{
				int nodeNr = Convert.ToInt32(nodeNumberEdit.Text);
				// Valid nodes run from 1 to 127; for example, 0 or 128 shows the range error and
				// returns.
				if (nodeNr < 1 || nodeNr > 127)
				{
					MessageBox.Show(RM.GetString("mb.errRangeNode"),
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				int timeout = Convert.ToInt32(timeoutEdit.Text);
				if (timeout < 0)
				{
					MessageBox.Show(RM.GetString("msg.negTimout"),
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// Unparsable block size counts as 0 and fails the range check. With block transfer
				// off, the size is never range-checked.
				int blockSizeR = 0;
				try
				{
					blockSizeR = Convert.ToInt32(tbBlockSize.Text);
				}
				catch (FormatException)
				{
					blockSizeR = 0;
				}
				// Example: with block transfer on, both "128" and "abc" (read as 0) show the block
				// size range error.
				if (cbUseBlockTransfer.Checked && (blockSizeR < 1 || blockSizeR > 127))
				{
					MessageBox.Show(RM.GetString("mb.errRangeBlocksize"),
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// Fields are written only after all three checks pass, so sdoConfig is never left
				// partly updated by a rejected entry.
				sdoConfig.NodeNumber = nodeNr;
				sdoConfig.Timeout = timeout;
				sdoConfig.Verify = verifyCheckBox.Checked;
				sdoConfig.UseSdoBlockTransfer = cbUseBlockTransfer.Checked;
				// With block transfer off and non-numeric text, TryParse stores 0 as the block
				// size.
				int.TryParse(tbBlockSize.Text, out sdoConfig.SdoBlockTransferSize);
				sdoConfig.UseSdoBlockTransferFallback = cbBlockTransferFallback.Checked;
			}
			catch (Exception)
			{
				return;
			}
			// The OK button has no DialogResult of its own, so the dialog closes only here, after
			// the checks have passed.
			DialogResult = DialogResult.OK;
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Both checkboxes are wired to this handler; toggling the fallback box reapplies the same
		/// enabled state.
		/// </summary>
		private void CbUseBlockTransfer_CheckedChanged(object sender, System.EventArgs e)
		{
			tbBlockSize.Enabled = cbUseBlockTransfer.Checked;
			cbBlockTransferFallback.Enabled = cbUseBlockTransfer.Checked;
		}
	}
}
