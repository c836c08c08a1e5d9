using System;
using System.Drawing;
using System.Windows.Forms;
using ApplicationSettings;

namespace CanAccess.VendorDatabase
{
	/// <summary>
	/// Asks whether to update the vendor list now and shows the list's address and the proxy
	/// from the settings; OK writes the edited values back into the settings.
	/// </summary>
	public class UpdateVendorListDlg : Form
	{
		Settings settings;
		TextBox addressTextBox = new TextBox();
		CheckBox useProxyCheckBox = new CheckBox();
		TextBox proxyTextBox = new TextBox();

		public UpdateVendorListDlg(Settings settings)
		{
			this.settings = settings;

			Text = RM.GetString("updateVendorListDlg.caption");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 150);

			Label question = new Label();
			question.Text = RM.GetString("updateVendorListDlg.question");
			question.SetBounds(10, 10, 400, 20);
			Label address = new Label();
			address.Text = RM.GetString("updateVendorListDlg.address");
			address.SetBounds(10, 38, 80, 20);
			addressTextBox.SetBounds(95, 35, 315, 20);
			addressTextBox.Text = settings.CIAVendorList;
			useProxyCheckBox.Text = RM.GetString("updateVendorListDlg.useProxy");
			useProxyCheckBox.SetBounds(10, 65, 80, 20);
			useProxyCheckBox.Checked = settings.UseProxy;
			// Keeps the proxy box usable only while the proxy is switched on.
			useProxyCheckBox.CheckedChanged += delegate { proxyTextBox.Enabled = useProxyCheckBox.Checked; };
			proxyTextBox.SetBounds(95, 63, 315, 20);
			proxyTextBox.Text = settings.Proxy;
			// The handler above is attached after Checked is set, so the starting state is set by
			// hand here.
			proxyTextBox.Enabled = settings.UseProxy;

			Button ok = new Button();
			ok.Text = RM.GetString("updateVendorListDlg.ok");
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(250, 110, 75, 25);
			// The click handler runs before the OK result closes the form, so the settings are
			// written only on OK; Cancel leaves them as they were.
			ok.Click += new EventHandler(ok_Click);
			Button cancel = new Button();
			cancel.Text = RM.GetString("updateVendorListDlg.cancel");
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(335, 110, 75, 25);

			Controls.AddRange(new Control[] { question, address, addressTextBox, useProxyCheckBox, proxyTextBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		void ok_Click(object sender, EventArgs e)
		{
			settings.CIAVendorList = addressTextBox.Text.Trim();
			settings.UseProxy = useProxyCheckBox.Checked;
			// The proxy text is stored even when the proxy is off, so it comes back when the proxy
			// is switched on again.
			settings.Proxy = proxyTextBox.Text.Trim();
		}
	}
}
