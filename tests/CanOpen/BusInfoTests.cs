/*
 * Tests the bus info window and the BusInfo model behind it. The UI tests put a BusInfoControl on
 * a shown form over a SimulatedNode or a failing interface. They call private handlers by
 * reflection and run the message loop with Ui.Pump until the awaited state appears or a time limit
 * passes. Other tests round-trip PDOs through Save and Load, and edit SDO or node-number
 * properties through TypeDescriptor. The last test runs two static methods in two separate
 * ProgramDomain instances, so that the first run's settings are what the second run starts from.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CanAccess;
using CanComm;
using CanOpenProtocol;
using ControlsBase;
using Xunit;

namespace SysaTix.Tests.CanOpen
{
    public class BusInfoTests
    {
        /// <summary>
        /// A static constructor runs before the class is first used, so the path is set before any
        /// test reads VendorDB.Instance.
        /// </summary>
        static BusInfoTests()
        {
            // vendor.xml and products.xml beside the tests, not beside the test host
            VendorDB.PathName = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Looks up a non-public instance method by name on the runtime type. It fails if the name
        /// is overloaded or missing, and an exception thrown by the called method arrives wrapped
        /// in a TargetInvocationException.
        /// </summary>
        private static void Invoke(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>The bus info window on an interface with the simulated node, shown.</summary>
        internal static BusInfoControl Open(Form form, SimulatedNode node, ActiveCanInterface canInterface)
        {
            // The node must be active and online before the control gets the interface, so the
            // scan and NMT commands reach it.
            canInterface.Active = node;
            node.Online = true;
            var control = new BusInfoControl(new NoDocuments()) { CanInterface = canInterface, Dock = DockStyle.Fill };
            control.BusInfo = new BusInfo();
            form.Controls.Add(control);
            form.Show();
            return control;
        }

        // The scan button finds the node and lists it with the names from vendor.xml/products.xml.
        [Fact]
        public void ScanButton_ListsTheNodeWithVendorAndProductName()
        {
            using (var node = new SimulatedNode(1, 1))
            using (var canInterface = new ActiveCanInterface())
            using (var form = new Form())
            {
                BusInfoControl control = Open(form, node, canInterface);
                var toolBar = control.Controls.OfType<ToolStrip>().Single();
                // Buttons are found by their Tag; Single throws unless exactly one item carries
                // it.
                ToolStripItem scan = toolBar.Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == "Scan");
                // Calling OnItemClicked raises the tool strip's ItemClicked event as a click on
                // the scan button would.
                Invoke(toolBar, "OnItemClicked", new ToolStripItemClickedEventArgs(scan));

                // The scan button being enabled again, together with a listed device, marks the
                // end of the scan within the 10 s limit.
                Assert.True(Ui.Pump(() => control.BusInfo.Devices.Length > 0 && scan.Enabled, 10000));
                BusInfo.Device device = control.BusInfo.Devices.Single();
                // SimulatedNode answers identity reads with the vendor and product given to its
                // constructor, both 1 here, and the names are looked up for those numbers.
                Assert.Equal(SimulatedNode.Node, device.NodeNumber);
                Assert.Equal("Demo Devices", VendorDB.Instance[device.VendorID].Name);
                Assert.Equal("Demo I/O node", device.Name);
            }
        }

        /// <summary>An interface that is online but whose sending fails, as when the bus goes offline.</summary>
        private sealed class FailingInterface : TestCanInterface
        {
            /// <summary>
            /// Volatile because Send may run on a thread other than the test's, which reads this
            /// flag inside the pump loop.
            /// </summary>
            public volatile bool Tried;
            public override string Name => "failing";
            /// <summary>
            /// Fails every send, the way an interface that has gone bus-off would.
            /// </summary>
            public override bool Send(Can.ICanOutgoing package) { Tried = true; throw new InvalidOperationException("bus off"); }
            public override void Dispose() { }
        }

        // A scan whose sending fails still ends, and the scan button is offered again.
        [Fact]
        public void ScanThatCannotSend_EndsAndOffersTheScanAgain()
        {
            using (var bus = new FailingInterface { Online = true })
            using (var canInterface = new ActiveCanInterface { Active = bus })
            using (var form = new Form())
            {
                var control = new BusInfoControl(new NoDocuments()) { CanInterface = canInterface, Dock = DockStyle.Fill, BusInfo = new BusInfo() };
                form.Controls.Add(control);
                form.Show();
                var toolBar = control.Controls.OfType<ToolStrip>().Single();
                ToolStripItem scan = toolBar.Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == "Scan");
                Invoke(toolBar, "OnItemClicked", new ToolStripItemClickedEventArgs(scan));

                // The control's private in-progress flag is read by its field name as it stands;
                // the wait ends only when a send was tried, the flag is cleared and the button is
                // enabled again.
                FieldInfo inProgress = typeof(BusInfoControl).GetField("scanInrogress", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True(Ui.Pump(() => bus.Tried && !(bool)inProgress.GetValue(control) && scan.Enabled, 10000));
            }
        }

        // NMT commands of the bus info menu, to the selected node or to all, change what its heartbeat says.
        [Fact]
        public void NmtCommands_ChangeTheHeartbeatOfTheNode()
        {
            using (var node = new SimulatedNode(1, 1))
            using (var canInterface = new ActiveCanInterface())
            using (var form = new Form())
            {
                BusInfoControl control = Open(form, node, canInterface);
                // The device for node 5 is added and selected by hand, so the commands for the
                // selected node need no scan first.
                control.BusInfo.AddDevice(new BusInfo.Device { NodeNumber = SimulatedNode.Node });
                control.SelectedDevice = control.BusInfo.Devices[0];
                var heartbeats = new System.Collections.Concurrent.ConcurrentQueue<byte>();
                // Heartbeats of node 5 come on 0x705; their first byte is the NMT state the node
                // reports.
                canInterface.PackageReceivedUnfiltered += frames =>
                {
                    foreach (var frame in frames.Where(f => f.COBID == 0x700 + SimulatedNode.Node))
                        heartbeats.Enqueue(frame.Data[0]);
                };
                Func<string, byte, bool> after = (command, state) =>
                {
                    // Old heartbeats are drained first, so only a state reported after the command
                    // can satisfy the wait.
                    byte b;
                    while (heartbeats.TryDequeue(out b)) { }
                    Invoke(control, command, null, EventArgs.Empty);
                    return Ui.Pump(() => heartbeats.Contains(state), 2000);
                };

                // From SimulatedNode's handling, start (0x01) gives 0x05, stop (0x02) gives 0x04,
                // and both resets (0x81, 0x82) send a 0x00 boot-up and set 0x7F.
                Assert.True(after("start_Click", 0x05));
                Assert.True(after("stop_Click", 0x04));
                Assert.True(after("reset_Click", 0x00));   // boot-up, then pre-operational
                // No drain here: the 0x7F of the 50 ms heartbeat timer follows the boot-up after
                // the reset.
                Assert.True(Ui.Pump(() => heartbeats.Contains((byte)0x7F), 2000));
                // The node takes NMT frames addressed to node 0 as well as to itself, so the
                // commands for all nodes reach it too.
                Assert.True(after("startAll_Click", 0x05));
                Assert.True(after("stopAll_Click", 0x04));
            }
        }

        // Remove takes the selected device out of the list, Remove all the others; the list
        // shows exactly the devices that are left.
        [Fact]
        public void RemoveAndRemoveAll_LeaveExactlyTheRemainingDevicesListed()
        {
            using (var node = new SimulatedNode(1, 1))
            using (var canInterface = new ActiveCanInterface())
            using (var form = new Form())
            {
                BusInfoControl control = Open(form, node, canInterface);
                for (int n = 1; n <= 3; n++)
                    control.BusInfo.AddDevice(new BusInfo.Device { NodeNumber = n });
                // The private list box is read by reflection to compare its row count with the
                // model.
                var list = (ListBox)typeof(BusInfoControl).GetField("busInfoList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                var toolBar = control.Controls.OfType<ToolStrip>().Single();
                // Row 0 is node 1, so Remove must leave nodes 2 and 3.
                list.SelectedIndex = 0;
                Invoke(toolBar, "OnItemClicked", new ToolStripItemClickedEventArgs(toolBar.Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == "RemoveDevice")));

                Assert.Equal(new[] { 2, 3 }, control.BusInfo.Devices.Select(d => d.NodeNumber));
                Assert.Equal(2, list.Items.Count);
                // PerformClick does nothing on a disabled item, so the idle pass is raised by hand
                // before the click; the test relies on that pass to enable Remove all.
                Application.RaiseIdle(EventArgs.Empty);
                toolBar.Items.Cast<ToolStripItem>().Single(i => i.Name == "toolStripButtonRemoveAllDevices").PerformClick();
                Assert.Empty(control.BusInfo.Devices);
                Assert.Equal(0, list.Items.Count);
            }
        }

        /// <summary>Every device file is open; the user cancels the first closing asked for, and takes any later one.</summary>
        private sealed class CancelFirstClose : IDocumentContainer
        {
            /// <summary>
            /// Counts the Close requests; the post-increment makes the first call return false (0
            /// &gt; 0) and every later one true.
            /// </summary>
            public int Asked;
            /// <summary>
            /// Returned for any file name, so every device with an EDS file counts as having an
            /// open document.
            /// </summary>
            private readonly IDocument document = new DeviceNetEdsTextEditor.EditControl();
            public IDocument GetDocument(string fileName) => document;
            public IDocument Active => null;
            public void Activate(IDocument document) { }
            public bool Close(IDocument document) => Asked++ > 0;
            public void OpenFile(string fileName) { }
        }

        // Remove all, whose closing of the first device's open file the user cancels, stops
        // there: it asks once and every device stays.
        [Fact]
        public void RemoveAllCancelledAtTheFirstOpenFile_AsksOnceAndKeepsTheDevices()
        {
            var documents = new CancelFirstClose();
            using (var form = new Form())
            {
                var control = new BusInfoControl(documents) { Dock = DockStyle.Fill, BusInfo = new BusInfo() };
                form.Controls.Add(control);
                form.Show();
                for (int n = 1; n <= 2; n++)
                    control.BusInfo.AddDevice(new BusInfo.Device { NodeNumber = n, EdsFileName = "device.eds" });
                // As in the Remove test, the idle pass runs before Remove all is clicked.
                Application.RaiseIdle(EventArgs.Empty);
                control.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Name == "toolStripButtonRemoveAllDevices").PerformClick();

                // Exactly one request means Remove all stopped at the first refusal instead of
                // asking for the second device's file.
                Assert.Equal(1, documents.Asked);
                Assert.Equal(2, control.BusInfo.Devices.Length);
            }
        }

        // The bus info saved at exit (settings) comes back with every PDO and its mapping.
        [Fact]
        public void SavedBusInfo_LoadsBackEveryPdoWithItsMapping()
        {
            var device = new BusInfo.Device { NodeNumber = 5 };
            var pdos = (IDeviceWritable)device.DeviceInfo;
            // The test's assertions show the last two arguments of a map entry are the object
            // index and subindex.
            pdos.AddRPdo(0x205, 0);
            pdos.AddRPdoMapEntry(0, 0, 16, 0x6200, 1);
            pdos.AddRPdo(0x305, 1);
            pdos.AddRPdoMapEntry(1, 0, 8, 0x6200, 2);
            pdos.AddTPdo(0x185, 0);
            pdos.AddTPdoMapEntry(0, 0, 8, 0x6000, 1);
            var saved = new BusInfo();
            saved.AddDevice(device);

            var loaded = new BusInfo();
            // Load builds a fresh BusInfo from the saved data, so the checks see only what went
            // through Save.
            loaded.Load(saved.Save());

            IDeviceInfo back = loaded.Devices.Single().DeviceInfo;
            Assert.Equal(new[] { 0x205, 0x305, 0x185 }, new[] { back.GetCobIDForRPdo(0), back.GetCobIDForRPdo(1), back.GetCobIDForTPdo(0) });
            // The second RPDO's single entry was added with subindex 2.
            Assert.Equal(2, back.GetRPdoMapping()[1].Entries.Single().Subindex);
            Assert.Equal(0x6000, back.GetTPdoMapping()[0].Entries.Single().Index);
        }

        // An SDO edited in the property editor leaves the other SDOs in their slots, also those
        // after an unused slot.
        [Fact]
        public void SdoEditedInThePropertyEditor_LeavesTheOtherSdosInTheirSlots()
        {
            var device = new BusInfo.Device { NodeNumber = 5 };
            var sdos = (IDeviceWritable)device.DeviceInfo;
            // The RSDO and TSDO go into slots 0 and 2, leaving slot 1 unused.
            sdos.AddRSdo(0x605, 0);
            sdos.AddTSdo(0x585, 0);
            sdos.AddRSdo(0x640, 2);
            sdos.AddTSdo(0x5C0, 2);
            var bus = new BusInfo();
            bus.AddDevice(device);
            BusInfo edited = null;
            // The handler keeps the modified bus info; it must run during SetValue, because edited
            // is read right after the edit.
            bus.BusInfoChanged += (modified, original) => edited = modified;
            // The property's display name comes from the protocol assembly's resources through its
            // RM class, so the test finds the property by the same string the editor shows.
            string name = (string)typeof(BusInfo).Assembly.GetType("CanOpenProtocol.RM").GetMethod("GetString").Invoke(null, new object[] { "properties.user.sdos" });
            var property = System.ComponentModel.TypeDescriptor.GetProperties(device.Property)[name];
            // The SDOs are edited as one string, and only the slot-0 RSDO's 605 becomes 606.
            property.SetValue(device.Property, ((string)property.GetValue(device.Property)).Replace("605", "606"));

            IDeviceInfo back = edited.Devices.Single().DeviceInfo;
            // Slot 1 stays empty (-1) and slot 2 keeps 0x640, so the edit did not shift the later
            // SDOs down.
            Assert.Equal(new[] { 0x606, -1, 0x640 }, new[] { back.GetCobIDForRSdo(0), back.GetCobIDForRSdo(1), back.GetCobIDForRSdo(2) });
            Assert.Equal(0x5C0, back.GetCobIDForTSdo(2));
        }

        // In the main window: a node number set in the property editor is the device's in the
        // bus info window, the log manager's bus and the CANopen decoder (the SDO of node 5, no
        // longer hidden by the device, decodes), and again after a restart (settings).
        [Fact]
        public void NodeNumberSetInThePropertyEditor_IsTheBusOfTheProgramAndStaysAfterARestart()
        {
            // Each using block starts a program in its own domain and ends it, so the second block
            // sees only what the first left in the settings.
            using (var program = new ProgramDomain())
                Assert.Equal("7 True InitiateUplResponse", program.Call(typeof(BusInfoTests), nameof(SetNodeNumber)));
            using (var program = new ProgramDomain())
                Assert.Equal("7", program.Call(typeof(BusInfoTests), nameof(RemoveNode7)));
        }

        static BusInfoControl ProgramBusInfo()
        {
            // Reads the main window's private bus info control from the static MainFrame.instance.
            return (BusInfoControl)typeof(MainFrame).GetField("busInfoControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainFrame.instance);
        }

        static string SetNodeNumber()
        {
            BusInfoControl control = ProgramBusInfo();
            control.BusInfo.AddDevice(new BusInfo.Device { NodeNumber = 5 });
            // The device just added is the last one, so its property bag is the one edited.
            var bag = control.BusInfo.Devices.Last().Property;
            string name = (string)typeof(BusInfo).Assembly.GetType("CanOpenProtocol.RM").GetMethod("GetString").Invoke(null, new object[] { "properties.nodeNumber" });
            var nodeNumber = System.ComponentModel.TypeDescriptor.GetProperties(bag)[name];
            // The property takes the node number as text.
            nodeNumber.SetValue(bag, "7");
            // Numbers outside 1..127 are refused and the node number stays.
            foreach (string refused in new[] { "200", "0" })
                Assert.Throws<ArgumentOutOfRangeException>(() => nodeNumber.SetValue(bag, refused));

            // The program's active CAN interface, whose protocol decodes the frame below.
            var active = ((SysaTix.CanInterfaceManager)SysaTix.CanInterfaceManager.Instance).GetActiveCanInterface();
            CommBase.Protocol.IError[] errors;
            // A reply on 0x585 (0x580 + 5), laid out like SimulatedNode's answer to an upload of
            // 0x1000 sub 0; it should decode as an SDO reply once no device is node 5 any more.
            var sdo = active.Protocol.Analyze(new CanIncoming(0x585, new byte[] { 0x43, 0, 0x10, 0, 0x91, 1, 3, 0 }, DateTime.Now), out errors);
            // Joins the node number, whether the bus info manager hands out this control's bus
            // info for a null key, and the decoded type name, checked as one string in the caller.
            return control.BusInfo.Devices.Last().NodeNumber + " " + ReferenceEquals(BusInfoManager.Instance.GetBusInfo(null), control.BusInfo) + " " + sdo.GetType().Name;
        }

        static string RemoveNode7()
        {
            BusInfoControl control = ProgramBusInfo();
            // In the second run, the last device is the one the first run renumbered to 7, if the
            // settings kept it.
            BusInfo.Device device = control.BusInfo.Devices.LastOrDefault();
            control.BusInfo.RemoveDevice(device);
            // Gives null when there is no device, so the caller's comparison with "7" fails.
            return device?.NodeNumber.ToString();
        }
    }
}
