/*
 * Frames are fed one at a time to a single CANopen decoder kept in a field, and each returned
 * package is checked. The decoder keeps SDO state between calls, so the transfer tests send
 * requests on 0x605 and responses on 0x585 in bus order. They then check the status of the stream
 * that the first frame opened: Pending, Completed or Aborted. Every Frame call overwrites the
 * errors field, so it holds only the errors of the latest frame.
 */
using System;
using System.Linq;
using CanComm;
using CanOpenProtocol;
using CommBase.Protocol;
using Xunit;
using KindOf = CanUserFilter.CanOpenInfo.KindOf;

namespace SysaTix.Tests.CanBus
{
    /// <summary>
    /// CANopen decoding as the log windows get it: one CanOpenProtocol per log, frames in order.
    /// Nodes on an empty bus are decoded with the predefined connection set.
    /// </summary>
    public class CanOpenDecodingTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets a fresh decoder
        /// and no SDO state leaks from one test to another.
        /// </summary>
        private readonly IProtocol protocol = new CanOpenProtocol.CanOpenProtocol(new BusInfo());
        /// <summary>
        /// This is null when the latest frame decoded without errors, which is what
        /// Assert.Null(errors) relies on.
        /// </summary>
        private IError[] errors;

        private IPackage Frame(int cobId, params byte[] data)
        {
            return protocol.Analyze(new CanIncoming(cobId, data, DateTime.Now), out errors);
        }

        /// <summary>
        /// The node is found by subtracting the function base from the COB-ID: 0x705-0x700,
        /// 0x085-0x080 and 0x285-0x280 all give 5. For NMT, node 5 comes from the second data byte.
        /// In the EMCY frame, bytes 10 81 are the little-endian error code 0x8110.
        /// </summary>
        [Theory]
        [InlineData(0x000, "01 05", KindOf.Nmt, 5, "Start remote node node 5")]
        [InlineData(0x705, "7F", KindOf.HeartBeat, 5, "node 5: Pre-operational")]
        [InlineData(0x085, "10 81 11 00 00 00 00 00", KindOf.Emergency, 5, "CAN overrun (objects lost)")]
        [InlineData(0x285, "01 02", KindOf.PdoAccess, 5, "01 02")]
        public void SingleFrames_AreDecodedByKindAndNode(int cobId, string data, KindOf kind, int node, string text)
        {
            var package = (ICanOpenPackage)Frame(cobId, Bytes(data));
            Assert.Equal(kind, package.KindOf);
            Assert.Equal(node, package.Node);
            // GetFields may return null, so an empty array is used in its place; the expected text
            // may appear in the description or in any field value.
            Assert.Contains(text, package.Description + " " + string.Join(" ", (package.GetFields() ?? new IField[0]).Select(f => f.Value)));
            Assert.Null(errors);
        }

        [Fact]
        public void ExpeditedUpload_CompletesWithTheResponse()
        {
            // Command 0x40 initiates an upload of index 0x1000 (little-endian 00 10) subindex 0
            // from node 5.
            var stream = (IStream)Frame(0x605, Bytes("40 00 10 00 00 00 00 00"));
            Assert.Equal(Status.Pending, stream.Status);

            // Command 0x43 is an expedited response with the size indicated and n=0, so all four
            // data bytes are valid.
            var response = Frame(0x585, Bytes("43 00 10 00 91 01 02 00"));
            Assert.Same(stream, response.Stream);
            Assert.Equal(Status.Completed, stream.Status);
            Assert.Equal("91 01 02 00", response.Description.Trim());
        }

        [Fact]
        public void SegmentedUpload_CountsTheSegmentsUntilTheLast()
        {
            var stream = (IStream)Frame(0x605, Bytes("40 08 10 00 00 00 00 00"));
            // The byte 0A after the index, subindex and command is the announced size of 10.
            Frame(0x585, Bytes("41 08 10 00 0A 00 00 00"));   // 10 bytes announced
            Frame(0x605, Bytes("60 00 00 00 00 00 00 00"));
            Frame(0x585, Bytes("00 53 79 73 61 54 69 78"));   // t=0, 7 bytes
            Frame(0x605, Bytes("70 00 00 00 00 00 00 00"));
            Assert.Equal(Status.Pending, stream.Status);
            Frame(0x585, Bytes("19 31 32 33 00 00 00 00"));   // t=1, n=4, c=1: 3 bytes

            Assert.Null(errors);
            Assert.Equal(Status.Completed, stream.Status);
            Assert.Equal(5, stream.PackageCount);
            Assert.Contains("10/10", stream.Description);
        }

        [Fact]
        public void BlockUpload_CompletesWithItsCrcChecked()
        {
            // Command A4 starts a block upload with CRC support for index 0x2000, and 7F asks for
            // blocks of 127 segments.
            var stream = (IStream)Frame(0x605, Bytes("A4 00 20 00 7F 00 00 00"));
            Frame(0x585, Bytes("C6 00 20 00 0A 00 00 00"));   // CRC, 10 bytes
            Frame(0x605, Bytes("A3 00 00 00 00 00 00 00"));
            // Sequence 1 carries 7 bytes; the next frame, 0x82, is sequence 2 with the
            // last-segment bit set and carries the remaining 3 bytes, for 10 in total.
            Frame(0x585, Bytes("01 30 31 32 33 34 35 36"));
            Frame(0x585, Bytes("82 37 38 39 00 00 00 00"));   // last segment
            Frame(0x605, Bytes("A2 02 7F 00 00 00 00 00"));   // both acknowledged
            // D1 gives n = (0xD1 >> 2) & 7 = 4 unused bytes in the last segment, so 3 of its 7
            // bytes are valid. The CRC is sent little-endian, so 58 9C reads as 0x9C58.
            Frame(0x585, Bytes("D1 58 9C 00 00 00 00 00"));   // 4 bytes unused, CRC 9C58
            Assert.Equal(Status.Pending, stream.Status);
            // The client's end response A1 is what completes the stream; until then it stays
            // Pending.
            Frame(0x605, Bytes("A1 00 00 00 00 00 00 00"));

            Assert.Null(errors);
            Assert.Equal(Status.Completed, stream.Status);
            Assert.Contains("10/10 bytes complete, CRC OK", stream.Description);
        }

        [Fact]
        public void BlockDownload_WithAShortLastBlock_CompletesWithItsCrcChecked()
        {
            // C6 starts a block download from the client with CRC and size; 0x11 is 17 bytes.
            var stream = (IStream)Frame(0x605, Bytes("C6 00 20 00 11 00 00 00"));   // CRC, 17 bytes
            Frame(0x585, Bytes("A4 00 20 00 02 00 00 00"));   // CRC, 2 segments a block
            Frame(0x605, Bytes("01 01 02 03 04 05 06 07"));
            Frame(0x605, Bytes("02 08 09 0A 0B 0C 0D 0E"));
            Frame(0x585, Bytes("A2 02 02 00 00 00 00 00"));   // both acknowledged
            // 0x81 is sequence 1 with the last-segment bit set. The two full segments hold 14
            // bytes, so this block adds the final 3 bytes, for 17 in total.
            Frame(0x605, Bytes("81 0F 10 11 00 00 00 00"));   // last block: one segment
            Frame(0x585, Bytes("A2 01 02 00 00 00 00 00"));
            // n=4 unused bytes leave 3 valid bytes in that last segment; the server's A1 on the
            // next line ends the transfer.
            Frame(0x605, Bytes("D1 13 DB 00 00 00 00 00"));   // 4 bytes unused, CRC DB13
            Frame(0x585, Bytes("A1 00 00 00 00 00 00 00"));

            Assert.Null(errors);
            Assert.Equal(Status.Completed, stream.Status);
            Assert.Contains("17/17 bytes complete, CRC OK", stream.Description);
        }

        [Fact]
        public void BlockDownload_AbortedByTheClient_EndsAborted()
        {
            var stream = (IStream)Frame(0x605, Bytes("C6 00 20 00 11 00 00 00"));
            Frame(0x585, Bytes("A4 00 20 00 02 00 00 00"));
            Frame(0x605, Bytes("01 01 02 03 04 05 06 07"));
            // A client abort (0x80) is sent mid-block with abort code 0x05040000, which is
            // little-endian 00 00 04 05.
            var abort = Frame(0x605, Bytes("80 00 20 00 00 00 04 05"));

            Assert.Equal(KindOf.SdoAbortTransfer, ((ICanOpenPackage)abort).KindOf);
            Assert.Equal(Status.Aborted, stream.Status);
        }

        [Fact]
        public void SegmentWithWrongToggleBit_IsReportedAsError()
        {
            Frame(0x605, Bytes("40 08 10 00 00 00 00 00"));
            Frame(0x585, Bytes("41 08 10 00 0A 00 00 00"));
            // Command 0x70 has toggle bit 1, but the first segment request must carry toggle 0.
            Frame(0x605, Bytes("70 00 00 00 00 00 00 00"));   // first request must have t=0

            Assert.Equal("SDO toggle bit error", errors.Single().Name);
        }

        [Fact]
        public void SegmentedDownload_CompletesWhenTheLastSegmentIsConfirmed()
        {
            // Command 0x21 initiates a segmented download (e=0) with the size indicated (s=1); the
            // size is 9.
            var stream = (IStream)Frame(0x605, Bytes("21 00 20 00 09 00 00 00"));  // 9 bytes
            Frame(0x585, Bytes("60 00 20 00 00 00 00 00"));
            Frame(0x605, Bytes("00 01 02 03 04 05 06 07"));
            Frame(0x585, Bytes("20 00 00 00 00 00 00 00"));
            // Here 0x1B gives t=1, n=5 and c=1: 7-5 = 2 valid bytes (08 09), and 7+2 = 9 bytes.
            Frame(0x605, Bytes("1B 08 09 00 00 00 00 00"));   // t=1, n=5, c=1
            Assert.Equal(Status.Pending, stream.Status);
            // The server confirms with 0x30 (toggle 1); only this confirmation completes the
            // stream.
            Frame(0x585, Bytes("30 00 00 00 00 00 00 00"));

            Assert.Equal(Status.Completed, stream.Status);
            Assert.Contains("9/9", stream.Description);
        }

        [Fact]
        public void Abort_EndsTheStreamWithTheAbortText()
        {
            var stream = (IStream)Frame(0x605, Bytes("40 00 10 00 00 00 00 00"));
            // The server answers the upload with an abort carrying code 0x05040000, whose standard
            // text is checked below.
            var abort = Frame(0x585, Bytes("80 00 10 00 00 00 04 05"));

            Assert.Equal(KindOf.SdoAbortTransfer, ((ICanOpenPackage)abort).KindOf);
            Assert.Equal(Status.Aborted, stream.Status);
            Assert.Equal("SDO protocol timed out", abort.Description);
        }

        [Fact]
        public void MalformedFrames_GiveErrors()
        {
            // The heartbeat byte 0x33 is not an NMT state, so the decoder gives an interpretation
            // error and not a fatal one.
            Frame(0x705, 0x33);
            Assert.Equal(ErrorLevel.Interpretation, errors.Single().Level);

            // An SDO frame with no data cannot be decoded at all; the decoder returns an
            // InvalidPackage with a fatal error.
            var sdo = Frame(0x605);
            Assert.IsType<InvalidPackage>(sdo);
            Assert.Equal(ErrorLevel.Fatal, errors.Single().Level);
        }

        /// <summary>
        /// The input must be hex bytes separated by single spaces; an empty string would make
        /// Convert.ToByte throw. DeviceNetDecodingTests imports this method through using static.
        /// </summary>
        internal static byte[] Bytes(string hex)
        {
            return hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
        }
    }
}
