/*
 * Drives the program's main window in its own domain and checks its CAN bus log window. Bench
 * feeds frames through the active CAN interface, pumps the message loop until the window's model
 * reaches an expected row count, and reads rows back as column text joined by "|". It reaches
 * toolbar and menu handlers by reflection on private members. Each fact starts a ProgramDomain and
 * calls one static body by name inside it, so the bodies share MainFrame.instance and its log
 * window only within that domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BravoVel;
using CanComm;
using CommBase.Protocol;
using SysaTix.LogWindow;
using Xunit;

namespace SysaTix.Tests.Log
{
    /// <summary>
    /// Runs in the program's domain on its UI thread: the main window's CAN bus log, with frames
    /// as the active interface's log thread hands them on (memory log, then the CAN event).
    /// </summary>
    internal static class Bench
    {
        /// <summary>
        /// Reads a non-public instance field of the runtime type by reflection. Private fields
        /// declared in a base class are not found, so a missing or misspelt name gives a null
        /// FieldInfo and a NullReferenceException rather than a default value.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static BradanorLogWindow Window()
        {
            // The window under test is the main frame's private canLogWindow field.
            return Field<BradanorLogWindow>(MainFrame.instance, "canLogWindow");
        }

        public static void Call(object owner, string method)
        {
            // Invokes a non-public event-handler method as a menu or button would, with a null
            // sender and EventArgs.Empty. Like Field, it only finds what GetMethod returns for the
            // runtime type.
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
        }

        public static void Feed(params CanIncoming[] frames)
        {
            // Hands a batch on in the log thread's order: the interface's memory log first, then
            // the CAN event with empty error arrays.
            ActiveCanInterface active = ((CanInterfaceManager)CanInterfaceManager.Instance).GetActiveCanInterface();
            active.CanLog.Received(frames);
            active.RaiseCANEvent(frames, new IError[0], new IError[0]);
        }

        public static CanIncoming Frame(int cobid, params byte[] data)
        {
            // Stamps the frame with the current time; tests that check timing build CanIncoming
            // with explicit times instead.
            return new CanIncoming(cobid, data, DateTime.Now);
        }

        public static void PumpUntil(Func<bool> done, int milliseconds = 5000)
        {
            // Runs the message loop every 10 ms until done returns true or the time runs out. It
            // never fails on timeout, so the assertion after it reports a missed count. A
            // predicate of () => false turns it into a fixed wait.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The chosen columns of every row of the window (No, Time, ID, Name, Data, ASCII), joined by "|".
        /// </summary>
        public static string[] Rows(params int[] columns)
        {
            INode model = Window().Model;
            // Each row of the model, in order, fills a six-slot text array, and only the requested
            // indexes are kept. For example, Rows(0, 2, 4) on the first live frame gives "->
            // 0|181|0F A0".
            return Enumerable.Range(0, model.Count).Select(i =>
            {
                string[] text = new string[6];
                model.GetChild(i).GetText(text);
                return string.Join("|", columns.Select(c => text[c]));
            }).ToArray();
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Yields every control below parent depth-first, each control before its own children,
            // so fields nested in panels are found.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        /// <summary>
        /// Clicks the File menu item and types the file name into the dialog it opens.
        /// </summary>
        public static void FileMenu(string key, string file)
        {
            // The timer is started before the menu click because the dialog is modal and
            // PerformClick does not return until it closes. The ticks run inside the dialog's own
            // message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("DialogForm"));
                // Ticks that find no dialog yet return and try again 100 ms later.
                if (dialog == null)
                    return;
                // Disposed first so the handler fills and clicks a dialog only once.
                timer.Dispose();
                // The editable combo box (DropDown style) takes the file name; the name typed,
                // extension included, is all that differs between the test's two saves.
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All(dialog).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
            timer.Start();
            // The menu text is looked up through the program's SysaTix.RM.GetString with the same
            // key, so the item is matched on its shown text. The File menu is the strip's first
            // item.
            string text = (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { key });
            ((ToolStripMenuItem)MainFrame.instance.MainMenuStrip.Items[0]).DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == text).PerformClick();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection run one after another, not in parallel, which matters as each
    /// starts a program domain with its own main window.
    /// </summary>
    [Collection("SysaTix program")]
    public class LogWindowTests
    {
        // Live frames show in scroll, count and jitter mode, the data in hex, decimal and
        // binary; the tool bar's freeze stops the log and its clear empties it.
        [Fact]
        public void CanBusWindow_ModesNumberFormatsFreezeAndClear()
        {
            // Each fact gets a fresh ProgramDomain, disposed when the body returns or throws.
            using (var program = new ProgramDomain())
                program.Call(typeof(LogWindowTests), nameof(ModesFormatsFreezeClear));
        }

        static void ModesFormatsFreezeClear()
        {
            BradanorLogWindow window = Bench.Window();
            DateTime t = DateTime.Now;
            // Two frames of 0x181 150 ms apart around one 0x705 frame; the count and jitter
            // expectations below depend on these times.
            Bench.Feed(new CanIncoming(0x181, new byte[] { 0x0F, 0xA0 }, t), new CanIncoming(0x705, new byte[] { 0x7F }, t.AddMilliseconds(50)),
                new CanIncoming(0x181, new byte[] { 0x0F, 0xA1 }, t.AddMilliseconds(150)));
            Bench.PumpUntil(() => window.Model.Count == 3);

            // Scroll mode lists frames in arrival order, with the direction arrow and running
            // number in column 0.
            Assert.Equal(new[] { "-> 0|181|0F A0", "-> 1|705|7F", "-> 2|181|0F A1" }, Bench.Rows(0, 2, 4));
            Bench.Call(window, "OnShowDec");
            // 0x0F and 0xA0 in decimal are 15 and 160.
            Assert.Equal("15 160", Bench.Rows(4)[0]);
            Bench.Call(window, "OnShowBin");
            // The same bytes in binary are 1111 and 10100000, shown without leading zeros.
            Assert.Equal("1111 10100000", Bench.Rows(4)[0]);
            Bench.Call(window, "OnShowHex");
            // Hex is set back before count mode so its rows compare as hex text.
            Bench.Call(window, "OnCountMode");
            // Count mode keeps one row per COB-ID, with the number of frames seen and the latest
            // data. 0x181 came twice, ending with 0F A1, and 0x705 came once.
            Assert.Equal(new[] { "-> 2|181|0F A1", "-> 1|705|7F" }, Bench.Rows(0, 2, 4).Take(2));   // then the filtered-count row
            Bench.Call(window, "OnJitterMode");
            // In jitter mode column 3 of the 0x181 row holds the period. There is one interval of
            // 150 ms, so the spread is zero.
            Assert.Equal("00:00:00.1500000 (+/- 00:00:00)", Bench.Rows(3)[0]);
            Bench.Call(window, "OnJitterMode");   // back to scroll

            ToolStripButton freeze = Bench.Field<ToolStripButton>(MainFrame.instance, "toolFreezeLog");
            // The clear button is the tool strip item right after the freeze button.
            ToolStripItem clear = freeze.Owner.Items[freeze.Owner.Items.IndexOf(freeze) + 1];
            clear.PerformClick();
            // Pumps until clear has emptied the model, so the freeze check starts from zero rows.
            Bench.PumpUntil(() => window.Model.Count == 0);
            // First click turns freeze on.
            freeze.PerformClick();
            Bench.Feed(Bench.Frame(0x182, 1));
            // A fixed 300 ms wait, as no row should appear while frozen.
            Bench.PumpUntil(() => false, 300);
            Assert.Equal(0, window.Model.Count);
            // Second click turns freeze off. Only frames fed afterwards show, so the row check
            // finds 0x183 and never 0x182.
            freeze.PerformClick();
            Bench.Feed(Bench.Frame(0x183, 2));
            Bench.PumpUntil(() => window.Model.Count == 1);
            Assert.Equal(new[] { "183" }, Bench.Rows(2));
        }

        // Packages of one COB-ID that arrive between two display updates all count in jitter mode.
        [Fact]
        public void JitterMode_CountsEveryPackageOfAnUpdate()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(LogWindowTests), nameof(JitterOfABatch));
        }

        static void JitterOfABatch()
        {
            BradanorLogWindow window = Bench.Window();
            DateTime t = DateTime.Now;
            Bench.Feed(new CanIncoming(0x181, new byte[0], t));
            Bench.PumpUntil(() => window.Model.Count == 1);
            // The first frame is shown before the other two arrive in one Feed, so those two come
            // in as one batch between display updates. Intervals of 100 and 200 ms give the 150 ms
            // period and 100 ms spread asserted below.
            Bench.Feed(new CanIncoming(0x181, new byte[0], t.AddMilliseconds(100)), new CanIncoming(0x181, new byte[0], t.AddMilliseconds(300)));
            Bench.PumpUntil(() => window.Model.Count == 3);

            Bench.Call(window, "OnJitterMode");
            Assert.Equal("00:00:00.1500000 (+/- 00:00:00.1000000)", Bench.Rows(3)[0]);
            // Turns jitter mode off again.
            Bench.Call(window, "OnJitterMode");
        }

        // An outgoing package the interface failed to send shows as an error with relative time
        // on, and gets its own row in count mode.
        [Fact]
        public void SendError_ShowsAsErrorWithRelativeTimeAndInCountMode()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(LogWindowTests), nameof(SendErrorRows));
        }

        static void SendErrorRows()
        {
            BradanorLogWindow window = Bench.Window();
            var sent = new CanOutgoing("start", 0x201, new byte[] { 1 });
            ((CanInterfaceManager)CanInterfaceManager.Instance).GetActiveCanInterface().RaiseCANEvent(
                new ICanPackage[] { Bench.Frame(0x181), sent, new CANOutgoingErr(sent, new CANTxFailedException("bus off")) }, new IError[0], new IError[0]);
            Bench.PumpUntil(() => window.Model.Count == 3);

            Bench.Call(window, "OnRelativeTime");
            // Rows(0)[2] is column 0 of the third row, the failed send, which shows X with
            // relative time on.
            Assert.Equal("X", Bench.Rows(0)[2]);
            Bench.Call(window, "OnRelativeTime");
            Bench.Call(window, "OnCountMode");
            // In count mode the incoming and outgoing frames each count once with their direction
            // arrow, and the error keeps its own row.
            Assert.Equal(new[] { "-> 1", "<- 1", "X" }, Bench.Rows(0).Take(3));
            Bench.Call(window, "OnCountMode");
        }

        // File > Save CAN log writes the text log and the PEAK trace; File > Open CAN log
        // browses the text log with the same frames, File > Open CAN log with filters all but
        // those a filter deletes.
        [Fact]
        public void SavedLog_ReopensWithTheSameFrames()
        {
            // The base name gets .can, .can.filtered and .trc added. The finally deletes all
            // three, and File.Delete does not throw for a missing file.
            string file = Path.Combine(Path.GetTempPath(), "sysatix-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var program = new ProgramDomain())
                    program.Call(typeof(LogWindowTests), nameof(SaveAndReopen), file);
                // The trace is read after the domain is disposed. Lines starting with ";" are
                // dropped, the first three space-separated fields skipped and "-" fields removed,
                // leaving direction, ID, length and data bytes.
                Assert.Equal(new[] { "Rx 0181 2 11 22", "Rx 0285 0", "Rx 0705 1 05" },
                    File.ReadAllLines(file + ".trc").Where(l => !l.StartsWith(";")).Select(l => string.Join(" ", l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(3).Where(w => w != "-"))));
            }
            finally
            {
                File.Delete(file + ".can");
                File.Delete(file + ".can.filtered");
                File.Delete(file + ".trc");
            }
        }

        static void SaveAndReopen(string file)
        {
            // Three frames with two, zero and one data bytes.
            Bench.Feed(Bench.Frame(0x181, 0x11, 0x22), Bench.Frame(0x285), Bench.Frame(0x705, 0x05));
            Bench.PumpUntil(() => Bench.Window().Model.Count == 3);
            // The Time, ID and Data columns of the live rows are kept to compare with the reopened
            // log.
            string[] live = Bench.Rows(1, 2, 4);

            // Saved twice through the same menu item, once per file name.
            Bench.FileMenu("log.saveCanLog", file + ".can");
            Bench.FileMenu("log.saveCanLog", file + ".trc");
            Bench.FileMenu("log.openCanLog", file + ".can");
            Bench.PumpUntil(() => Bench.Window().Model.Count == 3);

            Assert.Equal(live, Bench.Rows(1, 2, 4));

            // A Delete filter on 0x705 makes the filtered open leave that frame out, so two rows
            // are expected.
            FilterAndDumpTests.AddFilter(0x705, CommBase.Filter.FilterAction.Delete);
            try
            {
                Bench.FileMenu("log.openCanLogWithFilter", file + ".can");
                Bench.PumpUntil(() => Bench.Window().Model.Count == 2);
                Assert.Equal(new[] { "181", "285" }, Bench.Rows(2));
            }
            finally
            {
                ((CanComm.Filter.FilterManager)Bench.Window().Filter).RemoveFilters();
            }
        }

        // A log window that joins while the log thread hands a batch on (the main window
        // adds its windows while a restored interface already logs) gets the batches after it.
        [Fact]
        public void LogWindowJoiningDuringABatch_GetsTheNextBatch()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(LogWindowTests), nameof(JoinDuringBatch));
        }

        /// <summary>A log window that adds another one to the log manager when it gets its first package.</summary>
        private class JoiningWindow : ControlsBase.ILogWindow
        {
            /// <summary>
            /// COB-IDs in the order this window received them.
            /// </summary>
            public readonly List<int> Cobids = new List<int>();
            public JoiningWindow Joins;
            public void Add(CommBase.ICommPackage package)
            {
                Cobids.Add(((ICanPackage)package).COBID);
                // On its first package it adds Joins to the log manager, then clears Joins so it
                // joins only once. JoinDuringBatch reads a null Joins as proof the join happened.
                if (Joins != null)
                    Bench.Field<LogManager>(MainFrame.instance, "logManager").Add(Joins);
                Joins = null;
            }
            /// <summary>
            /// Filtered packages are recorded like the others.
            /// </summary>
            public void Filtered(CommBase.ICommPackage package) { Add(package); }
            public void UpdateItems() { }
            public void Clear() { }
            public bool Freeze { get; set; }
            public bool FocusLast { get; set; }
            public event EventHandler<EventArgs> FocusLastChanged { add { } remove { } }
            public event ControlsBase.LogWindowDelegates.PropagateSelection PropagateSelection { add { } remove { } }
        }

        static void JoinDuringBatch()
        {
            LogManager manager = Bench.Field<LogManager>(MainFrame.instance, "logManager");
            var joining = new JoiningWindow();
            var first = new JoiningWindow { Joins = joining };
            manager.Add(first);
            try
            {
                // The asserts follow the feeds with no pumping, so packages are expected to be
                // handed on within the Feed calls.
                Bench.Feed(Bench.Frame(0x181));
                Bench.Feed(Bench.Frame(0x182));
                Assert.Equal(new[] { 0x181, 0x182 }, first.Cobids);
                // joining was added while 0x181 was being handed on, so it must not get that
                // package, only the next batch with 0x182.
                Assert.Equal(new[] { 0x182 }, joining.Cobids);
            }
            finally
            {
                // first is always removed; joining only if it was added.
                manager.Remove(first);
                if (first.Joins == null)
                    manager.Remove(joining);
            }
        }
    }
}
