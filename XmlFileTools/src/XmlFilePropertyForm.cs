using System;
using System.Globalization;
using System.Windows.Forms;

namespace XmlFileTools
{
    /// <summary>
    /// Shows the format version and the save history of a file.
    /// </summary>
    public class XmlFilePropertyForm : Form
    {
        private Label labelVersion;
        private ListView listViewHistory;

        public XmlFilePropertyForm(XmlFileInfo fileInfo)
        {
            InitializeComponent();

            labelVersion.Text = "Format version: " + fileInfo.Version;
            foreach (XmlHistoryItem item in fileInfo.History)
            {
                ListViewItem row = new ListViewItem(item.Date.ToString(CultureInfo.CurrentCulture));
                row.SubItems.Add(item.User);
                row.SubItems.Add(item.Version);
                listViewHistory.Items.Add(row);
            }
        }

        private void InitializeComponent()
        {
            this.labelVersion = new Label();
            this.listViewHistory = new ListView();
            this.SuspendLayout();
            //
            // labelVersion
            //
            this.labelVersion.Dock = DockStyle.Top;
            this.labelVersion.Height = 24;
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // listViewHistory
            //
            this.listViewHistory.Dock = DockStyle.Fill;
            this.listViewHistory.View = View.Details;
            this.listViewHistory.FullRowSelect = true;
            this.listViewHistory.Columns.Add("Saved", 140);
            this.listViewHistory.Columns.Add("User", 100);
            this.listViewHistory.Columns.Add("Version", 60);
            //
            // XmlFilePropertyForm
            //
            this.ClientSize = new System.Drawing.Size(320, 200);
            this.Controls.Add(this.listViewHistory);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "File properties";
            this.ResumeLayout(false);
        }
    }
}
