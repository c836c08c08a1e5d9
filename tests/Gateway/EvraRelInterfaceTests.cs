using System;
using System.Linq;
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
                    while (gatewayInterface.Gateways.Count < 3 && DateTime.Now < deadline)
                        Thread.Sleep(100);
                    // A later answer replaces the entries it repeats.
                    answer();
                    Thread.Sleep(1500);

                    var gateways = gatewayInterface.Gateways.OrderBy(g => g.SerialNo).ThenBy(g => g.CanController).ToList();
                    Assert.Equal(new[] { "100 - CAN0", "200 - CAN0", "200 - CAN1" }, gateways.Select(g => g.ToString()).ToArray());
                    Assert.Equal(new uint[] { 50000, 50002, 50003 }, gateways.Select(g => g.Port).ToArray());
                    Assert.True(gateways.All(g => g.IsActive));

                    gatewayInterface.SelectedGateway = gateways[2];
                    Assert.Equal(CanControllerInfoEnum.CAN1, gatewayInterface.CommLine);
                }
            }
        }
    }
}
