using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using QuanoTia;
using QuanoTia.ControlCommunication;
using ValbeVanCommunication;
using Xunit;

namespace SysaTix.Tests.Gateway
{
    /// <summary>
    /// socat's pseudo-terminal pair, the USB-to-CAN device stand-in on one end and the gateway
    /// service (its host program running ServiceMain) on the other, its UDP channel on free ports.
    /// </summary>
    public sealed class GatewayBench : IDisposable
    {
        public const uint Serial = 4711;
        /// <summary>
        /// Written into the config as the gateway's first UDP channel. The gateway list must report
        /// it as Port1, and the data channel talks to it.
        /// </summary>
        public readonly int Channel1Port = FreeUdpPort();
        /// <summary>
        /// Each bench gets a folder of its own, named with eight hex digits of a new GUID. It holds
        /// the two terminal links and config.xml, and Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sysatix-gw-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private Process socat;
        private Process device;
        private Process service;

        /// <summary>
        /// If Open throws halfway, the caller never gets the bench to dispose. The constructor
        /// therefore disposes it itself: Dispose skips the processes still null and stops the ones
        /// already started before the exception goes on.
        /// </summary>
        public GatewayBench()
        {
            try
            {
                Open();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The order holds. The terminal links must exist before the device opens its end, the
        /// device must answer before the service starts, and the control port must be free before
        /// the service binds it.
        /// </summary>
        private void Open()
        {
            Directory.CreateDirectory(folder);
            string servicePort = Path.Combine(folder, "gw"), devicePort = Path.Combine(folder, "dev");
            // socat exposes the two ends as the links gw and dev in the folder; raw,echo=0 passes
            // bytes unchanged in both directions.
            socat = Start("socat", "pty,raw,echo=0,link=" + servicePort + " pty,raw,echo=0,link=" + devicePort);
            // Waits at most 50 × 100 ms = 5 s for both links and asserts nothing. If the links
            // never appear, the device's start fails instead.
            for (int i = 0; i < 50 && !(File.Exists(servicePort) && File.Exists(devicePort)); i++)
                Thread.Sleep(100);
            var ready = new ManualResetEvent(false);
            device = Start("Usb2CanDevice.exe", devicePort + " --serial " + Serial, ready);
            // the device reports on its output once it answers on the line: the service drops a
            // gateway that says nothing in its first second
            Assert.True(ready.WaitOne(15000), "device stand-in did not start");

            // the port is the hardware id's: another running service would answer in our place
            var probe = new TcpListener(IPAddress.Any, (int)ControlPorts.ValbeVanService);
            // Start throws a SocketException when the control port is already bound, which ends
            // Open before the service starts. Stop frees the port again at once.
            probe.Start();
            probe.Stop();
            // Describes one enabled gateway on the service end of the terminal pair: 115200 baud,
            // 8 data bits, no parity, one stop bit, with Channel1Port and a second free UDP port.
            File.WriteAllText(Path.Combine(folder, "config.xml"),
                "<Configuration><Options><ProbeAllPorts>False</ProbeAllPorts></Options><Gateways><Gateway>" +
                "<Nr>1</Nr><Title>Bench</Title><Port>" + servicePort + "</Port><Baudrate>115200</Baudrate><Parity>None</Parity>" +
                "<DataBits>8</DataBits><StopBits>One</StopBits><Channel1Port>" + Channel1Port + "</Channel1Port>" +
                "<Channel2Port>" + FreeUdpPort() + "</Channel2Port><IsEnabled>True</IsEnabled></Gateway></Gateways></Configuration>");
            // The folder is quoted because its path may contain spaces. ready is a new event, so
            // the device's earlier line cannot count for the service. The six clients below each
            // make five one-second tries, about 30 s in all; if none gets a list, Open returns
            // anyway and the tests' own assertions report it.
            service = Start("ValbeVanService.exe", "\"" + folder + "\" SysaTixTestGatewayService SysaTixTests", ready = new ManualResetEvent(false));
            // it writes its first line once its control channel listens
            Assert.True(ready.WaitOne(15000), "gateway service did not start");
            // the bench is ready once a client gets the gateway list
            for (int i = 0; i < 6; i++)
                using (var client = new ControlClient())
                    if (GatewayServiceTests.AwaitGateway(client, 5) != null)
                        return;
        }

        /// <summary>Starts a program (a .exe of the tests' folder under mono); ready is set at its first output line.</summary>
        private static Process Start(string file, string arguments, ManualResetEvent ready = null)
        {
            // A program ending in .exe runs as mono's first argument, by its full path in the
            // tests' base folder. Anything else, such as socat, is started as named.
            if (file.EndsWith(".exe"))
            {
                arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file) + "\" " + arguments;
                file = "mono";
            }
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(file, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                },
            };
            // Turns on Mono's path mapping, so file names that differ from the disk's in case or
            // separators still resolve.
            process.StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            process.Start();
            // Both outputs are drained, so the program never stalls on a full pipe, and only the
            // standard output sets ready. Standard input stays open for Dispose, which closes it
            // to stop the service.
            Read(process.StandardOutput, ready);
            Read(process.StandardError, null);
            return process;
        }

        /// <summary>
        /// Reads an output on a thread of its own: Mono's BeginOutputReadLine holds a pool thread per
        /// output while the program runs, and the clients' packet events, raised on the pool, starve.
        /// </summary>
        private static void Read(StreamReader output, ManualResetEvent ready)
        {
            new Thread(() =>
            {
                try
                {
                    // Every line sets the event again, which changes nothing after the first. The
                    // loop ends at end of stream, when the program exits.
                    while (output.ReadLine() != null)
                        ready?.Set();
                }
                catch (Exception)
                {
                    // the process was disposed
                }
            }) { IsBackground = true }.Start();
        }

        private static int FreeUdpPort()
        {
            // Binding port 0 on loopback lets the system pick an unused port. The socket closes on
            // return, so the service can bind that port.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        public void Dispose()
        {
            // After its input closes, the service gets up to 10 s to stop on its own. Then the
            // service, device and socat, in that order and skipping any not started, are killed if
            // still running and waited on for 5 s each.
            if (service != null)
            {
                // the service stops at the end of its input
                service.StandardInput.Close();
                service.WaitForExit(10000);
            }
            foreach (Process process in new[] { service, device, socat }.Where(p => p != null))
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(5000);
                process.Dispose();
            }
            // The check covers an Open that failed before the folder was made; the delete removes
            // everything inside.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    /// <summary>A client of the service's TCP control channel, as the gateway CAN interface is one.</summary>
    internal sealed class ControlClient : IDisposable
    {
        private readonly ControlChannelCommunicator communicator = new ControlChannelCommunicator();
        /// <summary>
        /// PacketReceived adds each packet from whatever thread raises the event. Await takes
        /// packets in order, and those it skips are gone for later calls.
        /// </summary>
        private readonly BlockingCollection<ControlPacket> received = new BlockingCollection<ControlPacket>();

        public ControlClient()
        {
            // The handler is attached before Connect, so a packet that arrives right after the
            // connection is already queued.
            communicator.Init();
            communicator.PacketReceived += (sender, e) => received.Add(e.Packet);
            communicator.Connect("127.0.0.1", (int)ControlPorts.ValbeVanService);
        }

        public void Send(ControlPacket packet)
        {
            communicator.Send(packet);
        }

        /// <summary>The first packet of type T that matches, or null after the timeout.</summary>
        public T Await<T>(Func<T, bool> match, int milliseconds = 5000) where T : ControlPacket
        {
            // Each take waits only the time left to the deadline, clamped to 0. With 5000 ms and a
            // non-matching packet after 1200 ms, the next take waits about 3800 ms. A take that
            // times out ends the loop with null, while packets already queued are still taken
            // after the deadline.
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            ControlPacket packet;
            while (received.TryTake(out packet, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
            {
                // A packet of another type, or one the match rejects, is dropped.
                var found = packet as T;
                if (found != null && match(found))
                    return found;
            }
            return null;
        }

        public void Dispose()
        {
            communicator.Dispose();
        }
    }

    /// <summary>
    /// The bench is created once for all tests of this class, so the device keeps its baud rate,
    /// echo mode and node state from one test to the next.
    /// </summary>
    public class GatewayServiceTests : IClassFixture<GatewayBench>
    {
        private readonly GatewayBench bench;

        public GatewayServiceTests(GatewayBench bench)
        {
            this.bench = bench;
        }

        /// <summary>Asks for the gateway list until the service has taken the device (after its startup telegram).</summary>
        internal static GatewayInfoPacket AwaitGateway(ControlClient client, int tries = 20)
        {
            // Sends up to tries requests, each waiting 1 s for any gateway list; the default of 20
            // gives about 20 s. An answer that arrives late for one request is taken by the next
            // try's wait.
            for (int i = 0; i < tries; i++)
            {
                client.Send(new RequestGatewaysPacket());
                var info = client.Await<GatewayInfoPacket>(p => true, 1000);
                if (info != null)
                    return info;
            }
            return null;
        }

        [Fact]
        public void GatewayList_NamesTheDeviceWithItsSerialNumberAndDataPort()
        {
            using (var client = new ControlClient())
            {
                GatewayInfoPacket info = AwaitGateway(client);

                Assert.NotNull(info);
                Assert.Equal((ushort)HardwareIdEnum.LCM_300_USB2_1xCAN_1xLIN, info.HwId);
                Assert.Equal(GatewayBench.Serial, info.HwSerialNo);
                Assert.Equal((uint)bench.Channel1Port, info.Port1);
                Assert.True(info.IsActive);
            }
        }

        [Fact]
        public void BusState_ReportsTheRunningCanController()
        {
            using (var client = new ControlClient())
            {
                Assert.NotNull(AwaitGateway(client));
                // Asks for the state of CAN0 of the bench's device; the answer is picked out by
                // the serial number.
                client.Send(new RequestBusStatePacket { HwSerialNo = GatewayBench.Serial, Info = CanControllerInfoEnum.CAN0 });

                BusStatePacket state = client.Await<BusStatePacket>(p => p.HwSerialNo == GatewayBench.Serial);

                Assert.NotNull(state);
                Assert.Equal(CanControllerInfoEnum.CAN0, state.Info);
                Assert.Equal(ControllerStates.Running, state.ControllerState);
            }
        }

        [Fact]
        public void Baudrates_AreListedInParts()
        {
            using (var client = new ControlClient())
            {
                // Sends one request, then takes up to ten info packets, each within 3 s of the one
                // before. The loop stops early on the first timeout, and the count assertion then
                // reports it.
                client.Send(new RequestBaudratesPacket());
                var rates = new List<BaudrateInfoPacket>();
                BaudrateInfoPacket rate;
                while (rates.Count < 10 && (rate = client.Await<BaudrateInfoPacket>(p => true, 3000)) != null)
                    rates.Add(rate);

                Assert.Equal(10, rates.Count);
                // Each part carries the total count, here 10, and one part must be 250 kbit/s with
                // a name showing the rate.
                Assert.All(rates, r => Assert.Equal(10, r.Parts));
                Assert.Contains(rates, r => r.Baudrate == 250000 && r.Name.Contains("250"));
            }
        }

        [Fact]
        public void SetBaudrate_ReachesTheDeviceAndReadsBack()
        {
            using (var client = new ControlClient())
            {
                Assert.NotNull(AwaitGateway(client));
                try
                {
                    // The write is acknowledged by a ReadWriteValuePacket marked WriteWritten that
                    // carries the new rate.
                    client.Send(new SetBaudratePacket(125000) { HwSerialNo = GatewayBench.Serial, Device = CanControllerInfoEnum.CAN0 });
                    Assert.NotNull(client.Await<QuanoTia.ControlCommunication.ReadWriteValuePacket>(p => p.Action == QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten && p.Value == 125000));

                    // Reading index 1, sub-index 1 must return the rate just written, 125000.
                    client.Send(new QuanoTia.ControlCommunication.ReadWriteValuePacket { Index = 1, SubIndex = 1, Action = QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.Read });
                    var read = client.Await<QuanoTia.ControlCommunication.ReadWriteValuePacket>(p => p.Action == QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.Read);

                    Assert.NotNull(read);
                    Assert.Equal(125000, read.Value);
                }
                finally
                {
                    // Sets the device back to 250 kbit/s even if an assertion failed, so later
                    // tests of the class don't find it at 125 kbit/s. The wait only lets the
                    // answer arrive before the client closes, and its result is ignored.
                    client.Send(new SetBaudratePacket(250000) { HwSerialNo = GatewayBench.Serial, Device = CanControllerInfoEnum.CAN0 });
                    client.Await<QuanoTia.ControlCommunication.ReadWriteValuePacket>(p => p.Value == 250000);
                }
            }
        }

        /// <summary>The data channel: device-format CAN telegrams over UDP, after a one-byte hello.</summary>
        private sealed class DataChannel : IDisposable
        {
            /// <summary>
            /// Bound to loopback on a port the system picks; Await receives on the same socket that
            /// sends.
            /// </summary>
            private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            private readonly int port;
            /// <summary>
            /// Holds the bytes of received datagrams across Await calls, so what one call received
            /// but did not use is still there for the next.
            /// </summary>
            private readonly List<byte> buffer = new List<byte>();

            public DataChannel(int port)
            {
                this.port = port;
                // Receive gives up after 200 ms with a SocketException, so Await checks its
                // deadline at least that often.
                udp.Client.ReceiveTimeout = 200;
                // The hello is a single zero byte, sent to the channel port from the socket that
                // Await receives on.
                udp.Send(new byte[1], 1, "127.0.0.1", port);
            }

            public void Send(uint cobId, params byte[] data)
            {
                // The length comes from the data. The telegram goes out on CAN0, framed by the AF
                // FE start mark before the packet's raw bytes.
                var packet = new Can20aDataPacket { CobId = cobId, CanData = data, CanDataLen = (byte)data.Length };
                packet.Channel = CanDataPacket.DataChannels.Can0;
                byte[] frame = new byte[] { 0xAF, 0xFE }.Concat(packet.RawData).ToArray();
                udp.Send(frame, frame.Length, "127.0.0.1", port);
            }

            /// <summary>The first CAN telegram that matches, or null after the timeout.</summary>
            public CanDataPacket Await(Func<CanDataPacket, bool> match, int milliseconds = 5000)
            {
                // Alternates between two steps. It decodes every packet the buffer holds,
                // returning the first CAN telegram that matches and dropping the rest, then
                // appends one more datagram. A receive that times out loops back to the deadline
                // check, so a call can overrun its time by about one 200 ms receive.
                var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
                while (DateTime.UtcNow < until)
                {
                    ValbeVanPacket packet;
                    while ((packet = QuanoTia.PacketFactory.TryToInterpretPacket(null, buffer)) != null)
                    {
                        var can = packet as CanDataPacket;
                        if (can != null && match(can))
                            return can;
                    }
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        buffer.AddRange(udp.Receive(ref from));
                    }
                    catch (SocketException)
                    {
                    }
                }
                return null;
            }

            public void Dispose()
            {
                udp.Close();
            }
        }

        [Fact]
        public void TxEcho_SentFramesComeBackMarked()
        {
            using (var client = new ControlClient())
            using (var data = new DataChannel(bench.Channel1Port))
            {
                Assert.NotNull(AwaitGateway(client));
                try
                {
                    // Turns transmit echo on for CAN0; the acknowledgement is the value write of
                    // sub-index 3 with value 1.
                    client.Send(new ToggleTxEchoModePacket(true) { HwSerialNo = GatewayBench.Serial, Device = CanControllerInfoEnum.CAN0 });
                    Assert.NotNull(client.Await<QuanoTia.ControlCommunication.ReadWriteValuePacket>(p => p.SubIndex == 3 && p.Value == 1));
                    // NMT "start" to the node: it comes back as echo, then the node's heartbeat says operational
                    data.Send(0x000, 0x01, 0x05);

                    // In CANopen, COB-ID 0 carries NMT commands and 0x01 0x05 starts node 5. 0x705
                    // is node 5's heartbeat (0x700 + 5), and a first byte of 0x05 means
                    // operational. The echo is awaited first; telegrams passed over meanwhile are
                    // dropped, so the heartbeat check relies on another one arriving within 3 s.
                    Assert.NotNull(data.Await(p => p.CobId == 0x000 && p.IsTxEcho));
                    Assert.NotNull(data.Await(p => p.CobId == 0x705 && p.CanData[0] == 0x05, 3000));
                }
                finally
                {
                    // Echo goes off again, and NMT 0x80 puts node 5 into pre-operational, so later
                    // tests of the class find neither echo nor an operational node.
                    client.Send(new ToggleTxEchoModePacket(false) { HwSerialNo = GatewayBench.Serial, Device = CanControllerInfoEnum.CAN0 });
                    client.Await<QuanoTia.ControlCommunication.ReadWriteValuePacket>(p => p.SubIndex == 3 && p.Value == 0);
                    data.Send(0x000, 0x80, 0x05);
                }
            }
        }
    }

    /// <summary>The gateway plug-in going on- and offline resets the gateway: its own bench.</summary>
    public class GatewayInterfaceTests : IClassFixture<GatewayBench>
    {
        [Fact]
        public void GatewayInterface_Online_SdoUploadItSendsGetsTheNodesReply()
        {
            // The plug-in is given null as its argument. It must list the bench's gateway, because
            // Single throws when the serial is missing or listed twice.
            using (var gatewayInterface = new EvraRel.ValbeVanInterface(null))
            {
                var replies = new BlockingCollection<Can.ICanIncoming>();
                // Every incoming telegram, unfiltered, goes into the queue from the handler's
                // thread.
                gatewayInterface.PackageReceivedUnfiltered += incoming => { foreach (var i in incoming) replies.Add(i); };
                gatewayInterface.SelectedGateway = gatewayInterface.Gateways.Single(g => g.SerialNo == GatewayBench.Serial);
                gatewayInterface.BaudRate = gatewayInterface.SupportedBaudRates.First(b => b.Bps == 250000);
                gatewayInterface.Online = true;

                // Sends an SDO upload request (0x40) for object 0x1000, sub-index 0, to node 5 at
                // COB-ID 0x600 + 5; Send must report true.
                Assert.True(gatewayInterface.Send(new CanComm.CanOutgoing("SDO", 0x605, new byte[] { 0x40, 0x00, 0x10, 0x00, 0, 0, 0, 0 })));

                Can.ICanIncoming reply;
                var until = DateTime.UtcNow.AddSeconds(5);
                // Skips telegrams other than node 5's SDO answer (0x580 + 5) until 5 s have
                // passed. On timeout reply is null, so the next assertion compares 0x585 with null
                // and fails there.
                while (replies.TryTake(out reply, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)) && reply.COBID != 0x585)
                {
                }
                Assert.Equal(0x585, reply?.COBID);
                // 0x43 is an expedited upload answer with four data bytes, followed by the index
                // and sub-index that were asked for.
                Assert.Equal(new byte[] { 0x43, 0x00, 0x10, 0x00 }, reply.Data.Take(4));
            }
        }

        // Interface > Detect baud rate of the main window on the gateway at 125 kbit/s finds
        // the device's 250 kbit/s and names it as the interface dialog lists it.
        [Fact]
        public void DetectBaudrate_NamesTheRateAsTheInterfaceDialog()
        {
            // Runs DetectBaudrate by name through ProgramDomain and compares the string it
            // returns.
            using (var program = new ProgramDomain())
                Assert.Equal("Detected baud rate: CiA 250 kbit/s", program.Call(typeof(GatewayInterfaceTests), nameof(DetectBaudrate)));
        }

        static string DetectBaudrate()
        {
            var manager = (SysaTix.CanInterfaceManager)SysaTix.CanInterfaceManager.Instance;
            var gatewayInterface = manager.Interfaces.OfType<EvraRel.ValbeVanInterface>().Single();
            // Waits up to 100 × 100 ms = 10 s for the bench's gateway to appear in the list;
            // Single below throws if it never came.
            for (int i = 0; i < 100 && !gatewayInterface.Gateways.Any(g => g.SerialNo == GatewayBench.Serial); i++)
                Thread.Sleep(100);
            gatewayInterface.SelectedGateway = gatewayInterface.Gateways.Single(g => g.SerialNo == GatewayBench.Serial);
            // Sets 125 kbit/s against the device's 250 kbit/s, so detection has to find a rate
            // other than the one set.
            gatewayInterface.BaudRate = gatewayInterface.SupportedBaudRates.First(b => b.Bps == 125000);
            manager.SetCanInterface(gatewayInterface);
            gatewayInterface.Online = true;
            string text = null;
            // the message box is read and closed
            using (ProgramDomain.CloseMessageBoxes(t => text = t))
            {
                try
                {
                    // The item is found by its displayed text, which comes from
                    // SysaTix.RM.GetString under the menu key via reflection. It is searched for
                    // in whichever top-level menu holds it.
                    string detect = (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { "menu.interface.detectBaudrate" });
                    ToolStripMenuItem menu = MainFrame.instance.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(m => m.DropDownItems.OfType<ToolStripMenuItem>().Any(i => i.Text == detect));
                    menu.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == detect).PerformClick();
                }
                finally
                {
                    // Goes offline and detaches from the manager even when finding or clicking the
                    // item throws.
                    gatewayInterface.Online = false;
                    manager.SetCanInterface(null);
                }
            }
            // Holds the message box text taken by the callback, or null when no box appeared.
            return text;
        }
    }

    /// <summary>The service's firmware update of a gateway (XModem over its serial port), against a boot loader played here.</summary>
    public class GatewayFirmwareUpdateTests
    {
        [Fact]
        public void FirmwareUpdate_FailsWhenTheBootLoaderKeepsRefusingTheFirstBlock()
        {
            // Builds its own folder and terminal pair, because this class has no bench.
            string folder = Path.Combine(Path.GetTempPath(), "sysatix-fw-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            string servicePort = Path.Combine(folder, "gw"), devicePort = Path.Combine(folder, "dev");
            string image = Path.Combine(folder, "Application.bin");
            File.WriteAllBytes(image, new byte[2000]);
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + servicePort + " pty,raw,echo=0,link=" + devicePort) { UseShellExecute = false });
            var gateway = new ServiceCommons.Gateway(HardwareIdEnum.Usb2Can) { Port = servicePort };
            try
            {
                for (int i = 0; i < 50 && !(File.Exists(servicePort) && File.Exists(devicePort)); i++)
                    Thread.Sleep(100);
                // the service's log, which the connector writes to
                using (new ServiceCommons.Log("SysaTixTests", "SysaTixTestGatewayService"))
                using (var input = new FileStream(devicePort, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
                using (var output = new FileStream(devicePort, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                using (var connector = new ServiceCommons.Usb2CanConnector(gateway, HardwareIdEnum.Usb2Can))
                {
                    var failed = new ManualResetEvent(false);
                    // XModemFailed is the only outcome the test waits for, up to 20 s below.
                    connector.XModemFailed += (s, e) => failed.Set();
                    // The boot loader answers the update request with 'C', then each block with NAK.
                    new Thread(() =>
                    {
                        try
                        {
                            var buffer = new byte[2048];
                            // blockBytes stays -1 until the first block begins, then counts that
                            // block's bytes.
                            int read, blockBytes = -1;
                            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Before a block, every read is taken as the update request and
                                // answered with 'C', XModem's request for CRC mode. A read whose
                                // first byte is 0x02, XModem's start of a 1024-byte block, begins
                                // the count.
                                if (blockBytes < 0 && buffer[0] == 0x02)
                                    blockBytes = 0;
                                if (blockBytes < 0)
                                {
                                    output.Write(new[] { (byte)'C' }, 0, 1);
                                    output.Flush();
                                    continue;
                                }
                                blockBytes += read;
                                // An XModem-1K block is 1029 bytes: 0x02, block number, its
                                // complement, 1024 data bytes and a two-byte CRC. The count may
                                // span reads, e.g. 1000 + 29. At 1029 the block is refused with
                                // NAK (0x15) and counting restarts at 0, dropping any surplus from
                                // that read.
                                if (blockBytes >= 1029)
                                {
                                    blockBytes = 0;
                                    output.Write(new byte[] { 0x15 }, 0, 1);
                                    output.Flush();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // the port was closed
                        }
                    }) { IsBackground = true }.Start();

                    // Starts the update towards the service end of the terminal pair; the outcome
                    // arrives only through the XModemFailed event.
                    connector.InitUpdate(image);

                    Assert.True(failed.WaitOne(20000));
                }
            }
            finally
            {
                // Runs even when an assertion fails: the gateway is disposed, socat is killed if
                // still running, and the folder is removed.
                gateway.Dispose();
                if (!socat.HasExited)
                    socat.Kill();
                socat.WaitForExit(5000);
                socat.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}
