using System.Drawing;
using System.Windows.Forms;

namespace EvraRel.FileManager
{
	/// <summary>
	/// Asks for one line of text: Content is the text (prefilled by the caller), Info a hint shown
	/// above it, Text the title. OK and Cancel close the dialog with their DialogResult.
	/// </summary>
	public class EnterStringForm : Form
	{
		private readonly Label labelInfo;
		private readonly TextBox textContent;
		private readonly Button buttonOk;
		private readonly Button buttonCancel;

		public string Content
		{
			get { return textContent.Text; }
			set { textContent.Text = value; }
		}

		public string Info
		{
			get { return labelInfo.Text; }
			set { labelInfo.Text = value; }
		}

		public EnterStringForm()
		{
			labelInfo = new Label { Location = new Point(12, 9), Size = new Size(360, 18), Text = string.Empty };
			textContent = new TextBox { Location = new Point(12, 30), Size = new Size(360, 20), Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
			buttonOk = new Button { Location = new Point(216, 62), Size = new Size(75, 23), Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
			buttonCancel = new Button { Location = new Point(297, 62), Size = new Size(75, 23), Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };

			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
			ClientSize = new Size(384, 97);
			Controls.Add(labelInfo);
			Controls.Add(textContent);
			Controls.Add(buttonOk);
			Controls.Add(buttonCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
