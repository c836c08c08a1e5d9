/*
 * Runs the program twice to check that the dock state of the messages window survives a restart.
 * The first run resets the layout and docks the window left; the second run reads its dock state
 * and whether it still holds the shared message window, then resets the layout again. The window's
 * private container field and layout method are reached by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ControlsBase;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace SysaTix.Tests.App
{
    public class MainWindowTests
    {
        static DockContainer Messages()
        {
            // GetField gives null when no instance field of this name exists, so renaming the
            // field makes GetValue throw NullReferenceException instead of failing an assertion.
            return (DockContainer)typeof(MainFrame).GetField("messageContainer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainFrame.instance);
        }

        static void ResetWindows()
        {
            typeof(MainFrame).GetMethod("DefaultLayout", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainFrame.instance, null);
        }

        /// <summary>
        /// The reset comes first, so the move always starts from the default layout. The returned
        /// state is read before the move.
        /// </summary>
        static string MoveMessagesLeft()
        {
            ResetWindows();
            string state = Messages().DockState.ToString();
            Messages().DockState = DockState.DockLeft;
            return state;
        }

        static string MessagesState()
        {
            string state = Messages().DockState.ToString();
            // Guards against a restored layout that shows a new, empty control instead of the
            // common message window.
            bool common = CommonWindows.Instance.MessageWindow == Messages().Control;
            // View > Reset windows: the next run starts with the default layout again.
            ResetWindows();
            return state + " " + common;
        }

        // The docked window layout is written at exit and restored at the next start.
        [Fact]
        public void WindowLayoutComesBackAfterARestart()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(MainWindowTests), nameof(MoveMessagesLeft));
            // A second domain stands for the next start. It is expected to give "DockLeft True":
            // the state from the first run, plus the shared window.
            using (var program = new ProgramDomain())
                Assert.Equal("DockLeft True", program.Call(typeof(MainWindowTests), nameof(MessagesState)));
        }
    }
}
