/*
 * Tests the gateway interface against a fake service. A ControlChannelCommunicator listens on the
 * service's control port and answers each RequestGatewaysPacket with GatewayInfoPackets. The test
 * then checks the gateway list and the CAN line that the interface builds from those answers. The
 * second test also opens a Communicator on a free UDP port and names it as the gateway's data
 * port, so it can catch and check a frame the interface sends. Gateways arrive asynchronously, so
 * both tests poll with a ten-second deadline before they assert.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvraRel;
using QuanoTia;
using QuanoTia.ControlCommunication;
using ValbeVanCommunication;
using Xunit;

namespace SysaTix.Tests.Gateway
{
    public class EvraRelInterfaceTests
    {
        [Fact]
        public void Gateways_ListOneEntryPerCanLineOfEachGatewayTheServiceReports()
        {
            // The service's control port, answering each gateway request with a USB-to-CAN
            // gateway (one CAN line) and a two-line coupler.
            using (var service = new ControlChannelCommunicator((int)ControlPorts.ValbeVanService))
            {
                // The pair of answers is kept in a delegate so it goes out on each request and
                // once more from the test itself, which checks that a repeated answer adds no
                // entries.
                Action answer = () =>
                {
                    service.Send(new GatewayInfoPacket { HwSerialNo = 100, HwId = (ushort)HardwareIdEnum.Usb2Can, Port1 = 50000, Port2 = 50001, IsActive = true });
                    service.Send(new GatewayInfoPacket { HwSerialNo = 200, HwId = (ushort)HardwareIdEnum.SysaTixCoupler2, Port1 = 50002, Port2 = 50003, IsActive = true });
                };
                service.Init();
                service.PacketReceived += (s, e) =>
                {
                    if (e.Packet is RequestGatewaysPacket)
                        answer();
                };

                using (var gatewayInterface = new ValbeVanInterface(null))
                {
                    var deadline = DateTime.Now.AddSeconds(10);
                    // Three entries are expected: the USB-to-CAN gateway lists only one line, and
                    // the coupler lists two.
                    while (gatewayInterface.Gateways.Count < 3 && DateTime.Now < deadline)
                        Thread.Sleep(100);
                    // A later answer replaces the entries it repeats.
                    answer();
                    // Gives the repeated answer time to be handled before the list is read.
                    Thread.Sleep(1500);

                    // Sorting by serial number and then by controller makes the order independent
                    // of arrival, so the index used below always names the same entry.
                    var gateways = gatewayInterface.Gateways.OrderBy(g => g.SerialNo).ThenBy(g => g.CanController).ToList();
                    Assert.Equal(new[] { "100 - CAN0", "200 - CAN0", "200 - CAN1" }, gateways.Select(g => g.ToString()).ToArray());
                    // Worked case: gateway 100 lists only Port1 50000, and its Port2 50001 is not
                    // listed; coupler 200 gives CAN0 on Port1 50002 and CAN1 on Port2 50003.
                    Assert.Equal(new uint[] { 50000, 50002, 50003 }, gateways.Select(g => g.Port).ToArray());
                    Assert.True(gateways.All(g => g.IsActive));

                    // gateways[2] is "200 - CAN1", so CommLine follows the controller of the
                    // selected entry.
                    gatewayInterface.SelectedGateway = gateways[2];
                    Assert.Equal(CanControllerInfoEnum.CAN1, gatewayInterface.CommLine);
                }
            }
        }

        [Fact]
        public void Send_ExtendedFrameGoesOutWithItsWholeIdentifier()
        {
            int port;
            // Binding to port 0 lets the system pick a free port; the probe is closed again so the
            // device Communicator can bind that port.
            using (var probe = new UdpClient(0))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // The service names one gateway whose data channel is the test's UDP port.
            using (var service = new ControlChannelCommunicator((int)ControlPorts.ValbeVanService))
            using (var device = new Communicator(port))
            {
                // The device's handler runs on its receive thread, and the collection lets the
                // test wait for the frame with a timeout.
                var frames = new BlockingCollection<CanDataPacket>();
                service.Init();
                service.PacketReceived += (s, e) =>
                {
                    if (e.Packet is RequestGatewaysPacket)
                        service.Send(new GatewayInfoPacket { HwSerialNo = 100, HwId = (ushort)HardwareIdEnum.Usb2Can, Port1 = (uint)port, IsActive = true });
                };
                device.Init();
                device.PacketReceived += (s, e) =>
                {
                    if (e.Packet is CanDataPacket)
                        frames.Add((CanDataPacket)e.Packet);
                };

                using (var gatewayInterface = new ValbeVanInterface(null))
                {
                    var deadline = DateTime.Now.AddSeconds(10);
                    while (gatewayInterface.Gateways.Count < 1 && DateTime.Now < deadline)
                        Thread.Sleep(100);
                    // Single fails if the service's one gateway shows up more than once.
                    gatewayInterface.SelectedGateway = gatewayInterface.Gateways.Single();
                    gatewayInterface.BaudRate = gatewayInterface.SupportedBaudRates.First(b => b.Bps == 250000);
                    gatewayInterface.CAN20Aactive = false;
                    // Only CAN 2.0B is active, and Online is set last, after the line, rate and
                    // frame types are chosen.
                    gatewayInterface.CAN20Bactive = true;
                    gatewayInterface.Online = true;

                    // 0x18FEF100 is above the 11-bit limit 0x7FF, so it fits only a 29-bit
                    // identifier; the frame must arrive as a Can20bDataPacket with that whole
                    // value.
                    Assert.True(gatewayInterface.Send(new CanComm.CanOutgoing("J1939", 0x18FEF100, new byte[] { 1, 2, 3 })));

                    CanDataPacket frame;
                    Assert.True(frames.TryTake(out frame, 5000));
                    Assert.IsType<Can20bDataPacket>(frame);
                    Assert.Equal(0x18FEF100u, frame.CobId);
                }
            }
        }
    }
}
