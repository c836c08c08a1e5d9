using System;
using System.Drawing;
using System.Windows.Forms;

namespace SysaTix
{
    /// <summary>
    /// Shows the text of an unhandled exception once, after it was logged.
    /// </summary>
    public class ReportExceptionForm : Form
    {
        private TextBox textReport;

        public ReportExceptionForm(string message)
        {
            Text = RM.GetString("report.title");
            ClientSize = new Size(560, 360);
            StartPosition = FormStartPosition.CenterScreen;

            Label info = new Label { Text = RM.GetString("report.info"), Dock = DockStyle.Top, Height = 32 };
            textReport = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = message };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(textReport);
            Controls.Add(info);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
