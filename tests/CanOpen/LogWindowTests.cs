/*
 * The CANopen log window is tested end to end. A simulated node sits behind an active CAN
 * interface whose CANopen decoder analyses the frames. A log manager pushes the decoded frames to
 * the window each time UpdateLogWindows runs. Frames arrive on other threads (the heartbeat timer
 * and the node's reply thread), so Ui.Pump keeps the message loop running until the expected rows
 * appear, for at most 5 s. Rows are read from the window's model as "node | kind | text". The
 * private UpdatePropertyEditor and OnJitterMode are called by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BravoVel;
using CanComm;
using CanOpenProtocol;
using ControlsBase;
using Xunit;

namespace SysaTix.Tests.CanOpen
{
    public class LogWindowTests
    {
        /// <summary>
        /// This replaces the shared property editor for a moment and records the bags the window
        /// selects.
        /// </summary>
        private sealed class PropertyRecorder : IPropertyEditor
        {
            public CanPropertyBag[] Shown;
            public void SelectProperties(CanPropertyBag[] properties) { Shown = properties; }
            public void Refresh() { }
            public void Focus() { }
            public void Select(string name) { }
            public bool ShowComments { get; set; }
            public GridItem ParentGridItem => null;
        }

        /// <summary>
        /// Each top-level child of the model is one row; an SDO stream row carries its frames as
        /// children of its own.
        /// </summary>
        private static List<INode> Rows(ProtcolWindow.CANopen.LogWindow window)
        {
            INode model = window.Model;
            return Enumerable.Range(0, model.Count).Select(model.GetChild).ToList();
        }

        private static string Text(INode row)
        {
            // The row fills three columns, which are joined with " | " to match the expected
            // strings.
            var text = new string[3];
            row.GetText(text);
            return string.Join(" | ", text);
        }

        // The CANopen log window, fed by the log manager with the frames the interface's
        // decoder analysed, shows NMT, heartbeat, SDO as a stream, EMCY and PDO; a row's
        // properties carry its protocol errors.
        [Fact]
        public void LogWindowFedByTheLogManager_ShowsEachKindOfFrameDecoded()
        {
            IPropertyEditor editor = CommonWindows.Instance.PropertyEditor;
            var recorder = new PropertyRecorder();
            using (var node = new SimulatedNode(1, 1))
            using (var canInterface = new ActiveCanInterface())
            using (var window = new ProtcolWindow.CANopen.LogWindow())
            using (var logManager = new SysaTix.LogWindow.LogManager(canInterface))
            {
                // The node is made active and online and the decoder is set before the window is
                // added, so the frames that follow are decoded and logged.
                canInterface.Active = node;
                node.Online = true;
                canInterface.Protocol = new CanOpenProtocol.CanOpenProtocol(new BusInfo());
                logManager.Add(window);

                // An NMT start is sent to node 5; the simulated node then reports state 0x05,
                // which the heartbeat shows as Operational.
                node.Send(new CanOutgoing("start", 0, new byte[] { 0x01, SimulatedNode.Node }));
                // This is an expedited upload of 0x1000, which the node answers from its
                // dictionary; the window shows it as "4/4 bytes complete".
                node.Send(new CanOutgoing("device type", 0x605, new byte[] { 0x40, 0x00, 0x10, 0x00, 0, 0, 0, 0 }));
                node.Emit(0x85, 0x10, 0x81, 0x11, 0, 0, 0, 0, 0);
                node.Emit(0x185, 0x12, 0x34);
                // This is an EMCY for node 6 with only one byte. It is shown by its ID 086, and
                // its properties are checked below for the wrong-length error.
                node.Emit(0x86, 0x10);
                string[] expected =
                {
                    "5 | NMT | Start remote node node 5",
                    "5 | Heartbeat | node 5: Operational",
                    "5 | SDO-Upload | 1000: 4/4 bytes complete",
                    "5 | EMCY | CAN overrun (objects lost)",
                    "5 | TxPDO 1 | 12 34",
                };
                // Each turn calls UpdateLogWindows; if time runs out, the message lists the
                // distinct row texts seen so far.
                Assert.True(Ui.Pump(() =>
                {
                    logManager.UpdateLogWindows();
                    return expected.All(x => Rows(window).Any(r => Text(r) == x)) && Rows(window).Any(r => Text(r).Contains("ID 086"));
                }, 5000), string.Join("\n", Rows(window).Select(Text).Distinct()));

                INode sdo = Rows(window).First(r => Text(r).Contains("SDO-Upload"));
                Assert.Equal(1, sdo.Count);
                INode shortEmcy = Rows(window).First(r => Text(r).Contains("ID 086"));
                try
                {
                    // CommonWindows.Instance is shared, so the original editor is put back in
                    // finally even if the call throws.
                    CommonWindows.Instance.PropertyEditor = recorder;
                    window.FocusedNode = new[] { shortEmcy };
                    typeof(ProtcolWindow.CANopen.LogWindow).GetMethod("UpdatePropertyEditor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                }
                finally
                {
                    CommonWindows.Instance.PropertyEditor = editor;
                }
                CanPropertyBag bag = recorder.Shown.Single();
                // This finds a property by "Category/Name" and returns its value as text, or null
                // if no property matches.
                Func<string, string> value = name => TypeDescriptor.GetProperties(bag).Cast<PropertyDescriptor>().Where(p => p.Category + "/" + p.Name == name).Select(p => p.GetValue(bag)?.ToString()).FirstOrDefault();
                Assert.Equal("6", value("General/Node"));
                Assert.Equal("EMCY with wrong length", value("Protocol errors/Error"));
            }
        }

        // In jitter mode every frame of one refresh is a sample. One frame, then 300 ms
        // later two more in one refresh: the gaps are about 300 ms and about 0, so the jitter
        // is about 300 ms.
        [Fact]
        public void JitterMode_TakesEveryFrameOfARefresh()
        {
            using (var node = new SimulatedNode(1, 1))
            using (var canInterface = new ActiveCanInterface())
            using (var window = new ProtcolWindow.CANopen.LogWindow())
            using (var logManager = new SysaTix.LogWindow.LogManager(canInterface))
            {
                canInterface.Active = node;
                node.Online = true;
                canInterface.Protocol = new CanOpenProtocol.CanOpenProtocol(new BusInfo());
                logManager.Add(window);
                // This calls the jitter-mode handler as a menu click would, with a null sender.
                typeof(ProtcolWindow.CANopen.LogWindow).GetMethod("OnJitterMode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
                Func<string> pdo = () => Rows(window).Select(Text).FirstOrDefault(r => r.Contains("TxPDO 1"));

                // 0x186 is TxPDO 1 of node 6, which reaches the log only through Emit.
                node.Emit(0x186, 0x01);
                Assert.True(Ui.Pump(() => { logManager.UpdateLogWindows(); return pdo()?.StartsWith("1 ") == true; }, 5000));
                // A gap of 300 ms separates the first frame from the pair that follows.
                System.Threading.Thread.Sleep(300);
                node.Emit(0x186, 0x02);
                node.Emit(0x186, 0x03);
                // The second wait lets both frames arrive before the next UpdateLogWindows, so
                // they fall into one refresh and give gaps of about 300 ms and about 0.
                System.Threading.Thread.Sleep(300);
                Assert.True(Ui.Pump(() => { logManager.UpdateLogWindows(); return pdo()?.StartsWith("3 ") == true; }, 5000), pdo());

                string row = pdo();
                // The jitter is the text after the last "+/- " with the closing parenthesis
                // removed, parsed as a TimeSpan; with the gaps above it should be over 200 ms.
                TimeSpan jitter = TimeSpan.Parse(row.Substring(row.LastIndexOf("+/- ") + 4).TrimEnd(')'));
                Assert.True(jitter > TimeSpan.FromMilliseconds(200), row);
            }
        }
    }
}
