using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ApplicationSettings;
using ControlsBase;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace SysaTix.Tests.App
{
    public class MainWindowTests
    {
        static DockContainer Field(MainFrame frame, string name)
        {
            return (DockContainer)typeof(MainFrame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frame);
        }

        // J1/J3 of the main window: the docked window layout is written at exit and restored at start.
        [Fact]
        public void WindowLayoutComesBackAfterARestart()
        {
            File.Delete(Settings.Instance.WindowLayoutConfigFile);
            using (MainFrame frame = new MainFrame(new string[0]))
            {
                frame.Show();
                Assert.Equal(DockState.DockBottom, Field(frame, "messageContainer").DockState);
                Field(frame, "messageContainer").DockState = DockState.DockLeft;
                frame.Close();
            }
            using (MainFrame frame = new MainFrame(new string[0]))
            {
                frame.Show();
                Assert.Equal(DockState.DockLeft, Field(frame, "messageContainer").DockState);
                Assert.Same(CommonWindows.Instance.MessageWindow, Field(frame, "messageContainer").Control);
                frame.Close();
            }
            File.Delete(Settings.Instance.WindowLayoutConfigFile);
        }
    }
}
