/*
 * Modal dialog that lets the user pick one existing node number from a list and type a
 * replacement. The caller must set currentNumbers before showing it, since Load fills the
 * drop-down from that array. On OK the choice and the new value are copied into numberToChange and
 * newNumber and the result becomes OK; otherwise both keep their previous values.
 */
using System;
using System.Windows.Forms;


namespace SysaTix.CANOpenTree
{
	public class ChangeNodeNumbersDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ComboBox currentNrCombo;
		private System.Windows.Forms.TextBox newNrEdit;
		private System.Windows.Forms.HelpProvider helpProvider1;

		// public variables
		public int[] currentNumbers = null;
		public int numberToChange = 0;
		public int newNumber = 0;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ChangeNodeNumbersDlg()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeNodeNumbersDlg));
			this.currentNrCombo = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.newNrEdit = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// currentNrCombo
			// 
			this.currentNrCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.currentNrCombo, "currentNrCombo");
			this.currentNrCombo.Name = "currentNrCombo";
			this.helpProvider1.SetShowHelp(this.currentNrCombo, ((bool)(resources.GetObject("currentNrCombo.ShowHelp"))));
			this.currentNrCombo.SelectedIndexChanged += new System.EventHandler(this.currentNrCombo_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.helpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// newNrEdit
			// 
			resources.ApplyResources(this.newNrEdit, "newNrEdit");
			this.newNrEdit.Name = "newNrEdit";
			this.helpProvider1.SetShowHelp(this.newNrEdit, ((bool)(resources.GetObject("newNrEdit.ShowHelp"))));
			this.newNrEdit.TextChanged += new System.EventHandler(this.newNrEdit_TextChanged);
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.helpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.helpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.helpProvider1.SetShowHelp(this.buttonOK, ((bool)(resources.GetObject("buttonOK.ShowHelp"))));
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.helpProvider1.SetShowHelp(this.buttonCancel, ((bool)(resources.GetObject("buttonCancel.ShowHelp"))));
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// ChangeNodeNumbersDlg
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.newNrEdit);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.currentNrCombo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeNodeNumbersDlg";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.ChangeNodeNumbersDlg_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void ChangeNodeNumbersDlg_Load(object sender, System.EventArgs e)
		{
			foreach(int index in currentNumbers)
				currentNrCombo.Items.Add(index);

			// Preselects the first entry when any exist, so OK has an item to read.
			if(currentNrCombo.Items.Count > 0)
				currentNrCombo.SelectedIndex = 0;
		}

		private void newNrEdit_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Empty text is left alone so the field can be cleared while typing.
				if(newNrEdit.Text == string.Empty)
					return;
				
				// Round-trips the text through an int to normalise it, e.g. "007" becomes "7";
				// non-numeric or out-of-range text becomes "0".
				newNrEdit.Text = System.Convert.ToString(System.Convert.ToInt32(newNrEdit.Text));
			}
			catch(System.Exception)
			{
				newNrEdit.Text = "0";
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(currentNrCombo.SelectedItem == null)
					return;

				numberToChange = (int)currentNrCombo.SelectedItem;
				newNumber = System.Convert.ToInt32(newNrEdit.Text);

				// Reached only when both values were read; a failed conversion falls into the
				// empty catch and leaves the dialog open.
				DialogResult = DialogResult.OK;
			}
			catch(System.Exception)
			{
			}
		}

		private void currentNrCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			newNrEdit.SelectAll();
			newNrEdit.Focus();
		}
	}
}
