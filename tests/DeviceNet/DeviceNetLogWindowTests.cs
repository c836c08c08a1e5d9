/*
 * Runs the program twice, each in its own ProgramDomain. The first run turns "Use DeviceNet" on
 * and returns the old value. The second run puts that old value back for its own exit. It then
 * drives an allocation, a fragmented Get_Attribute_Single and a release through SlaveBus on the
 * program's active interface, waits for the six log rows and checks their texts, fragment children
 * and properties. Last, it clicks a row and checks what the property editor shows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ApplicationSettings;
using BravoVel;
using ControlsBase;
using DeviceNetProtocol;
using DeviceNetProtocol.Communication;
using Xunit;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// With "Use DeviceNet" on, the main window decodes the active interface's frames and its
    /// DeviceNet log window shows the allocate, explicit and fragmented traffic with properties.
    /// </summary>
    public class DeviceNetLogWindowTests
    {
        [Fact]
        public void LogWindow_ShowsAllocateExplicitAndFragmentedTraffic()
        {
            // "Use DeviceNet" is read at start: one run sets it (saved at exit), the next uses it.
            bool before;
            // Two domains are needed because the setting is read only at start, and the first
            // run's value reaches the second only through the save at exit.
            using (var program = new ProgramDomain())
                before = (bool)program.Call(typeof(DeviceNetLogWindowTests), nameof(UseDeviceNet), true);
            using (var program = new ProgramDomain())
                program.Call(typeof(DeviceNetLogWindowTests), nameof(LogAllocateExplicitAndFragmented), before);
        }

        /// <summary>
        /// Returns the previous setting so the second run can restore it.
        /// </summary>
        static bool UseDeviceNet(bool use)
        {
            bool before = Settings.Instance.UseDeviceNet;
            Settings.Instance.UseDeviceNet = use;
            return before;
        }

        static void LogAllocateExplicitAndFragmented(bool useDeviceNet)
        {
            // The window was already built with DeviceNet on, so restoring the old value here only
            // affects what this run saves at exit.
            Settings.Instance.UseDeviceNet = useDeviceNet;
            MainFrame frame = MainFrame.instance;
            // Passing the program's own active interface makes SlaveBus attach to it instead of
            // making one. The frames are then decoded by the interface the main window uses, and
            // disposing the bus leaves that interface alive.
            using (var bus = new SlaveBus(((CanInterfaceManager)CanInterfaceManager.Instance).GetActiveCanInterface()))
            {
                var window = (ProtcolWindow.DeviceNet.LogWindow)typeof(MainFrame).GetField("deviceNetLogWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frame);
                IConfig config = new Config(bus.Active, SlaveBus.Tool, SlaveBus.Mac);
                // Disposing the allocation after the request sends the release, which gives the
                // last two rows.
                using (new AllocateMscs(config))
                    new GetAttributeSingle(config, 1, 1, 7); // product name, a fragmented reply

                // allocate, its reply, the request, the fragmented reply (its acks within), release, its reply
                for (int i = 0; i < 500 && window.Model.Count < 6; i++)
                {
                    // Pumps messages for up to 500 x 10 ms = 5 s while the rows arrive.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                string[][] rows = Enumerable.Range(0, window.Model.Count).Select(i => Text(window.Model.GetChild(i))).ToArray();
                Assert.Equal(new[]
                {
                    "Allocate master/slave connection set", "Allocate master/slave connection set succeeded",
                    "Get attribute single (service E, class 1, instance 1)", "Get attribute single response (service E)",
                    "Release master/slave connection set", "Release master/slave connection set succeeded",
                }, rows.Select(r => r[4]).ToArray());
                // Slave MAC 10 appears as hex A: in the fourth column for the request and in the
                // third for the response.
                Assert.Equal(new[] { "2", "6, Group 2 only unconnected explicit request", "", "A" }, rows[0].Take(4).ToArray());
                Assert.Equal(new[] { "2", "3, Slave's explicit/unconnected response", "A", "" }, rows[1].Take(4).ToArray());

                // the fragmented reply holds the tool's acks and the slave's further fragments
                INode fragmented = window.Model.GetChild(3);
                Assert.Equal(new[] { "Acknowledge fragment 0", "Fragment 64 2D 69 6E 20 44 (6 bytes)", "Acknowledge fragment 1", "Fragment 49 4F 20 34 2F 34 (6 bytes)", "Acknowledge fragment 2" },
                    Enumerable.Range(0, fragmented.Count).Select(i => Text(fragmented.GetChild(i))[4]).ToArray());
                // The node's type is reached only by reflection; its Package is the reply's first
                // fragment, as the fragment type below shows.
                var package = (IDeviceNetPackage)fragmented.GetType().GetProperty("Package").GetValue(fragmented);
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(package.Properties);
                Assert.Equal("0; First", properties["Fragment type"].GetValue(package.Properties));
                Assert.Equal("E; Get attribute single", properties["Service code"].GetValue(package.Properties));

                // A click on the first row shown focuses the window, so the property editor
                // shows that row's package
                ToolStripMenuItem view = frame.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "&View");
                view.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text.Contains("DeviceNet")).PerformClick();
                Application.DoEvents();
                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                // lParam holds the point as y << 16 | x, here x 30 and y 28; wParam 1 marks the
                // left button as down.
                foreach (int message in new[] { 0x201, 0x202 }) // WM_LBUTTONDOWN, WM_LBUTTONUP at (30, 28)
                    wndProc.Invoke(window, new object[] { Message.Create(window.Handle, message, (IntPtr)(message == 0x201 ? 1 : 0), (IntPtr)(28 << 16 | 30)) });
                // Raising Idle runs the program's idle handlers before focus and property editor
                // are read.
                Application.RaiseIdle(EventArgs.Empty);
                string clicked = Text(window.FocusedNode.Last())[4];
                // The click must have focused a row other than the last one logged.
                Assert.NotEqual(rows.Last()[4], clicked);
                object shown = ((Control)CommonWindows.Instance.PropertyEditor).Controls.OfType<PropertyGrid>().Single().SelectedObject;
                Assert.True(shown != null, "the property editor shows nothing");
                Assert.Equal(clicked, TypeDescriptor.GetProperties(shown)["Description"].GetValue(shown));
            }
        }

        /// <summary>
        /// GetText fills one string per column, five in all; column 4 is the description.
        /// </summary>
        private static string[] Text(INode node)
        {
            var text = new string[5];
            node.GetText(text);
            return text;
        }
    }
}
