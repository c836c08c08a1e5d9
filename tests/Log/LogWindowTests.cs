using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ApplicationSettings;
using BravoVel;
using CanComm;
using CanComm.Filter;
using CommBase.Filter;
using CommBase.Protocol;
using SysaTix.LogWindow;
using Xunit;

namespace SysaTix.Tests.Log
{
    /// <summary>
    /// The main window with its CAN logs; frames arrive as the active interface's log thread hands
    /// them on (memory log, then the CAN event the log manager listens to).
    /// </summary>
    internal static class Bench
    {
        public static string FilterFile
        {
            get { return Path.Combine(Application.UserAppDataPath, "filter.xml"); }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Call(object owner, string method)
        {
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
        }

        public static void Feed(params CanIncoming[] frames)
        {
            ActiveCanInterface active = ((CanInterfaceManager)CanInterfaceManager.Instance).GetActiveCanInterface();
            active.CanLog.Received(frames);
            active.RaiseCANEvent(frames, new IError[0], new IError[0]);
        }

        public static CanIncoming Frame(int cobid, params byte[] data)
        {
            return new CanIncoming(cobid, data, DateTime.Now);
        }

        public static void PumpUntil(Func<bool> done, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The columns of every row of the window: No, Time, ID, Name, Data, ASCII.
        /// </summary>
        public static string[][] Rows(BradanorLogWindow window)
        {
            INode model = window.Model;
            return Enumerable.Range(0, model.Count).Select(i =>
            {
                string[] text = new string[6];
                model.GetChild(i).GetText(text);
                return text;
            }).ToArray();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        /// <summary>
        /// Types the file name into the next open or save dialog and confirms it.
        /// </summary>
        public static void AnswerFileDialog(string file)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("DialogForm"));
                if (dialog == null)
                    return;
                timer.Dispose();
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All(dialog).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
            timer.Start();
        }

        public static ToolStripMenuItem FileMenuItem(MainFrame frame, string key)
        {
            string text = (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { key });
            return ((ToolStripMenuItem)frame.MainMenuStrip.Items[0]).DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == text);
        }
    }

    public class LogWindowTests
    {
        // J11: live frames show in the CAN bus log window, in scroll, count and jitter mode and
        // with the data in hex, decimal and binary.
        [Fact]
        public void CanBusWindow_ShowsFramesInEachModeAndNumberFormat()
        {
            File.Delete(Bench.FilterFile);
            using (MainFrame frame = new MainFrame(new string[0]))
            {
                frame.Show();
                BradanorLogWindow window = Bench.Field<BradanorLogWindow>(frame, "canLogWindow");
                DateTime t = DateTime.Now;
                Bench.Feed(new CanIncoming(0x181, new byte[] { 0x0F, 0xA0 }, t), new CanIncoming(0x705, new byte[] { 0x7F }, t.AddMilliseconds(50)),
                    new CanIncoming(0x181, new byte[] { 0x0F, 0xA1 }, t.AddMilliseconds(150)));
                Bench.PumpUntil(() => window.Model.Count == 3);

                Assert.Equal(new[] { "-> 0", "181", "0F A0" }, Bench.Rows(window)[0].Where((c, i) => i == 0 || i == 2 || i == 4));
                Bench.Call(window, "OnShowDec");
                Assert.Equal("15 160", Bench.Rows(window)[0][4]);
                Bench.Call(window, "OnShowBin");
                Assert.Equal("1111 10100000", Bench.Rows(window)[0][4]);
                Bench.Call(window, "OnShowHex");

                Bench.Call(window, "OnCountMode");
                string[][] counts = Bench.Rows(window);
                Assert.Equal(new[] { "-> 2", "181", "0F A1" }, counts[0].Where((c, i) => i == 0 || i == 2 || i == 4));
                Assert.Equal(new[] { "-> 1", "705" }, counts[1].Where((c, i) => i == 0 || i == 2));

                Bench.Call(window, "OnJitterMode");
                Assert.Equal("00:00:00.1500000 (+/- 00:00:00)", Bench.Rows(window)[0][3]);
                frame.Close();
            }
            File.Delete(Bench.FilterFile);
        }

        // J11: freeze stops the log, unfreezing and clear empty it (tool bar).
        [Fact]
        public void FreezeAndClear_FromTheToolBar()
        {
            File.Delete(Bench.FilterFile);
            using (MainFrame frame = new MainFrame(new string[0]))
            {
                frame.Show();
                BradanorLogWindow window = Bench.Field<BradanorLogWindow>(frame, "canLogWindow");
                ToolStripButton freeze = Bench.Field<ToolStripButton>(frame, "toolFreezeLog");
                ToolStripItem clear = Bench.Field<ToolStrip>(frame, "toolBar").Items.Cast<ToolStripItem>().SkipWhile(i => i != freeze).ElementAt(1);

                freeze.PerformClick();
                Bench.Feed(Bench.Frame(0x181, 1));
                Bench.PumpUntil(() => false, 300);
                Assert.Equal(0, window.Model.Count);

                freeze.PerformClick();
                Bench.Feed(Bench.Frame(0x181, 2), Bench.Frame(0x182, 3));
                Bench.PumpUntil(() => window.Model.Count == 2);
                Assert.Equal(2, window.Model.Count);
                clear.PerformClick();
                Bench.PumpUntil(() => window.Model.Count == 0);
                Assert.Equal(0, window.Model.Count);
                frame.Close();
            }
            File.Delete(Bench.FilterFile);
        }

        // J12: File > Save CAN log writes the log; File > Open CAN log browses it with the same
        // frames.
        [Fact]
        public void SavedLog_ReopensWithTheSameFrames()
        {
            File.Delete(Bench.FilterFile);
            string file = Path.Combine(Path.GetTempPath(), "sysatix-log-" + Guid.NewGuid().ToString("N") + ".can");
            using (MainFrame frame = new MainFrame(new string[0]))
            {
                frame.Show();
                BradanorLogWindow window = Bench.Field<BradanorLogWindow>(frame, "canLogWindow");
                Bench.Feed(Bench.Frame(0x181, 0x11, 0x22), Bench.Frame(0x285), Bench.Frame(0x705, 0x05));
                Bench.PumpUntil(() => window.Model.Count == 3);
                string[][] live = Bench.Rows(window);

                Bench.AnswerFileDialog(file);
                Bench.FileMenuItem(frame, "log.saveCanLog").PerformClick();
                Bench.AnswerFileDialog(file);
                Bench.FileMenuItem(frame, "log.openCanLog").PerformClick();
                Bench.PumpUntil(() => window.Model.Count == 3);

                Assert.Equal(live.Select(r => r[1] + r[2] + r[4]), Bench.Rows(window).Select(r => r[1] + r[2] + r[4]));
                frame.Close();
            }
            File.Delete(file);
            File.Delete(Bench.FilterFile);
        }
    }
}
