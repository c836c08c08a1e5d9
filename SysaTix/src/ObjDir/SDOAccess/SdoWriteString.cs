/*
 * A modal prompt for one line of text, read and set through Message. OK and Cancel close it with
 * the matching DialogResult, and Enter and Escape press them through AcceptButton and
 * CancelButton.
 */
namespace SysaTix.ObjDir.SDOAccess
{
	using System.Windows.Forms;
	using SelveRel.Visuals;

	/// <summary>
	/// Asks for the text an SDO write sends to a string entry; the caption (Text) names the entry.
	/// </summary>
	public class SdoWriteString : BaseForm
	{
		private TextBox messageTextBox;
		private Button okButton;
		private Button cancelButton;

		public SdoWriteString()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The text entered.
		/// </summary>
		public string Message
		{
			get { return messageTextBox.Text; }
			set { messageTextBox.Text = value; }
		}

		private void InitializeComponent()
		{
			this.messageTextBox = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// messageTextBox
			// 
			this.messageTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.messageTextBox.Location = new System.Drawing.Point(12, 12);
			this.messageTextBox.Name = "messageTextBox";
			this.messageTextBox.Size = new System.Drawing.Size(360, 20);
			this.messageTextBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(216, 44);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(297, 44);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// SdoWriteString
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(384, 79);
			this.Controls.Add(this.messageTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SdoWriteString";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
