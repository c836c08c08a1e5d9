/*
 * Exercises the command document tree: saving and reloading a .ccd file, sending single, RTR and
 * cyclic frames, undoing COB-ID changes, compiling user send actions and renumbering nodes. Each
 * test gets a fresh CommandTree in a shown form, wired to a BusRecorder whose active interface
 * records every frame. The assertions read the sent frames back from the recorder. Items are added
 * through tree.Do as undoable insert commands, so they take part in the undo stack.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CanComm.Filter;
using ControlsBase;
using SysaTix.CANOpenTree;
using Xunit;

namespace SysaTix.Tests.Commands
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty tree and an
    /// empty recorder.
    /// </summary>
    public class CommandDocumentTests : IDisposable
    {
        private readonly BusRecorder bus = new BusRecorder();
        private readonly CommandTree tree;
        private readonly Form form = new Form();

        public CommandDocumentTests()
        {
            // Sending through bus.Active routes every frame the tree sends into bus.Frames.
            tree = new CommandTree(true) { CANInterface = bus.Active, Dock = DockStyle.Fill };
            form.Controls.Add(tree);
            // Shown so that the tree's controls have window handles during the test.
            form.Show();
        }

        public void Dispose()
        {
            // Disposes the form, and the tree with it, before the recorder detaches and disposes
            // its active interface.
            form.Dispose();
            bus.Dispose();
        }

        /// <summary>
        /// Inserts into the given folder, or into the root when into is null. It returns the same
        /// item so that callers can keep configuring it, for example by setting DLC.
        /// </summary>
        private T Insert<T>(T item, CANFolder into = null) where T : ICANBase
        {
            tree.Do(tree.CreateInsertCANBaseCommand(item, into ?? tree.CANRootFolder, null));
            return item;
        }

        /// <summary>
        /// Polls every 50 ms, at most 100 times (about five seconds), then checks once more so the
        /// result reflects the final state. It blocks the thread and pumps no messages.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        // A tree with a folder, a raw command, an RTR command and a symbol is saved and
        // reopened with its file history (one entry per save).
        [Fact]
        public void CcdFileKeepsTheTreeAndItsHistory()
        {
            CANFolder folder = Insert(new CANFolder(tree, tree, "node 5"));
            Insert(new CANCommand(tree, tree, "start", 0x205, "01 02 0A", 0, CANCommand.CMDType.Raw), folder);
            Insert(new CANCommand(tree, tree, "request", 0x185, "", 100, CANCommand.CMDType.RTR)).DLC = 4;
            // The symbol is an Int8 starting at bit 8 with factor 0.5 and unit km/h; the reload
            // compares each of these values.
            Symbol symbol = Insert(new Symbol(tree, tree, "speed") { Unit = "km/h", Factor = 0.5, BitStart = 8, DataType = Tools.EndianHelpers.DataType.Int8 });
            // The symbol's Data type list offers each type once.
            var offered = TypeDescriptor.GetProperties(new SymbolPropertyBag(symbol)).Cast<PropertyDescriptor>().Single(p => p.PropertyType == typeof(Tools.EndianHelpers.DataType)).Converter.GetStandardValues().Cast<Tools.EndianHelpers.DataType>();
            Assert.Equal(offered.Distinct(), offered);
            string file = Path.Combine(Path.GetTempPath(), "commands.ccd");
            // Saving twice should give two history entries, which are checked after the reload.
            Assert.True(tree.Save(file));
            Assert.True(tree.Save(file));

            using (CommandTree loaded = new CommandTree(true))
            {
                Assert.True(loaded.Load(file));
                // A freshly loaded document counts as unmodified.
                Assert.False(loaded.Modified);
                // Three top-level items: the folder, the RTR command and the symbol. The start
                // command sits inside the folder.
                Assert.Equal(3, loaded.Items.Count);
                ICANBase[] items = loaded.CANRootFolder.Items.Cast<ICANBase>().ToArray();
                CANCommand start = items[0].castCANFolder().Items[0].castCANCommand();
                Assert.Equal(new object[] { "node 5", "start", 0x205, "01 02 0A" }, new object[] { items[0].Name, start.Name, start.cobID.ID, start.Data });
                CANCommand request = items[1].castCANCommand();
                Assert.Equal(new object[] { CANCommand.CMDType.RTR, (byte)4, 100 }, new object[] { request.Type, request.DLC, request.CycleTime });
                Symbol speed = items[2].castSymbol();
                Assert.Equal(new object[] { "km/h", 0.5, 8, Tools.EndianHelpers.DataType.Int8 }, new object[] { speed.Unit, speed.Factor, speed.BitStart, speed.DataType });
                Assert.Equal(2, loaded.FileInfo.History.Count);
            }
            File.Delete(file);
        }

        // Send puts the command's frame on the bus; a cyclic command repeats until Stop.
        [Fact]
        public void SendPutsTheFrameOnTheBusAndCyclicSendRepeatsUntilStop()
        {
            Insert(new CANCommand(tree, tree, "once", 0x201, "11 22", 0, CANCommand.CMDType.Raw));
            Insert(new CANCommand(tree, tree, "rtr", 0x181, "", 0, CANCommand.CMDType.RTR)).DLC = 2;
            Insert(new CANCommand(tree, tree, "cyclic", 0x301, "33", 20, CANCommand.CMDType.Raw));

            // SingleSelect takes the item's position in insertion order: 0 is once, 1 is rtr, 2 is
            // cyclic.
            tree.SingleSelect(0);
            tree.Send();
            tree.SingleSelect(1);
            tree.Send();
            // The data string "11 22" is sent as the bytes 0x11, 0x22.
            Assert.Equal(new byte[] { 0x11, 0x22 }, bus.Frames.Single(f => f.COBID == 0x201).Data);
            Assert.True(bus.Frames.Single(f => f.COBID == 0x181).RTR);

            tree.SingleSelect(2);
            tree.Send();
            // With a 20 ms cycle, three frames should arrive well within WaitFor's five seconds.
            Assert.True(WaitFor(() => bus.Count(0x301) >= 3));
            tree.Stop();
            // After Stop, a 100 ms pause lets any frame already in flight arrive. The count must
            // then stay the same over the next 200 ms, about ten cycles.
            Thread.Sleep(100);
            int sent = bus.Count(0x301);
            Thread.Sleep(200);
            Assert.Equal(sent, bus.Count(0x301));
        }

        // A cyclic RTR command is sent with its own data length every cycle.
        [Fact]
        public void CyclicRtrCommandKeepsItsDataLength()
        {
            Insert(new CANCommand(tree, tree, "rtr", 0x182, "", 20, CANCommand.CMDType.RTR)).DLC = 2;

            tree.SingleSelect(0);
            tree.Send();
            Assert.True(WaitFor(() => bus.Count(0x182) >= 2));
            tree.Stop();
            // Every recorded 0x182 frame must carry DLC 2, even though the command's data string
            // is empty.
            Assert.All(bus.Frames.Where(f => f.COBID == 0x182), f => Assert.Equal((byte)2, f.DLC));
        }

        // Undoing a new base ID gives the command its old COB-ID back.
        [Fact]
        public void UndoOfBaseIdRestoresTheCobId()
        {
            CANCommand command = Insert(new CANCommand(tree, tree, "b", 0x600, "", 0, CANCommand.CMDType.Raw));
            // Node 5 on base 0x600 gives 0x605, and base 0x200 then gives 0x205. A single undo
            // takes back only the base change, returning to 0x605.
            command.DoSetNodeNrCommand(5);
            command.DoSetBaseIDCommand(0x200);
            Assert.Equal(0x205, command.cobID.ID);
            tree.Undo(1);
            Assert.Equal(0x605, command.cobID.ID);
        }

        // A send action written by the user is compiled and runs instead of the plain send.
        [Fact]
        public void SendActionCompilesAndRuns()
        {
            CANCommand command = Insert(new CANCommand(tree, tree, "action", 0x222, "05", 0, CANCommand.CMDType.Raw));
            // The action sends a frame with a COB-ID one higher and the data repeated, so 0x222
            // with 05 should produce 0x223 with 05 05.
            command.DoSetSendActionCommand("using System.Linq;\npublic void Action(int cobid, byte[] data, bool cyclic, Hashtable userData)\n{\n    Can.Send(new CanOutgoing(\"reply\", cobid + 1, data.Concat(data).ToArray()));\n}");
            Assert.True(command.HasCompiledSendAction);

            command.Send(bus.Active.Active, false);
            Assert.True(WaitFor(() => bus.Count(0x223) == 1));
            Assert.Equal(new byte[] { 5, 5 }, bus.Frames.Single(f => f.COBID == 0x223).Data);
            // No frame on 0x222 shows that the action replaced the plain send.
            Assert.Equal(0, bus.Count(0x222));
        }

        [Fact]
        public void SendActionCompilerErrorsGiveTheLineOfTheAction()
        {
            CANCommand command = Insert(new CANCommand(tree, tree, "action", 0x222, "05", 0, CANCommand.CMDType.Raw));
            var error = Assert.Throws<FilterLoader.CompileFailedException>(() => command.DoSetSendActionCommand("public void Action(int cobid, byte[] data, bool cyclic, Hashtable userData)\n{\n    Undefined();\n}"));
            Assert.Equal(3, error.CR.Errors.Cast<System.CodeDom.Compiler.CompilerError>().First(e => !e.IsWarning).Line);
            // A failed compile leaves the command without a send action.
            Assert.False(command.HasSendAction);
        }

        // Change node numbers renumbers the commands with that node, in folders too, and
        // leaves commands that follow the document's node number; one undo takes it back.
        [Fact]
        public void ChangeNodeNumbersRenumbersFixedNodesInOneUndoStep()
        {
            CANFolder folder = Insert(new CANFolder(tree, tree, "folder"));
            CANCommand inFolder = Insert(new CANCommand(tree, tree, "a", 0x200, "", 0, CANCommand.CMDType.Raw), folder);
            Insert(new Symbol(tree, tree, "s"), folder);
            CANCommand atRoot = Insert(new CANCommand(tree, tree, "b", 0x600, "", 0, CANCommand.CMDType.Raw));
            CANCommand other = Insert(new CANCommand(tree, tree, "c", 0x600, "", 0, CANCommand.CMDType.Raw));
            CANCommand auto = Insert(new CANCommand(tree, tree, "d", 0x600, "", 0, CANCommand.CMDType.Raw));
            inFolder.DoSetNodeNrCommand(1);
            atRoot.DoSetNodeNrCommand(1);
            other.DoSetNodeNrCommand(2);
            auto.DoSetNodeNrCommand(COBID.NodeAuto);
            // The document's node number is set to 1, the same node that is about to be changed.
            tree.NodeNumber = 1;

            // Changing node 1 to 9 from the root gives these results: inFolder 0x201 becomes 0x209
            // and atRoot 0x601 becomes 0x609. other stays 0x602, and auto keeps following the
            // document's node number, so it stays 0x601 and remains NodeAuto.
            tree.Do(tree.CreateChangeNodeNrCommand(tree.CANRootFolder, 1, 9));

            Assert.Equal(new[] { 0x209, 0x609, 0x602, 0x601 }, new[] { inFolder.cobID.ID, atRoot.cobID.ID, other.cobID.ID, auto.cobID.ID });
            Assert.True(auto.cobID.IsNodeAuto);
            // One undo restores both renumbered commands, so the whole change is a single undo
            // step.
            tree.Undo(1);
            Assert.Equal(new[] { 0x201, 0x601 }, new[] { inFolder.cobID.ID, atRoot.cobID.ID });
        }
    }
}
