using System.Linq;
using System.Windows.Forms;
using ApplicationSettings;
using Xunit;

namespace SysaTix.Tests.App
{
    public class OptionsTests
    {
        static Control Find(Control parent, string name)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.Name == name)
                    return c;
                Control found = Find(c, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        // J3: the options dialog opens from the menu, and OK writes its panels into the settings.
        [Fact]
        public void OptionsDialogAppliesPanelsToTheSettings()
        {
            bool before = Settings.Instance.UseDeviceNet;
            Settings.Instance.UseDeviceNet = true;
            using (MainFrame frame = new MainFrame(new string[0]))
            using (var timer = new Timer { Interval = 100 })
            {
                frame.Show();
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Options.OptionsDlg);
                    // The panels fill their controls from the settings when they load.
                    if (dialog == null || !((CheckBox)Find(dialog, "cbUseDeviceNet")).Checked || ((TextBox)Find(dialog, "logDumpNoOfPackets")).Text == "")
                        return;
                    timer.Stop();
                    ((CheckBox)Find(dialog, "cbUseDeviceNet")).Checked = false;
                    ((TextBox)Find(dialog, "logDumpNoOfPackets")).Text = "77";
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                ToolStripMenuItem view = frame.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(m => m.Text == RMText("menu.view"));
                view.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == RMText("menu.view.options")).PerformClick();
                frame.Close();
            }
            Assert.False(Settings.Instance.UseDeviceNet);
            Assert.Equal(77, Settings.Instance.logDumpNoOfPackets);
            Settings.Instance.UseDeviceNet = before;
        }

        static string RMText(string key)
        {
            return (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { key });
        }
    }
}
