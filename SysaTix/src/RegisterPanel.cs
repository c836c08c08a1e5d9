/*
 * A wizard page that gathers a user name, company and serial number in three text boxes, exposes
 * them through read-only properties and can be prefilled by Init. Whenever the page becomes
 * visible, the name box takes focus. The page checks none of the values, and the serial format
 * shows only as a hint in the label text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaTix
{
	/// <summary>
	/// First page of the activation wizard: the user's name, company and the serial number of the
	/// licence, from which ActivatePanel makes the hardware ID.
	/// </summary>
	public class RegisterPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label companyNameLabel;
		private System.Windows.Forms.Label serialNumberLabel;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.TextBox companyNameTextBox;
		private System.Windows.Forms.TextBox serialNumberTextBox;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// These read straight from the boxes, so they give whatever is typed at that moment,
		/// untrimmed and unchecked.
		/// </summary>
		public string RegisterUserName {get{return userNameTextBox.Text;} }
		public string RegisterCompanyName {get{return companyNameTextBox.Text;} }
		public string SerialNumber {get{return serialNumberTextBox.Text;} }

		public RegisterPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Fills the fields with the details of an earlier registration.
		/// </summary>
		public void Init(string userName, string companyName, string serialNumber)
		{
			// A null argument leaves the box empty, because setting TextBox.Text to null gives an
			// empty string.
			userNameTextBox.Text = userName;
			companyNameTextBox.Text = companyName;
			serialNumberTextBox.Text = serialNumber;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Focus is set before base raises VisibleChanged, so any handler of that event already
			// sees the name box focused.
			if(this.Visible)
				userNameTextBox.Focus();
			base.OnVisibleChanged (e);
		}

		/// <summary> 
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.companyNameLabel = new System.Windows.Forms.Label();
			this.companyNameTextBox = new System.Windows.Forms.TextBox();
			this.serialNumberLabel = new System.Windows.Forms.Label();
			this.serialNumberTextBox = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(344, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter your name, your company and your serial number (XXXXX-XXX):";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.groupBox1.Controls.Add(this.userNameLabel);
			this.groupBox1.Controls.Add(this.userNameTextBox);
			this.groupBox1.Controls.Add(this.companyNameLabel);
			this.groupBox1.Controls.Add(this.companyNameTextBox);
			this.groupBox1.Controls.Add(this.serialNumberLabel);
			this.groupBox1.Controls.Add(this.serialNumberTextBox);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 176);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Register";
			// 
			// userNameLabel
			// 
			this.userNameLabel.Location = new System.Drawing.Point(16, 72);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(104, 20);
			this.userNameLabel.TabIndex = 0;
			this.userNameLabel.Text = "&Name:";
			this.userNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.userNameTextBox.Location = new System.Drawing.Point(120, 72);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new System.Drawing.Size(240, 20);
			this.userNameTextBox.TabIndex = 1;
			// 
			// companyNameLabel
			// 
			this.companyNameLabel.Location = new System.Drawing.Point(16, 104);
			this.companyNameLabel.Name = "companyNameLabel";
			this.companyNameLabel.Size = new System.Drawing.Size(104, 20);
			this.companyNameLabel.TabIndex = 2;
			this.companyNameLabel.Text = "&Company:";
			this.companyNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// companyNameTextBox
			// 
			this.companyNameTextBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.companyNameTextBox.Location = new System.Drawing.Point(120, 104);
			this.companyNameTextBox.Name = "companyNameTextBox";
			this.companyNameTextBox.Size = new System.Drawing.Size(240, 20);
			this.companyNameTextBox.TabIndex = 3;
			// 
			// serialNumberLabel
			// 
			this.serialNumberLabel.Location = new System.Drawing.Point(16, 136);
			this.serialNumberLabel.Name = "serialNumberLabel";
			this.serialNumberLabel.Size = new System.Drawing.Size(104, 20);
			this.serialNumberLabel.TabIndex = 4;
			this.serialNumberLabel.Text = "&Serial number:";
			this.serialNumberLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// serialNumberTextBox
			// 
			this.serialNumberTextBox.Location = new System.Drawing.Point(120, 136);
			this.serialNumberTextBox.Name = "serialNumberTextBox";
			this.serialNumberTextBox.Size = new System.Drawing.Size(96, 20);
			this.serialNumberTextBox.TabIndex = 5;
			// 
			// RegisterPanel
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Name = "RegisterPanel";
			this.Size = new System.Drawing.Size(376, 176);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
