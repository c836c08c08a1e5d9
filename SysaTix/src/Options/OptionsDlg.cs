using System;
using System.Drawing;
using System.Windows.Forms;
using ApplicationSettings;
using ApplicationSettings.Options;

namespace SysaTix.Options
{
    /// <summary>
    /// The options dialog: one page for each panel; OK applies every panel to the settings.
    /// </summary>
    public class OptionsDlg : Form
    {
        private readonly IOptionsDlgPanel[] panels;
        private readonly TabControl tabs;

        public OptionsDlg(Settings settings, params Tuple<string, IOptionsDlgPanel>[] pages)
        {
            Text = RM.GetString("options.title");
            ClientSize = new Size(560, 440);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            tabs = new TabControl { Dock = DockStyle.Fill };
            panels = new IOptionsDlgPanel[pages.Length];
            for (int i = 0; i < pages.Length; i++)
            {
                panels[i] = pages[i].Item2;
                panels[i].Init(settings);
                TabPage page = new TabPage(pages[i].Item1);
                Control control = (Control)panels[i];
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                tabs.TabPages.Add(page);
            }

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = RM.GetString("options.cancel"), DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(tabs);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The panels fill their controls from the settings when they load, so every page is shown
        /// once before the first is selected again.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            for (int i = tabs.TabCount - 1; i >= 0; i--)
                tabs.SelectedIndex = i;
        }

        /// <summary>
        /// A panel that can't take its values throws FormatException: the message is shown and the
        /// dialog stays open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (DialogResult != DialogResult.OK)
                return;
            try
            {
                foreach (IOptionsDlgPanel panel in panels)
                    panel.Apply();
            }
            catch (FormatException ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }
    }
}
