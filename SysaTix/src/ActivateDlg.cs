/*
 * Runs a two-page registration and activation wizard. The register panel collects user, company
 * and serial number, and the activate panel is then initialised from those entries and supplies
 * the hardware ID and key. Both panels sit in the place of the hidden designer placeholder, with
 * only one visible at a time, and currentPage decides what the OK and Cancel buttons do. The form
 * closes only through the buttons' approved paths, after which the caller reads the results
 * through the public properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SysaTix
{
	public class ActivateDlg : System.Windows.Forms.Form
	{
        public string RegisterUserName
        {
            get
            {
                return registerPanel.RegisterUserName;
            }
        }

        public string RegisterCompanyName
        {
            get
            {
                return registerPanel.RegisterCompanyName;
            }
        }

        public string SerialNumber
        {
            get
            {
                return registerPanel.SerialNumber;
            }
        }

        public string HardwareID
        {
            get
            {
                return activatePanel.HardwareID;
            }
        }

        public string Key
        {
            get
            {
                return activatePanel.Key;
            }
        }

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Panel dummyPanel;
		private System.Windows.Forms.Button okButton;

		private System.ComponentModel.Container components = null;

		private RegisterPanel registerPanel = new RegisterPanel();
		private ActivatePanel activatePanel = new ActivatePanel();

		enum Pages
		{
			Register,
			Activate
		}

		private Pages currentPage = Pages.Register;
        private Auth authInit;

		/// <summary>
		/// Set only by the two button paths that end the dialog, and OnClosing refuses every other
		/// close. When the form is shown as a dialog, that includes the close started on the
		/// Activate page by the Cancel button's own DialogResult.
		/// </summary>
		private bool closingApproved = false;

		public ActivateDlg(Auth authInit)
		{
            this.authInit = authInit;
			// Erforderlich für die Windows Form-Designerunterstützung
			InitializeComponent();
			Application.Idle += Application_Idle;
		}

		/// <summary>
		/// Bereinigen, die verwendeten Ressourcen freigeben.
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
		/// Erforderliche Methode für die Designerunterstützung - ändern Sie den Inhalt
		/// der Methode nicht mit dem Code-Editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivateDlg));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.dummyPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(72, 72);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 14;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.BackColor = System.Drawing.SystemColors.Window;
			this.label1.Location = new System.Drawing.Point(72, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(370, 72);
			this.label1.TabIndex = 15;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(232, 296);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(96, 23);
			this.okButton.TabIndex = 16;
			this.okButton.Text = "&Next >";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(120, 296);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(96, 23);
			this.cancelButton.TabIndex = 17;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// dummyPanel
			// 
			this.dummyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dummyPanel.Location = new System.Drawing.Point(32, 96);
			this.dummyPanel.Name = "dummyPanel";
			this.dummyPanel.Size = new System.Drawing.Size(376, 176);
			this.dummyPanel.TabIndex = 18;
			this.dummyPanel.Visible = false;
			// 
			// ActivateDlg
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(440, 334);
			this.ControlBox = false;
			this.Controls.Add(this.dummyPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(446, 366);
			this.Name = "ActivateDlg";
			this.Text = "Activate SysaTix";
			this.Load += new System.EventHandler(this.ActivateDlg_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void ActivateDlg_Load(object sender, System.EventArgs e)
		{
			label1.Text = RM.GetString("activate.header");

			// The panels copy the placeholder's bounds and anchor, so moving or resizing
			// dummyPanel in the designer lays them out; dummyPanel itself stays hidden.
			registerPanel.Bounds = dummyPanel.Bounds;
			registerPanel.Anchor = dummyPanel.Anchor;
            if(authInit != null)
            {
                registerPanel.Init(authInit.UserName, authInit.CompanyName, authInit.SerialNumber);
            }

			activatePanel.Bounds = dummyPanel.Bounds;
			activatePanel.Anchor = dummyPanel.Anchor;
            
			activatePanel.Visible = false;
            this.Controls.AddRange(new Control[] { registerPanel, activatePanel });
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			switch (currentPage)
			{
				case Pages.Register:
					// The activate panel's Init decides whether the entries allow moving on; when
					// it returns false, the wizard stays on the register page.
					if (!activatePanel.Init(registerPanel.RegisterUserName, registerPanel.RegisterCompanyName, registerPanel.SerialNumber)) return;

					// switch to next page
					okButton.Text = RM.GetString("activate.finish");
					cancelButton.Text = RM.GetString("activate.back");

					currentPage = Pages.Activate;
					activatePanel.Visible = true;
					registerPanel.Visible = false;
					break;

				case Pages.Activate:
					// The flag must be set before DialogResult, because on a form shown as a
					// dialog, assigning DialogResult starts the close that OnClosing checks.
					closingApproved = true;
					DialogResult = DialogResult.OK;
					break;
			}

		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			switch (currentPage)
			{
				case Pages.Register:
					closingApproved = true;
					DialogResult = DialogResult.Cancel;
					break;

				// Acts as Back: the button labels return to Next and Cancel, and the register
				// panel is shown again with its entries kept.
				case Pages.Activate:
					okButton.Text = RM.GetString("activate.next");
					cancelButton.Text = RM.GetString("activate.cancel");

					currentPage = Pages.Register;
					registerPanel.Visible = true;
					activatePanel.Visible = false;
					break;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			if (!closingApproved)
				e.Cancel = true;
		}

		void Application_Idle (object sender, EventArgs e)
		{
			switch (currentPage)
			{
				case Pages.Register:
					// Polled on every idle pass: Next is enabled only while both user and company
					// name are non-empty; the serial number is not checked here.
					okButton.Enabled = (registerPanel.RegisterUserName.Length > 0) && (registerPanel.RegisterCompanyName.Length > 0);
					break;
				case Pages.Activate:
					okButton.Enabled = activatePanel.Complete;
					break;
			}
		}
	}
}
