/*
 * Raw 11-bit identifiers and data are fed to one DeviceNet decoder per test instance. The tests
 * check the decoded message group, message ID, source and destination MAC, and how explicit
 * services are named. They also check that fragmented explicit messages are joined into a stream,
 * which completes on the final acknowledgement and fails on a gap in the fragment count.
 */
using System;
using System.Linq;
using CanComm;
using CommBase.Protocol;
using DeviceNetProtocol;
using Xunit;
using static SysaTix.Tests.CanBus.CanOpenDecodingTests;

namespace SysaTix.Tests.CanBus
{
    /// <summary>
    /// DeviceNet decoding as the log windows get it: one DeviceNetProtocol per log, frames in order.
    /// Tool MAC 63, device MAC 5.
    /// </summary>
    public class DeviceNetDecodingTests
    {
        private readonly IProtocol protocol = new DeviceNetProtocol.DeviceNetProtocol();
        private IError[] errors;

        private IDeviceNetPackage Frame(int cobId, string data)
        {
            return (IDeviceNetPackage)protocol.Analyze(new CanIncoming(cobId, Bytes(data), DateTime.Now), out errors);
        }

        /// <summary>
        /// For example, 0x3C5 has bit 10 clear, which makes it group 1, with message ID in bits 9-6
        /// (15) and source MAC 5. 0x42C has bits 10-9 equal to 10, which makes it group 2, with MAC
        /// in bits 8-3 (5) and message ID in bits 2-0 (4). 0x745 falls in group 3 with ID 5 in bits
        /// 8-6. 0x7ED has bits 10-6 all set, which makes it group 4 with ID 45. A value of -1 means
        /// the identifier carries no such MAC.
        /// </summary>
        [Theory]
        [InlineData(0x3C5, 1, 15, 5, -1)]    // slave's poll response
        [InlineData(0x42C, 2, 4, -1, 5)]     // master's explicit request to 5
        [InlineData(0x42B, 2, 3, 5, -1)]     // slave 5's explicit response
        [InlineData(0x745, 3, 5, 5, -1)]     // unconnected explicit response from 5
        [InlineData(0x7ED, 4, 45, -1, -1)]   // communication faulted request
        public void Identifier_GivesGroupMessageIdAndMacIds(int cobId, int group, int id, int src, int dst)
        {
            var package = Frame(cobId, "3F 00");
            Assert.Equal(new[] { group, id, src, dst }, new[] { package.Group, package.ID, package.Node, package.DstNode });
        }

        [Fact]
        public void ExplicitRequest_NamesTheService()
        {
            // 3F is the header with MAC 63, the tool. It is followed by service 0x0E, class 1,
            // instance 1 and attribute 7.
            var package = Frame(0x42C, "3F 0E 01 01 07");
            Assert.Equal("Get attribute single (service E, class 1, instance 1)", package.Description);
        }

        [Fact]
        public void FragmentedResponse_IsCollectedUntilTheLastAck()
        {
            // BF sets the fragment flag with MAC 63. Byte 00 gives fragment type first (bits 7-6 =
            // 00) and count 0.
            var stream = (IStream)Frame(0x42B, "BF 00 8E 01 02 03 04 05");   // first fragment
            Assert.Equal(Status.Pending, stream.Status);
            // C0 has type 3, an acknowledgement, for count 0.
            Frame(0x42C, "BF C0 00");                                       // tool acks fragment 0
            // 81 has type 2, the last fragment, with count 1.
            Frame(0x42B, "BF 81 06 07");                                    // last fragment 1
            Assert.Equal(Status.Pending, stream.Status);
            var ack = Frame(0x42C, "BF C1 00");

            Assert.Same(stream, ack.Stream);
            Assert.Equal(Status.Completed, stream.Status);
            Assert.Equal(3, stream.GetPackages().Length);
        }

        [Fact]
        public void FragmentOutOfOrder_FailsTheStream()
        {
            var stream = (IStream)Frame(0x42B, "BF 00 8E 01 02 03 04 05");
            // A last fragment with count 2 directly after count 0 skips count 1, so the stream
            // ends in Error.
            Frame(0x42B, "BF 82 06 07");                                    // count 2 after 0

            Assert.Equal(Status.Error, stream.Status);
        }

        [Fact]
        public void RemoteFrame_IsNotedAsInformation()
        {
            // This frame is built from a length alone, so it is a remote frame; it gets no group
            // (-1) and an information-level error.
            var package = (IDeviceNetPackage)protocol.Analyze(new CanIncoming(0x42C, 4, DateTime.Now), out errors);
            Assert.Equal(-1, package.Group);
            Assert.Equal(ErrorLevel.Information, errors.Single().Level);
        }
    }
}
