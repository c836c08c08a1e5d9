/*
 * Runs the program, opens the options dialog from the View menu, changes two of its controls and
 * confirms with OK, then reads the settings back. A timer polls the open forms until the dialog
 * has loaded the settings into its controls, and only then edits them. The menu items are found by
 * their localized text, and the dialog's controls are found by name.
 */
using System.Linq;
using System.Windows.Forms;
using ApplicationSettings;
using Xunit;

namespace SysaTix.Tests.App
{
    public class OptionsTests
    {
        /// <summary>
        /// A depth-first search in control order that returns the first control with the name at
        /// any depth. It returns null when no control matches, and the cast at the call site then
        /// gives null too.
        /// </summary>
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

        // The options dialog opens from the menu, and OK writes its panels into the settings.
        [Fact]
        public void OptionsDialogAppliesPanelsToTheSettings()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("False 77", program.Call(typeof(OptionsTests), nameof(ChangeOptions)));
        }

        static string ChangeOptions()
        {
            // UseDeviceNet is set to true first. A checked box then shows that the dialog has read
            // the settings, and unchecking it gives a change the result can show.
            bool before = Settings.Instance.UseDeviceNet;
            Settings.Instance.UseDeviceNet = true;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The tick handler runs while PerformClick is still waiting on the dialog.
                    // Ticks that come before the dialog is open and filled return and try again
                    // 100 ms later.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Options.OptionsDlg);
                    // The panels fill their controls from the settings when they load.
                    if (dialog == null || !((CheckBox)Find(dialog, "cbUseDeviceNet")).Checked || ((TextBox)Find(dialog, "logDumpNoOfPackets")).Text == "")
                        return;
                    // The timer is stopped before the edits, so a later tick cannot edit or
                    // confirm a second time.
                    timer.Stop();
                    ((CheckBox)Find(dialog, "cbUseDeviceNet")).Checked = false;
                    ((TextBox)Find(dialog, "logDumpNoOfPackets")).Text = "77";
                    // Setting DialogResult closes a form shown with ShowDialog, which lets
                    // PerformClick return. With the edits above, the expected result is "False
                    // 77".
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                // Cast throws InvalidCastException if a top-level item is not a ToolStripMenuItem,
                // and First throws InvalidOperationException if no text matches.
                ToolStripMenuItem view = MainFrame.instance.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(m => m.Text == RMText("menu.view"));
                view.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == RMText("menu.view.options")).PerformClick();
            }
            string result = Settings.Instance.UseDeviceNet + " " + Settings.Instance.logDumpNoOfPackets;
            Settings.Instance.UseDeviceNet = before;
            return result;
        }

        /// <summary>
        /// Calls the static GetString of the program's resource type by reflection. The lookup then
        /// matches the menu text in whatever language the program uses.
        /// </summary>
        static string RMText(string key)
        {
            return (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { key });
        }
    }
}
