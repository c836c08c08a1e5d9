/*
 * Writes a byte array to one CANopen object dictionary entry over SDO on a worker thread and
 * reports progress to a message window. ThreadProc sends up to four bytes as one expedited frame,
 * and longer data by block download or segmented download, with the same fallback from block to
 * segmented that the reading side uses. Each step creates its answer waiter before sending its
 * frame. When the configuration asks for verification, the entry is read back through
 * SDOReadThread on the same thread and compared byte by byte with what was sent.
 */
using ApplicationSettings;
using Can;
using CanComm;
using CanOpenProtocol;
using System;
using System.Threading;

namespace CanAccess
{
    /// <summary>
    /// Used like SDOReadThread: construct it, optionally call AbortOnAppExit, then run ThreadProc
    /// on its thread.
    /// </summary>
    public class SDOWriteThread
    {
        private SDOConfig sdoConfig;
        private ICanInterface canInterface;
        private string name;
        private ushort objectIndex;
        private byte subindex;
        /// <summary>
        /// Kept by reference; its length picks an expedited transfer (up to 4 bytes) or a
        /// multi-frame transfer.
        /// </summary>
        private byte[] transmitData;
        private ControlsBase.MessageWindowInvoker messageWindow;
        private bool useBlockTransfer;
        private bool useBlockTransferFallback;
        private ThreadAbortOnExit threadAbortOnExit;

        public SDOWriteThread(SDOConfig sdoConfig, ICanInterface canInterface, string name, ushort objectIndex, byte subindex, byte[] transmitData, ControlsBase.IMessageWindow messageWindow, bool useBlockTransfer, bool useBlockTransferFallback)
        {
            this.sdoConfig = (SDOConfig)sdoConfig.Clone();
            this.canInterface = canInterface;
            this.name = name;
            this.objectIndex = objectIndex;
            this.subindex = subindex;
            this.transmitData = transmitData;
            this.messageWindow = new ControlsBase.MessageWindowInvoker(messageWindow);
            this.useBlockTransfer = useBlockTransfer;
            this.useBlockTransferFallback = useBlockTransferFallback;
        }

        /// <summary>
        /// Entry point for the worker thread: write, then verify if Verify is set. A thread abort
        /// is swallowed, and Exited is reported only when AbortOnAppExit was called and the thread
        /// was not aborted.
        /// </summary>
        public void ThreadProc()
        {
            try
            {
                string messageString = string.Format(RM.GetString("msg.sdoWrite"), this.name);
                byte low = (byte)(this.objectIndex & (ushort)0xff);
                byte high = (byte)((this.objectIndex & (ushort)0xff00) >> 8);
                if (this.transmitData.Length <= 4)
                {
                    // 0x23 is an expedited download with size indicated; bits 2-3 hold the unused
                    // byte count, e.g. 2 bytes give 0x23 | (2 << 2) = 0x2B.
                    byte[] SDOData = new byte[8] {(byte)(0x23 | ((4 - this.transmitData.Length) << 2)), low, high, this.subindex, 0, 0, 0, 0};
                    for (int i = 0; i < this.transmitData.Length; i++)
                    {
                        SDOData[4 + i] = this.transmitData[i];
                    }
                    CanOutgoing expedidedDownloadSDORequest = new CanComm.CanOutgoing(messageString, (ushort)(1536 + this.sdoConfig.NodeNumber), SDOData);
                    SDOWaitInitDnlResponse response = new SDOWaitInitDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex);
                    this.canInterface.Send(expedidedDownloadSDORequest);
                    // A timeout here leaves ThreadProc, so no verification follows. The
                    // multi-frame paths return to ThreadProc instead, so verification still runs
                    // after they fail.
                    if (!response.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow)) return;

                    this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.written"), ControlsBase.StringToBinary.ToString(this.transmitData)));
                }
                else
                {
                    if (this.useBlockTransfer)
                    {
                        try
                        {
                            this.TransferInBlockMode();
                        }
                        catch (BlockTransferInitFailedException)
                        {
                            if (this.useBlockTransferFallback)
                            {
                                this.TransferSegmented();
                            }
                        }
                    }
                    else
                    {
                        this.TransferSegmented();
                    }
                }

                if (this.sdoConfig.Verify)
                {
                    // The read-back uses the same node, index, subindex and transfer settings; its
                    // ThreadProc runs synchronously on this thread with no abort-on-exit set.
                    SDOReadThread verifyThread = new SDOReadThread(this.sdoConfig, this.canInterface, this.name, this.objectIndex, this.subindex, this.messageWindow, this.useBlockTransfer, this.useBlockTransferFallback);
                    verifyThread.ThreadProc();
                    bool successfully = true;
                    // A failed read leaves ReceivedData empty, which fails this length check for
                    // any non-empty write.
                    if (this.transmitData.Length != verifyThread.ReceivedData.Length) successfully = false;
                    if (successfully)
                    {
                        for (int i = 0; i < this.transmitData.Length; i++)
                            if (this.transmitData[i] != verifyThread.ReceivedData[i])
                            {
                                successfully = false;
                                break;
                            }
                    }
                    if (successfully)
                        this.messageWindow.Print(messageString, -1, -1, RM.GetString("msg.verifySucceeded"));
                    else
                        this.messageWindow.Print(messageString, -1, -1, RM.GetString("msg.verifyFailed"));
                }
            }
            catch (ThreadAbortException)
            { // if the thread is aborted: nothing to do
                this.threadAbortOnExit = null;
            }
            finally
            {
                if (this.threadAbortOnExit != null) this.threadAbortOnExit.Exited();
            }
        }

        /// <summary>
        /// Block download: initiate with the size, send blocks of up to blockSize 7-byte segments,
        /// continue from whatever the server acknowledges, then send the end frame with the CRC.
        /// Only an unanswered initiation throws BlockTransferInitFailedException for the fallback;
        /// an invalid initiation answer or a later failure aborts and returns.
        /// </summary>
        private void TransferInBlockMode()
        {
            string messageString = string.Format(RM.GetString("msg.sdoBlockWrite"), this.name);
            byte low = (byte)(this.objectIndex & (ushort)0xff);
            byte high = (byte)((this.objectIndex & (ushort)0xff00) >> 8);
            // 0xc6 initiates a block download with CRC support and size indicated; bytes 4-7 carry
            // the length little-endian.
            byte[] SDOData = new byte[8] { 0xc6 /* start download*/, low, high, this.subindex, 0, 0, 0, 0 };
            uint remainingSize = (uint)this.transmitData.Length;
            for (int i = 0; i < 4; i++)
            {
                SDOData[4 + i] = (byte)((remainingSize >> (i * 8)) & 0xff);
            }
            CanOutgoing initBlockDownloadSDORequest = new CanComm.CanOutgoing(messageString, (ushort)(1536 + this.sdoConfig.NodeNumber), SDOData);
            SDOWaitInitDnlResponse response = new SDOWaitInitDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex);
            this.canInterface.Send(initBlockDownloadSDORequest);
            if (!response.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow))
            {
                this.messageWindow.Print(messageString, -1, -1, RM.GetString("msg.sdoResponseTimeout"));
                SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                throw new BlockTransferInitFailedException();
            }

            ICanIncoming initBlockDownloadSDOResponse = response.Package;
            if (!CanOpenProtocol.SdoDownload.InitiateBlockDnlResponse.Check((ICanPackage)initBlockDownloadSDOResponse))
            {
                this.messageWindow.Print(messageString, -1, -1, "invalid answer");
                SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                return;
            }

            int i2 = 0;
            // Byte 4 of the server's initiation answer sets the first block size.
            int blockSize = initBlockDownloadSDOResponse.Data[4];
            int lastPacketI = 0;
            while (i2 < this.transmitData.Length)
            {
                // Start offset of the current block, used after the acknowledgement to rebuild the
                // position from the sequence number.
                lastPacketI = i2;
                int sequenceNr = 1;
                CanOutgoing lastPartialSDOMessageBlockDownloadRequest = null;
                // The acknowledgement waiter is created before the block is sent, so an answer that
                // comes right after its last segment is not missed.
                SDOWaitBlockDnlResponse blockResponse = new SDOWaitBlockDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex);
                while (i2 < this.transmitData.Length)
                {
                    // send partial sdo message
                    int currentSegmentSize = Math.Min(this.transmitData.Length - i2, 7);
                    // Byte 0 is the sequence number within the block, starting at 1 for each
                    // block.
                    byte[] segmentedBlockDownloadRequest = new byte[8] { (byte)sequenceNr, 0, 0, 0, 0, 0, 0, 0 };
                    if (this.transmitData.Length - i2 <= 7)
                    {
                        segmentedBlockDownloadRequest[0] |= 0x80; // complete flag
                    }
                    for (int j = 0; j < currentSegmentSize; j++)
                    {
                        segmentedBlockDownloadRequest[1 + j] = this.transmitData[i2 + j];
                    }
                    lastPartialSDOMessageBlockDownloadRequest = new CanOutgoing( string.Format(RM.GetString("send.sdoWriteBlockSegment"), i2, currentSegmentSize), (ushort)(1536 + this.sdoConfig.NodeNumber), segmentedBlockDownloadRequest);
                    this.canInterface.Send(lastPartialSDOMessageBlockDownloadRequest);

                    sequenceNr++;
                    // After the segment numbered blockSize the loop ends without advancing i2; the
                    // += 7 after the loop covers that step.
                    if (sequenceNr > blockSize)
                    {
                        // max block size has been reached, server needs to take action now
                        break;
                    }
                    i2 += 7;
                }
                // i2 now points just past the last sent segment, but this is provisional until the
                // acknowledgement arrives.
                i2 += 7;
                int tries = 0;
                ICanIncoming blockDownloadSDOResponse = null;
                // On a timeout the last segment is sent again to make the server answer, with at
                // most three tries before the transfer is aborted.
                if (!blockResponse.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow))
                {
                    bool responseReceived = false;
                    do
                    {
                        if (!responseReceived)
                        {
                            this.messageWindow.Print(string.Format(RM.GetString("send.sdoWriteBlockSegment"), i2, blockSize), -1, -1, RM.GetString("msg.sdoResponseTimeoutRetrying"));
                        }
                        SDOWaitBlockDnlResponse blockResponse2 = new SDOWaitBlockDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex);
                        this.canInterface.Send(lastPartialSDOMessageBlockDownloadRequest); // trigger answer
                        responseReceived = blockResponse2.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow);
                        blockDownloadSDOResponse = blockResponse2.Package;
                        tries++;
                    } while (!responseReceived && tries < 3);

                    if (!responseReceived)
                    {
                        this.messageWindow.Print(string.Format(RM.GetString("send.sdoWriteBlockSegment"), i2, blockSize), -1, -1, RM.GetString("msg.sdoResponseTimeout"));
                        SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                        return;
                    }
                }
                else
                {
                    blockDownloadSDOResponse = blockResponse.Package;
                }

                int lastPacketSequenceNr = blockDownloadSDOResponse.Data[1];
                // Rebuilds the position from the acknowledged count, e.g. block start 0 and ack 4
                // give i2 = 28; segments the server did not acknowledge go out again in the next
                // block. Byte 2 is the size the server grants for the next block.
                i2 = lastPacketI + (lastPacketSequenceNr * 7);
                blockSize = blockDownloadSDOResponse.Data[2];
            }

            // end transfer in block mode
            byte[] endBlockDownloadSDORequest = new byte[8];
            // Bits 2-4 give how many bytes of the last 7-byte segment are unused, e.g. 10 bytes:
            // last segment starts at 7, 3 bytes used, 7 - 3 = 4 stored; bit 0 marks the end.
            endBlockDownloadSDORequest[0] = (byte)(0xc0 | ((7 - (this.transmitData.Length - (i2 - 7))) << 2) | (1 << 0) /* completeness flag */);
            // The CRC covers the whole payload and goes little-endian into bytes 1-2 of the end
            // frame.
            ushort crc = Tools.Crc.CalcCrc16(this.transmitData, 0, 0x1021);
            Tools.EndianHelpers.SetUInt16LittleEndian(endBlockDownloadSDORequest, 1, crc);
            SDOWaitBlockDnlResponse endResponse = new SDOWaitBlockDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex, 1);
            this.canInterface.Send(new CanOutgoing(RM.GetString("send.sdoWriteBlockEnd"), (ushort)(1536 + this.sdoConfig.NodeNumber), endBlockDownloadSDORequest));
            // A timeout on the end answer returns without printing the success message.
            if (!endResponse.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow)) return;

            this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.bytesWrittenSuccessfully"), this.transmitData.Length));
        }

        /// <summary>
        /// Segmented download: an initiation with the size, then one 7-byte segment per round trip,
        /// each confirmed before the next one is sent.
        /// </summary>
        private void TransferSegmented()
        {
            string messageString = string.Format(RM.GetString("msg.sdoSegmentedWrite"), this.name);
            byte low = (byte)(this.objectIndex & (ushort)0xff);
            byte high = (byte)((this.objectIndex & (ushort)0xff00) >> 8);
            // 0x21 initiates a segmented download with size indicated; bytes 4-7 carry the length
            // little-endian.
            byte[] SDOData = new byte[8] { 0x21, low, high, this.subindex, 0, 0, 0, 0 };
            uint remainingSize = (uint)this.transmitData.Length;
            for (int i = 0; i < 4; i++)
            {
                SDOData[4 + i] = (byte)((remainingSize >> (i * 8)) & 0xff);
            }
            CanOutgoing ititialSegmentedSDORequest = new CanOutgoing(messageString, (ushort)(1536 + this.sdoConfig.NodeNumber), SDOData);
            SDOWaitInitDnlResponse initialResponse = new SDOWaitInitDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex);
            this.canInterface.Send(ititialSegmentedSDORequest);
            if (!initialResponse.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow))
            {
                this.messageWindow.Print(messageString, -1, -1, RM.GetString("msg.sdoResponseTimeout"));
                SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                return;
            }

            bool toggleBit = false;
            for (int i = 0; i < this.transmitData.Length; i += 7)
            {
                int currentSegmentSize = Math.Min(this.transmitData.Length - i, 7);
                byte[] SDOSegmentData = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
                // Bit 4 toggles on each segment, starting clear; the waiter below is built with
                // the same toggle so it matches this segment's answer.
                if (toggleBit)
                    SDOSegmentData[0] |= 0x10;
                // Bits 1-3 give the unused bytes and bit 0 marks the last segment. E.g. for 10
                // bytes the first segment's byte 0 is 0x00; the second carries 3 bytes, so it is
                // 0x10 | (4 << 1) | 0x01 = 0x19.
                SDOSegmentData[0] |= (byte)((7 - currentSegmentSize) << 1);
                if (this.transmitData.Length - i <= 7)
                {
                    SDOSegmentData[0] |= 0x01; // complete flag
                }
                for (int j = 0; j < currentSegmentSize; j++)
                {
                    SDOSegmentData[1 + j] = this.transmitData[i + j];
                }
                SDOWaitDnlResponse response = new SDOWaitDnlResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex, toggleBit);
                this.canInterface.Send(new CanOutgoing(string.Format(RM.GetString("send.sdoWriteSegment"), i, currentSegmentSize), (ushort)(1536 + this.sdoConfig.NodeNumber), SDOSegmentData));
                if (!response.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow))
                {
                    this.messageWindow.Print(string.Format(RM.GetString("send.sdoWriteSegment"), i, currentSegmentSize), -1, -1, RM.GetString("msg.sdoResponseTimeout"));
                    SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                    return;
                }
                toggleBit = !toggleBit;
            }
            this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.bytesWrittenSuccessfully"), this.transmitData.Length));
        }

        /// <summary>
        /// Works as on the reading side: it must be set before ThreadProc ends for Exited to be
        /// reported.
        /// </summary>
        public void AbortOnAppExit(Thread thread)
        {
            this.threadAbortOnExit = new ThreadAbortOnExit(thread);
        }
    }
}
