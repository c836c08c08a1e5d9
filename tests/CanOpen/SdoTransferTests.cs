using System.Text;
using CanAccess;
using Xunit;

namespace SysaTix.Tests.CanOpen
{
    public class SdoTransferTests
    {
        // The SDO threads the object directory uses: a block download with verify (a block upload)
        // of 41 bytes, whose last segment holds 6 of 7 bytes, stores and reads back exactly them.
        [Fact]
        public void BlockWriteWithVerify_StoresAndReadsBackExactlyTheBytes()
        {
            byte[] text = Encoding.ASCII.GetBytes("41 bytes: six segments, the last has six.");
            var messages = new Messages();
            using (var node = new SimulatedNode(1, 1))
            {
                node.Online = true;
                var config = new SDOConfig { NodeNumber = SimulatedNode.Node, SdoBlockTransferSize = 127, Timeout = 1000, Verify = true };
                new SDOWriteThread(config, node, "label", 0x2001, 0, text, messages, true, false).ThreadProc();

                Assert.Equal(text, node.Label);
                Assert.True(Ui.Pump(() => messages.Lines.Contains("Received response from all expected devices"), 2000), string.Join("\n", messages.Lines));
            }
        }

        // A block write whose end the node answers with an abort is reported as an error, not as
        // written.
        [Fact]
        public void BlockWrite_EndAnsweredWithAbort_IsNotReportedWritten()
        {
            var messages = new Messages();
            using (var node = new SimulatedNode(1, 1) { Refuse = true })
            {
                var config = new SDOConfig { NodeNumber = SimulatedNode.Node, Timeout = 1000 };
                new SDOWriteThread(config, node, "label", 0x2001, 0, Encoding.ASCII.GetBytes("ten bytes!"), messages, true, false).ThreadProc();

                Assert.True(Ui.Pump(() => messages.Lines.Contains("Error Received."), 2000), string.Join("\n", messages.Lines));
                Assert.DoesNotContain("10 bytes written successfully ", messages.Lines);
            }
        }

        // A node that answers each frame before its Send returns acknowledges a block right after
        // its last segment, or only on the third resend when that segment is lost three times:
        // either way the transfer goes on to its end and stores the bytes.
        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        public void BlockWrite_AcknowledgedAtOnceOrOnTheLastResend_Completes(int lost)
        {
            byte[] text = Encoding.ASCII.GetBytes("ten bytes!");
            using (var node = new SimulatedNode(1, 1) { Lost = lost, Prompt = true })
            {
                var config = new SDOConfig { NodeNumber = SimulatedNode.Node, Timeout = 100 };
                new SDOWriteThread(config, node, "label", 0x2001, 0, text, new Messages(), true, false).ThreadProc();

                Assert.Equal(text, node.Label);
            }
        }

        // A block read in blocks of two segments from a node that answers each frame before its
        // Send returns, so each next block comes right after the acknowledgement: all bytes arrive.
        [Fact]
        public void BlockRead_NodeAnsweringAtOnce_ReceivesEveryBlock()
        {
            byte[] text = Encoding.ASCII.GetBytes("41 bytes: six segments, the last has six.");
            using (var node = new SimulatedNode(1, 1) { Label = text, Prompt = true })
            {
                var config = new SDOConfig { NodeNumber = SimulatedNode.Node, SdoBlockTransferSize = 2, Timeout = 100 };
                var read = new SDOReadThread(config, node, "label", 0x2001, 0, new Messages(), true, false);
                read.ThreadProc();

                Assert.Equal(text, read.ReceivedData);
            }
        }

        // A block read of a 3-byte UNSIGNED24, shown through the 32-bit type, gives its bytes.
        [Fact]
        public void BlockRead_ThreeByteUnsigned24_GivesItsBytes()
        {
            using (var node = new SimulatedNode(1, 1) { Label = new byte[] { 1, 2, 3 } })
            {
                var config = new SDOConfig { NodeNumber = SimulatedNode.Node, SdoBlockTransferSize = 127, Timeout = 1000 };
                var read = new SDOReadThread(config, node, "label", 0x2001, 0, new Messages(), true, false) { DataType = Tools.EndianHelpers.DataType.UInt24 };
                read.ThreadProc();

                Assert.Equal(new byte[] { 1, 2, 3 }, read.ReceivedData);
            }
        }
    }
}
