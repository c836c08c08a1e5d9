/*
 * Tests that drive the curve window inside the running program. Each fact opens a ProgramDomain,
 * calls a static method of this class there and compares the strings it returns. The static
 * methods reach the main frame's private fields by reflection, feed frames the way the active CAN
 * interface hands them on, and pump the Windows Forms message loop so that queued work and dialogs
 * get processed. Most of them start by deleting every channel of the main frame's one curve
 * window, because that window is shared and its channels come back from an earlier start.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CanComm;
using CommBase.Protocol;
using Curve;
using SysaTix.LogWindow;
using Xunit;
using Window = SysaTix.LogWindow.CurveWindow;

namespace SysaTix.Tests.CurveWindow
{
    /// <summary>
    /// The curve window as the main window joins it, run in the program's own domain (the curve
    /// control accepts no other entry assembly): the test methods below the facts run there.
    /// </summary>
    public class CurveWindowTests
    {
        /// <summary>
        /// Reflection on the runtime type with NonPublic | Instance finds only private fields
        /// declared on that type, not on its base classes; an unknown name makes GetField return
        /// null and the GetValue call then fails.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The window is the main frame's own, so every test method works on the same instance and
        /// its leftover channels.
        /// </summary>
        static Window Curves()
        {
            return Field<Window>(MainFrame.instance, "curveWindow");
        }

        /// <summary>
        /// Returns when done is true or after five seconds, without telling which, so callers check
        /// the result themselves; PumpUntil(() =&gt; false) is a plain five-second pump. The 10 ms
        /// sleep keeps the loop from spinning.
        /// </summary>
        static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Frames as the active interface's log thread hands them on: memory log, then the CAN event.
        /// </summary>
        static void Feed(params CanIncoming[] frames)
        {
            // The manager instance is cast to reach GetActiveCanInterface, so frames enter at the
            // same layer the receive path uses.
            ActiveCanInterface active = ((CanInterfaceManager)CanInterfaceManager.Instance).GetActiveCanInterface();
            active.CanLog.Received(frames);
            // The two empty arrays report the frames with no errors.
            active.RaiseCANEvent(frames, new IError[0], new IError[0]);
        }

        /// <summary>
        /// Types the file name into the next open or save dialog and confirms it.
        /// </summary>
        static void AnswerFileDialog(string file)
        {
            // A Windows Forms timer ticks on the UI thread, so it fires while the modal dialog
            // opened by the following click pumps messages. It polls every 100 ms and disposes
            // itself on the first form whose type name contains DialogForm, so it answers exactly
            // one dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.Contains("DialogForm"));
                if (dialog == null)
                    return;
                timer.Dispose();
                Control[] all = All(dialog).ToArray();
                // The editable combo box is the file name field; the button is found by its
                // English caption, and First throws if either is missing.
                all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                all.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Depth-first walk over the control tree that yields each parent before its children, so
        /// nested panels of the dialog are searched too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        /// <summary>
        /// The tool bar buttons are private fields of the curve window, named as
        /// toolStripButtonSave and toolStripButtonLoad below.
        /// </summary>
        static void Click(string button)
        {
            Field<ToolStripButton>(Curves(), button).PerformClick();
        }

        // "add to curve" of the CAN log makes a channel on the frame's COB-ID (16 bits
        // for 2-3 data bytes); the frames then plot live over the shown span (every frame a point,
        // the last value held until now), and freezing the log pauses the curve.
        [Fact]
        public void FrameAddedFromTheLogPlotsLiveOverTheSpan()
        {
            // Expected: the channel is named "901 0(16)" with COB-ID 0x385 = 901, start bit 0 and
            // length 16; the values are a leading gap, 0x1234 = 4660 twice and 0x10 = 16 twice;
            // the time axis spans 3 s; real-time is off while frozen and on again afterwards.
            using (var program = new ProgramDomain())
                Assert.Equal(new[] { "901 0(16) 901 0 16", ",4660,4660,16,16", "3", "False True" },
                    (string[])program.Call(typeof(CurveWindowTests), nameof(AddToCurveAndFeed)));
        }

        static string[] AddToCurveAndFeed()
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            BradanorLogWindow log = Field<BradanorLogWindow>(MainFrame.instance, "canLogWindow");
            // Invokes the log window's private handler directly with a three-byte frame; the
            // channel appears only through the message loop, hence the pump.
            typeof(BradanorLogWindow).GetMethod("OnAddPackageToCurve", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(log, new object[] { new CanIncoming(0x385, new byte[] { 1, 2, 3 }, DateTime.Now) });
            PumpUntil(() => window.CurveChannels.Count == 1);
            CurveChannel channel = window.CurveChannels.Single();

            // The frame on 0x705 matches no channel and must not show among the values.
            Feed(new CanIncoming(0x385, new byte[] { 0x34, 0x12, 0xFF }, DateTime.Now), new CanIncoming(0x705, new byte[] { 5 }, DateTime.Now),
                new CanIncoming(0x385, new byte[] { 0x10, 0x00 }, DateTime.Now));
            // The span is set before UpdateCurve, so the positions run from 3 s before now up to
            // now.
            window.ShownDuration = TimeSpan.FromSeconds(3);
            window.UpdateCurve();
            CCValues values = window.GetGraph().Values[channel.Name];
            CCValues time = window.GetGraph().Positions;

            var logManager = Field<SysaTix.LogWindow.LogManager>(MainFrame.instance, "logManager");
            logManager.Freeze = true;
            bool frozenLive = window.GetGraph().RealTimeEnabled;
            logManager.Freeze = false;
            bool live = window.GetGraph().RealTimeEnabled;
            return new[]
            {
                channel.Name + " " + channel.Cobid + " " + channel.Startbit + " " + channel.Length,
                string.Join(",", Enumerable.Range(0, values.Length).Select(i => System.Convert.ToString(values[i]))),
                Math.Round(((DateTime)time[time.Length - 1] - (DateTime)time[0]).TotalSeconds).ToString(),
                frozenLive + " " + live,
            };
        }

        // Deleting the last channel takes its curve off the graph.
        [Fact]
        public void DeletedLastChannelLeavesTheGraph()
        {
            // Expected "1 0": one value series while the channel exists, none after it is deleted.
            using (var program = new ProgramDomain())
                Assert.Equal("1 0", program.Call(typeof(CurveWindowTests), nameof(CreateAndDeleteChannel)));
        }

        static string CreateAndDeleteChannel()
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            // The argument order is COB-ID, start bit, length, name, as the channel strings below
            // show (0x185, 8, 16 gives "speed 389 8 16").
            window.CreateChannel(0x181, 0, 8, "n");
            int shown = window.GetGraph().Values.Count;
            window.DeleteChannels(window.CurveChannels);
            return shown + " " + window.GetGraph().Values.Count;
        }

        // The first frame after the start, coming from the receive thread, clears the old samples
        // only after a curve update that holds them has finished.
        [Fact]
        public void FirstFrameWaitsForTheCurveUpdateBeforeClearing()
        {
            // Expected "1": while the test holds the window's lock, the receiving thread cannot
            // clear the samples, so the old value 1 is still the last one.
            using (var program = new ProgramDomain())
                Assert.Equal("1", program.Call(typeof(CurveWindowTests), nameof(FrameDuringUpdate)));
        }

        static string FrameDuringUpdate()
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            window.CreateChannel(0x181, 0, 8, "n");
            CurveChannel channel = window.CurveChannels.Single();
            channel.AssignData(new byte[] { 1 });
            // Add runs on its own thread, as frames from the receive thread do.
            var receiver = new Thread(() => window.Add(new CanIncoming(0x181, new byte[] { 2 }, DateTime.Now)));
            lock (Field<object>(window, "dataAssignmentLocker"))
            {
                receiver.Start();
                // Join times out after 500 ms because Add waits for the lock; the thread finishes
                // only after the lock is released, once the result has been read.
                receiver.Join(500);
                return System.Convert.ToString(channel.Data.LastOrDefault());
            }
        }

        // A closed curve window no longer listens to the curve library's static error event.
        [Fact]
        public void ClosedWindowLeavesTheCurveErrorEvent()
        {
            using (var program = new ProgramDomain())
                Assert.Equal(false, program.Call(typeof(CurveWindowTests), nameof(CloseAndLookAtErrorEvent)));
        }

        static bool CloseAndLookAtErrorEvent()
        {
            var window = new Window();
            window.Dispose();
            // The static field SetError of Curve.Log is read by reflection to inspect its current
            // handlers.
            var errors = (Delegate)typeof(global::Curve.Log).GetField("SetError", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // True would mean the disposed window is still a target of one of the handlers.
            return errors.GetInvocationList().Any(d => d.Target == window);
        }

        // The channels come back at the next start (channels.xml, written at exit), and a
        // channel file saved with the tool bar (.lcc.xml) loads them again.
        [Fact]
        public void ChannelsComeBackAfterARestartAndFromAChannelFile()
        {
            // A fresh name in the temp folder, so runs do not share a file. The first domain saves
            // "speed" to the file but exits holding "temp"; the second sees "temp" at start (645 =
            // 0x285) and "speed" after loading (389 = 0x185).
            string file = Path.Combine(Path.GetTempPath(), "sysatix-" + Guid.NewGuid().ToString("N") + ".lcc.xml");
            using (var program = new ProgramDomain())
                program.Call(typeof(CurveWindowTests), nameof(SaveSpeedKeepTemp), file);
            using (var program = new ProgramDomain())
                Assert.Equal("temp 645 0 8|speed 389 8 16", program.Call(typeof(CurveWindowTests), nameof(LoadChannelFile), file));
            File.Delete(file);
        }

        static string Channels()
        {
            // Each channel as "name COB-ID start-bit length" in decimal, joined by commas.
            return string.Join(",", Curves().CurveChannels.Select(c => c.Name + " " + c.Cobid + " " + c.Startbit + " " + c.Length));
        }

        static void SaveSpeedKeepTemp(string file)
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            // Saved to the file through the tool bar; the channel is then replaced, so the file
            // and the channels kept at exit differ.
            window.CreateChannel(0x185, 8, 16, "speed");
            AnswerFileDialog(file);
            Click("toolStripButtonSave");
            window.DeleteChannels(window.CurveChannels);
            window.CreateChannel(0x285, 0, 8, "temp");
        }

        static string LoadChannelFile(string file)
        {
            // Read before loading, so the result shows both the restored channels and the loaded
            // ones.
            string atStart = Channels();
            AnswerFileDialog(file);
            Click("toolStripButtonLoad");
            return atStart + "|" + Channels();
        }

        // A channel file that cannot be read leaves the channels as they are.
        [Fact]
        public void UnreadableChannelFileKeepsTheChannels()
        {
            string file = Path.Combine(Path.GetTempPath(), "sysatix-" + Guid.NewGuid().ToString("N") + ".lcc.xml");
            // Text that is no channel file; the load must fail and keep the existing "speed"
            // channel.
            File.WriteAllText(file, "no channels");
            using (var program = new ProgramDomain())
                Assert.Equal("speed 389 8 16", program.Call(typeof(CurveWindowTests), nameof(LoadUnreadableFile), file));
            File.Delete(file);
        }

        static string LoadUnreadableFile(string file)
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            window.CreateChannel(0x185, 8, 16, "speed");
            AnswerFileDialog(file);
            Click("toolStripButtonLoad");
            return Channels();
        }

        // A channel file that cannot be written is reported with its name.
        [Fact]
        public void ChannelFileThatCannotBeWrittenIsReported()
        {
            using (var program = new ProgramDomain())
                Assert.Contains("missing.lcc.xml", (string)program.Call(typeof(CurveWindowTests), nameof(SaveIntoMissingFolder)));
        }

        static string SaveIntoMissingFolder()
        {
            string text = "";
            // Message boxes shown inside this block are closed, and their text is passed to the
            // callback and kept.
            using (ProgramDomain.CloseMessageBoxes(t => text = t))
            {
                // SaveSettings is called through reflection with a path inside a folder named by a
                // fresh GUID that does not exist, so writing fails.
                typeof(Window).Assembly.GetType("SysaTix.LogWindow.CurveWindowFileManager").GetMethod("SaveSettings", new[] { typeof(Window), typeof(string) })
                    .Invoke(null, new object[] { Curves(), Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "missing.lcc.xml") });
            }
            return text;
        }

        // A value type made on the options page (evalCards.xml) is offered in a channel's
        // properties and plots the channel in its unit, scaled from the digital to the physical range.
        [Fact]
        public void ValueTypeFromTheOptionsScalesAChannel()
        {
            // Expected values: with the physical range -40 to 210 over digital 0 to 1000, raw 0
            // gives -40 and raw 500 gives -40 + 500/1000 * 250 = 85; the last 85 is the held
            // value, and the unit comes from the card.
            using (var program = new ProgramDomain())
                Assert.Equal(new[] { "Temp", ",-40,85,85", "degC" }, (string[])program.Call(typeof(CurveWindowTests), nameof(MakeTempAndPlot)));
        }

        static string[] MakeTempAndPlot()
        {
            // Started without evalCards.xml, so the saved list shows what this test adds; the file
            // is deleted again at the end.
            File.Delete(EvaluationCard.EvalCardsFile);
            // OptionPages is the main frame's private method that returns each options page as a
            // tuple with its panel.
            var pages = (Tuple<string, ApplicationSettings.Options.IOptionsDlgPanel>[])typeof(MainFrame)
                .GetMethod("OptionPages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainFrame.instance, null);
            var panel = (Options.CurveWindowPanel)pages.Single(p => p.Item2 is Options.CurveWindowPanel).Item2;
            panel.Init(ApplicationSettings.Settings.Instance);
            Field<Button>(panel, "btnAdd").PerformClick();
            ListView types = Field<ListView>(panel, "lvTypes");
            // The card added by btnAdd is the last item of the list view, and the items are the
            // cards themselves.
            EvaluationCard card = (EvaluationCard)types.Items[types.Items.Count - 1];
            card.Identification = "Temp";
            card.Unit = "degC";
            card.PhysMinValue = -40;
            card.PhysMaxValue = 210;
            card.DigiMaxValue = 1000;
            panel.Apply();
            // Read back from the file written by Apply, proving the new type was saved.
            string saved = string.Join(",", EvaluationCard.LoadList(EvaluationCard.EvalCardsFile).Select(c => c.Identification));

            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            window.CreateChannel(0x181, 0, 16, "t");
            CurveChannel channel = window.CurveChannels.Single();
            var bag = channel.Property;
            // The property's display name is localised, so it is looked up through RMText rather
            // than written as literal text.
            System.ComponentModel.TypeDescriptor.GetProperties(bag).Cast<System.ComponentModel.PropertyDescriptor>()
                .Single(d => d.Name == RMText("ccpb.properties.type.name")).SetValue(bag, "Temp");
            // Little-endian 16-bit raw values 0 and 0x01F4 = 500.
            Feed(new CanIncoming(0x181, new byte[] { 0, 0 }, DateTime.Now), new CanIncoming(0x181, new byte[] { 0xF4, 0x01 }, DateTime.Now));
            window.UpdateCurve();
            CCValues values = window.GetGraph().Values.Single();
            window.DeleteChannels(window.CurveChannels);
            File.Delete(EvaluationCard.EvalCardsFile);
            return new[]
            {
                saved,
                string.Join(",", Enumerable.Range(0, values.Length).Select(i => System.Convert.ToString(values[i]))),
                values.Axis.Style.Unit,
            };
        }

        // A curve window hidden behind another tab moves on once it is shown again (its
        // real-time update waits for a paint of the graph).
        [Fact]
        public void CurveMovesOnAfterItsTabWasHidden()
        {
            // Expected "1 9": the curve shows 1 while visible and, after being hidden and shown
            // again, the newer 9.
            using (var program = new ProgramDomain())
                Assert.Equal("1 9", program.Call(typeof(CurveWindowTests), nameof(HideAndShowAgain)));
        }

        static string HideAndShowAgain()
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            window.CreateChannel(0x181, 0, 8, "n");
            window.GetGraph().RealTimeEnabled = true;   // a log file browsed in an earlier run leaves it off
            Func<string> last = () =>
            {
                CCValues values = window.GetGraph().Values.SingleOrDefault();
                return values == null || values.Length == 0 ? "" : System.Convert.ToString(values[values.Length - 1]);
            };
            // The dock container of the curve window; activating it brings the curve tab to the
            // front.
            var curves = Field<ControlsBase.DockContainer>(MainFrame.instance, "curveContainer");
            curves.Activate();
            Feed(new CanIncoming(0x181, new byte[] { 1 }, DateTime.Now));
            PumpUntil(() => last() == "1");
            string shown = last();

            Field<BradanorLogWindow>(MainFrame.instance, "canLogWindow").Content.Activate();
            // Five seconds of pumping while the log tab covers the curve, so the graph gets no
            // paint.
            PumpUntil(() => false);
            curves.Activate();
            Feed(new CanIncoming(0x181, new byte[] { 9 }, DateTime.Now));
            // If the update stayed stuck after the tab came back, last would still be "1" and the
            // result "1 1".
            PumpUntil(() => last() == "9");
            string again = last();
            window.DeleteChannels(window.CurveChannels);
            return shown + " " + again;
        }

        static string RMText(string key)
        {
            // SysaTix.RM is reached through reflection; GetString is called as a static method
            // with the key.
            return (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { key });
        }

        // Browsing a log file gives the curve its frames and the file's time span.
        [Fact]
        public void LogFileShowsInTheCurveOverItsSpan()
        {
            using (var program = new ProgramDomain())
                Assert.Equal(new[] { "00:00:04", "1,2,3" }, (string[])program.Call(typeof(CurveWindowTests), nameof(BrowseLog)));
        }

        static string[] BrowseLog()
        {
            Window window = Curves();
            window.DeleteChannels(window.CurveChannels);
            window.CreateChannel(0x181, 0, 8, "n");
            // Frames from an hour ago, 2 s apart, so the browsed span is the 4 s from the first to
            // the last frame and not the time up to now.
            DateTime t = DateTime.Now.AddHours(-1);
            var file = new MemoryCanLog(10);
            file.Received(new Can.ICanIncoming[] { new CanIncoming(0x181, new byte[] { 1 }, t), new CanIncoming(0x181, new byte[] { 2 }, t.AddSeconds(2)),
                new CanIncoming(0x181, new byte[] { 3 }, t.AddSeconds(4)) });
            // Browsing the memory log as a log file should set the window's shown span and pass
            // the three samples to the channel.
            Field<SysaTix.LogWindow.LogManager>(MainFrame.instance, "logManager").BrowseLogFile(file);
            return new[] { window.ShownDuration.ToString(), string.Join(",", window.CurveChannels.Single().Data) };
        }
    }
}
