/*
 * Reads one object dictionary entry from a CANopen node over SDO on a worker thread and reports
 * the result to a message window. ThreadProc picks block upload or expedited/segmented upload, and
 * falls back from block to the other path when the block initiation gets no answer and the
 * fallback is enabled. Every request goes to COB-ID 0x600 plus the node number and answers come
 * from 0x580 plus it; each waiter object is created before its request is sent so a fast answer is
 * not lost. The bytes end up in ReceivedData, which the writing side reads after ThreadProc
 * returns to verify a write; they can also go to SaveData subscribers or be decoded as a number by
 * DataType.
 */
using ApplicationSettings;
using Can;
using CanComm;
using CanOpenProtocol;
using SelveRel.Tools.EventHandling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Tools;

namespace CanAccess
{
    /// <summary>
    /// Used once per read: construct it, call AbortOnAppExit with the thread that runs ThreadProc
    /// if wanted, then start that thread.
    /// </summary>
    public class SDOReadThread
    {
        #region private variables
        /// <summary>
        /// Set by the receive handler when a block is complete; it is also the lock object that
        /// guards packetsReceived between the CAN receive side and this thread.
        /// </summary>
        private AutoResetEvent allPacketsReceived;
        /// <summary>
        /// Frames of the current block collected by CanInterface_PackageReceivedUnfiltered; the
        /// block loop replaces it with a fresh list after each wait.
        /// </summary>
        private List<ICanIncoming> packetsReceived;

        private SDOConfig sdoConfig;
        private ICanInterface canInterface;
        private string name;
        private ushort objectIndex;
        private byte subindex;

        private ControlsBase.MessageWindowInvoker messageWindow;
        private bool useBlockTransfer;
        private bool useBlockTransferFallback;

        /// <summary>
        /// Set by AbortOnAppExit; when present, ThreadProc calls Exited on the way out unless the
        /// thread was aborted.
        /// </summary>
        private ThreadAbortOnExit threadAbortOnExit;
        #endregion private variables

        #region private constants
        /// <summary>
        /// Passed to DoSegmentedUpload to mean the server gave no size, which skips the length
        /// check there.
        /// </summary>
        private const int NoSizeIndicated = -1;
        #endregion private constants

        #region public events
        /// <summary>
        /// Static, so one subscriber hears the saves of every read instance.
        /// </summary>
        private static event EventHandler<ByteArrayEventArgs> saveData;
        /// <summary>
        /// Event that is fired when data should be saved to flie
        /// </summary>
        public static event EventHandler<ByteArrayEventArgs> SaveData
        {
            add
            {
                // Adding a handler that is already subscribed is ignored, so repeated
                // subscriptions do not make it fire twice for one save.
                if (saveData == null || !saveData.GetInvocationList().Contains(value))
                {
                    saveData += value;
                }
            }
            remove
            {
                saveData -= value;
            }
        }
        #endregion public events

        #region public types
        /// <summary>
        /// Save set to Function makes a successful segmented read, or a block read with no typed
        /// value, raise SaveData.
        /// </summary>
        public enum SaveToFile
        {
            None,
            Function
        }
        #endregion public types

        #region public fields
        /// <summary>
        /// Chooses how an expedited or block answer is decoded to a number; Bytes, or any type the
        /// switches do not handle, leaves the value null.
        /// </summary>
        public EndianHelpers.DataType DataType { get; set; }
        public Boolean DisplayASCII = false;
        public SaveToFile Save = SaveToFile.None;
        /// <summary>
        /// Empty until a read succeeds; afterwards it holds only the valid data bytes.
        /// </summary>
        public Byte[] ReceivedData = new Byte[0];
        #endregion public fields

        public SDOReadThread(SDOConfig sdoConfig, ICanInterface canInterface, string name, ushort objectIndex, byte subindex, ControlsBase.IMessageWindow messageWindow, bool useBlockTransfer, bool useBlockTransferFallback)
        {
            this.sdoConfig = (SDOConfig)sdoConfig.Clone();
            this.canInterface = canInterface;
            this.name = name;
            this.objectIndex = objectIndex;
            this.subindex = subindex;
            this.messageWindow = new ControlsBase.MessageWindowInvoker(messageWindow);
            this.useBlockTransfer = useBlockTransfer;
            this.useBlockTransferFallback = useBlockTransferFallback;
        }

        /// <summary>
        /// Returns the bytes as one string with "0x" in front and spaces removed; with reverse the
        /// last byte comes first, so a little-endian value reads most significant byte first.
        /// </summary>
        public string FormatReceivedData(Byte[] data, bool reverse = true)
        {
            Byte[] data2 = (Byte[])data.Clone();
            Array.Reverse(data2, 0, data2.Length);
            return "0x" + ControlsBase.StringToBinary.ToString(reverse ? data2 : data).Replace(" ", ""); ;
        }

        /// <summary>
        /// Entry point for the worker thread. Exceptions other than ThreadAbortException and
        /// BlockTransferInitFailedException leave the method after the finally block has run.
        /// </summary>
        public void ThreadProc()
        {
            try
            {
                if (this.useBlockTransfer)
                {
                    try
                    {
                        this.TransferInBlockMode();
                    }
                    catch (BlockTransferInitFailedException)
                    {
                        // Without the fallback, a failed block start ends the read with
                        // ReceivedData still empty and no further message from this method.
                        if (this.useBlockTransferFallback)
                        {
                            this.TransferExpeditedOrSegmented();
                        }
                    }
                }
                else
                {
                    this.TransferExpeditedOrSegmented();
                }
            }
            catch (ThreadAbortException)
            {
                // An abort ends the read quietly; clearing the field keeps the finally block from
                // calling Exited.
                this.threadAbortOnExit = null;
            }
            finally
            {
                if (this.threadAbortOnExit != null) this.threadAbortOnExit.Exited();
            }
        }

        private void TransferExpeditedOrSegmented()
        {
            string messageString = string.Format(RM.GetString("msg.sdoRead"), name);
            // The index goes out little-endian in bytes 1-2, e.g. 0x2001 gives low 0x01 and high
            // 0x20.
            byte low = (byte)(objectIndex & (ushort)0xff);
            byte high = (byte)((objectIndex & (ushort)0xff00) >> 8);
            // Command 0x40 initiates an upload; bytes 4-7 stay zero because the request carries no
            // data.
            CanOutgoing upload = new CanOutgoing(messageString, (ushort)(1536 + sdoConfig.NodeNumber),
                     new byte[8] { 0x40, low, high, subindex, 0x00, 0x00, 0x00, 0x00 }); // request mem object value
            SDOWaitInitUplResponse initResponse = new SDOWaitInitUplResponse(this.canInterface, sdoConfig.NodeNumber, objectIndex, subindex);
            this.canInterface.Send(upload);

            if (!initResponse.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow)) return;
            // The e (expedited) and s (size indicated) bits of the answer choose the path. Only
            // segmented-with-size and expedited-with-size are carried out; the other two
            // combinations show a message box and end the read.
            if (!initResponse.e && !initResponse.s)
            {
                MessageBox.Show(RM.GetString("mb.normalTransfer"));
                return;
            }
            else if (!initResponse.e && initResponse.s)
            {
                int size = 0;
                // The size is the little-endian 32-bit value in bytes 4-7, e.g. 00 01 00 00 gives
                // 256.
                for (int i = 0; i < 4; i++) size |= initResponse.Package.Data[4 + i] << (i * 8);
                Byte[] data;
                if (DoSegmentedUpload(messageString, size, out data, this.DisplayASCII))
                {
                    this.ReceivedData = data;
                    if (this.Save == SaveToFile.Function) // save to file if requested
                    {
                        OnSaveData(this, data);
                    }
                    if (this.DisplayASCII)
                    { // print to command window if requested
                        messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.returnedBytes"),
                                this.ReceivedData.Length, this.FormatReceivedData(this.ReceivedData, this.DataType != EndianHelpers.DataType.Bytes),
                                ControlsBase.StringToBinary.ToASCII(this.ReceivedData), BitConverter.ToInt32(initResponse.Package.Data, 4)));
                    }
                }
            }
            else if (initResponse.e && !initResponse.s)
            {
                MessageBox.Show(RM.GetString("mb.expeditedTransfer"));
                return;
            }
            else
            {
                // Bits 2-3 give how many of the four data bytes are unused, e.g. command byte 0x4B
                // gives n = 2 and so 2 valid bytes.
                int bytes = 4 - ((initResponse.Package.Data[0] >> 2) & 3);
                ReceivedData = new Byte[bytes];
                for (int i = 0; i < bytes; i++) ReceivedData[i] = initResponse.Package.Data[4 + i];
                Object value = null;

                // Decoding reads byte 4 onward of the frame itself rather than ReceivedData, so
                // four bytes are always there to read even when fewer are valid.
                switch (DataType)
                {
                    case EndianHelpers.DataType.SByte:
                        value = (int)(sbyte)initResponse.Package.Data[4];
                        break;
                    case EndianHelpers.DataType.Int16:
                        value = BitConverter.ToInt16(initResponse.Package.Data, 4);
                        break;
                    case EndianHelpers.DataType.Int24:
                        value = BitConverter.ToInt32(initResponse.Package.Data, 4);
                        break;
                    case EndianHelpers.DataType.Byte:
                        value = (int)initResponse.Package.Data[4];
                        break;
                    case EndianHelpers.DataType.UInt16:
                        value = BitConverter.ToUInt16(initResponse.Package.Data, 4);
                        break;
                    case EndianHelpers.DataType.UInt24:
                        value = BitConverter.ToUInt32(initResponse.Package.Data, 4);
                        break;
                }

                // Only raw bytes shown as text keep their received order. Every other case prints
                // them reversed and replaces CR and LF in the text column, so the output stays on
                // one line.
                if (DataType == EndianHelpers.DataType.Bytes && DisplayASCII)
                {
                    this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.returnedBytes"), bytes,
                        FormatReceivedData(ReceivedData, false), ControlsBase.StringToBinary.ToASCII(ReceivedData), value));

                }
                else
                {
                    this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.returnedBytes"), bytes,
                        FormatReceivedData(ReceivedData, true), ControlsBase.StringToBinary.ToASCII(ReceivedData).Replace('\r', 'Û').Replace('\n', 'Û'), value));
                }
            }
        }

        /// <summary>
        /// Block upload: initiate with the configured block size, start, then repeat wait, collect
        /// and acknowledge until a segment carries the last-segment flag; then read the end frame,
        /// check the CRC if the server supports one, and confirm the end. Only a missing answer to
        /// the initiation throws BlockTransferInitFailedException; later failures send an abort and
        /// return with ReceivedData unchanged.
        /// </summary>
        private void TransferInBlockMode()
        {
            string messageString = string.Format(RM.GetString("msg.sdoBlockRead"), this.name);
            byte low = (byte)(this.objectIndex & (ushort)0xff);
            byte high = (byte)((this.objectIndex & (ushort)0xff00) >> 8);
            List<byte> data = new List<byte>();

            // 0xa4 requests a block upload with CRC support; byte 4 is the number of segments per
            // block the client accepts.
            CanOutgoing upload = new CanOutgoing(messageString, (ushort)(1536 + this.sdoConfig.NodeNumber),
                new byte[8] { 0xa4, low, high, this.subindex, (byte)this.sdoConfig.SdoBlockTransferSize, 0x00, 0x00, 0x00 }); // request mem object value
            SDOWaitInitBlockUploadResponse initResponse = new SDOWaitInitBlockUploadResponse(this.canInterface, this.sdoConfig.NodeNumber, this.objectIndex, this.subindex);
            this.canInterface.Send(upload);

            if (!initResponse.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow))
            {
                SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                throw new BlockTransferInitFailedException();
            }
            CanOpenProtocol.SdoUpload.InitiateBlockUploadResponse successfulInitResponse = CanOpenProtocol.SdoUpload.InitiateBlockUploadResponse.MakeLoose(initResponse.Package);
            // 0xa7 tells the server to start sending the first block.
            upload = new CanOutgoing("start block upload", (ushort)(1536 + this.sdoConfig.NodeNumber), new byte[8] { 0xa7, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

            int lastPacketI = 0;
            bool transfer_complete = false;
            this.allPacketsReceived = new AutoResetEvent(false);
            this.packetsReceived = new List<ICanIncoming>();
            // Block segments carry no command specifier, so they are read from all incoming frames
            // instead of a waiter that matches on protocol fields; this starts before the start
            // request is sent so a first block that comes at once is kept.
            this.canInterface.PackageReceivedUnfiltered += CanInterface_PackageReceivedUnfiltered;
            this.canInterface.Send(upload);
            // Time of the last block that brought usable segments. Since each wait itself lasts
            // the timeout, the check below usually gives up after a single empty wait.
            DateTime timeout = DateTime.Now;
            SDOWaitBlockUploadFinishedResponse respone = null;
            do
            {
                this.allPacketsReceived.WaitOne(this.sdoConfig.Timeout);
                // The list is swapped after each wait under the lock the receive thread adds under,
                // so frames that come meanwhile, e.g. the next block right after the
                // acknowledgement, go into the next list; frames of the last block that were not
                // acknowledged are dropped and the server resends them.
                List<ICanIncoming> packetsReceived;
                lock (this.allPacketsReceived)
                {
                    packetsReceived = this.packetsReceived;
                    this.packetsReceived = new List<ICanIncoming>();
                }
                // Counts segments whose sequence numbers run 1, 2, 3 and so on without a gap, e.g.
                // sequences 1, 2, 4 give 2. Only those two are kept and acknowledged, so the
                // server repeats from 3.
                int max_seq = 0;
                foreach (ICanIncoming p in packetsReceived)
                {
                    if ((p.Data[0] & 0x7f) == max_seq + 1)
                    {
                        max_seq++;
                    }
                    else
                    {
                        break;
                    }
                }
                packetsReceived = packetsReceived.Take(max_seq).ToList();
                if (packetsReceived.Any())
                {
                    // Byte 0 of a segment is its sequence and flag byte; the other seven bytes are
                    // appended as data.
                    data.AddRange(packetsReceived.SelectMany(p => p.Data.Skip(1)));
                    lastPacketI = packetsReceived.Count;
                    // Bit 7 marks the last segment of the whole upload.
                    if ((packetsReceived.Last().Data[0] & 0x80) > 0)
                    {
                        transfer_complete = true;
                    }
                }

                // if packets has been received, reset timeout counter
                if (packetsReceived.Count > 0)
                {
                    timeout = DateTime.Now;
                }

                // if no messages have been received anymore: abort
                if ((DateTime.Now - timeout).TotalMilliseconds > this.sdoConfig.Timeout)
                {
                    SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name) + "no packets received", (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                    return;
                }

                // send confirm message
                CanOutgoing confirmMessage = new CanOutgoing(messageString, (ushort)(1536 + this.sdoConfig.NodeNumber), 
                    new byte[8] { 0xa2, (byte)max_seq /* ackseq */, (byte)this.sdoConfig.SdoBlockTransferSize /* blksize */, 0x00, 0x00, 0x00, 0x00, 0x00 });
                // The end frame waiter listens before the last block is confirmed, so an end frame
                // that comes at once is not missed.
                if (transfer_complete) respone = new SDOWaitBlockUploadFinishedResponse(this.canInterface, this.sdoConfig.NodeNumber);
                this.canInterface.Send(confirmMessage);
            }
            while (!transfer_complete);

            // The handler is detached before the event is disposed, so the receive side no longer
            // sets it.
            this.canInterface.PackageReceivedUnfiltered -= CanInterface_PackageReceivedUnfiltered;
            this.allPacketsReceived.Dispose();

            if (!respone.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow))
            {
                SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name), (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                return;
            }
            ICanIncoming blockUploadFinishedResponseInc2 = respone.Package;

            // Bits 2-4 of the end frame give the bytes of the last segment that hold no data; they
            // are cut from the collected data.
            int notValidBytes = (blockUploadFinishedResponseInc2.Data[0] >> 2) & 7;
            // E.g. 10 segments give 70 collected bytes; with 4 unused the data is 66 bytes. A
            // negative result is clamped to 0.
            int countData = data.Count - notValidBytes;
            if (countData < 0) countData = 0;

            // SC is the server's CRC-support flag from its initiation answer; without it no CRC is
            // checked.
            if (successfulInitResponse.SC)
            {
                // Check CRC
                ushort actualCRC = Crc.CalcCrc16(data.Take(countData).ToArray(), 0, 0x1021);
                // The server's CRC sits little-endian in bytes 1-2 of the end frame.
                ushort expectedCRC = EndianHelpers.GetUInt16LittleEndian(blockUploadFinishedResponseInc2.Data, 1);
                if (actualCRC != expectedCRC)
                {
                    SdoError.SendAbort(this.canInterface, SdoErrorEnum.GeneralError, string.Format(RM.GetString("msg.sdoAbort"), this.name) + "CRC error", (ushort)(1536 + this.sdoConfig.NodeNumber), this.objectIndex, this.subindex);
                    return;
                }
            }

            // 0xa1 ends the block upload from the client side; it is sent only after the CRC
            // check, if any, has passed.
            CanOutgoing blockUploadFinished = new CanOutgoing(messageString, (ushort)(1536 + this.sdoConfig.NodeNumber),
                new byte[8] { 0xa1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }); // finish block upload
            this.canInterface.Send(blockUploadFinished);

            ReceivedData = data.Take(countData).ToArray();

            bool displayedData = false;
            Object value = null;

            // Typed values are read from the start of the data. The 32-bit reads, which serve the
            // 24-bit types too, take the segment bytes with the last segment's unused ones behind
            // them, as the expedited path reads its frame, so a 3-byte answer does not throw; for
            // the shorter types a shorter answer than the type needs would throw here.
            switch (DataType)
            {
                case EndianHelpers.DataType.SByte:
                    value = (int)(sbyte)ReceivedData[0];
                    displayedData = true;
                    break;
                case EndianHelpers.DataType.Int16:
                    value = BitConverter.ToInt16(ReceivedData, 0);
                    displayedData = true;
                    break;
                case EndianHelpers.DataType.Int24:
                    value = BitConverter.ToInt32(data.ToArray(), 0);
                    displayedData = true;
                    break;
                case EndianHelpers.DataType.Byte:
                    value = (int)ReceivedData[0];
                    displayedData = true;
                    break;
                case EndianHelpers.DataType.UInt16:
                    value = BitConverter.ToUInt16(ReceivedData, 0);
                    displayedData = true;
                    break;
                case EndianHelpers.DataType.UInt24:
                    value = BitConverter.ToUInt32(data.ToArray(), 0);
                    displayedData = true;
                    break;
            }

            // A typed value is printed on its own line of output; the data is then neither saved
            // nor shown as raw bytes, so only untyped block reads reach SaveData.
            if (displayedData)
            {
                this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.returnedBytes"), ReceivedData.Length, FormatReceivedData(ReceivedData, true),
                    ControlsBase.StringToBinary.ToASCII(ReceivedData), value));
            }
            else
            {
                if (this.Save == SaveToFile.Function) // save to file if requested
                {
                    OnSaveData(this, ReceivedData);
                }
                if (this.DisplayASCII) // print to command window if requested
                {
                    this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.returnedBytes"), ReceivedData.Length, FormatReceivedData(ReceivedData, true),
                        ControlsBase.StringToBinary.ToASCII(ReceivedData), BitConverter.ToInt32(initResponse.Package.Data, 4)));
                }
            }
        }

        /// <summary>
        /// Handles each batch of received frames and keeps only 8-byte frames from the node's SDO
        /// answer COB-ID. It sets the event once a frame carries the last-segment flag or the list
        /// reaches the block size, and drops the rest of that batch.
        /// </summary>
        private void CanInterface_PackageReceivedUnfiltered(ICanIncoming[] incoming)
        {
            foreach (ICanIncoming package in incoming.Where(i => i.COBID == 0x580 + this.sdoConfig.NodeNumber).Where(i => i.Data.Length == 8))
            {
                lock (this.allPacketsReceived)
                {
                    this.packetsReceived.Add(package);
                    if ((package.Data[0] & 0x80) > 0 || this.packetsReceived.Count >= this.sdoConfig.SdoBlockTransferSize)
                    {
                        this.allPacketsReceived.Set();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before ThreadProc ends, or Exited is never reported.
        /// </summary>
        public void AbortOnAppExit(Thread thread)
        {
            this.threadAbortOnExit = new ThreadAbortOnExit(thread);
        }

        /// <summary>
        /// Requests segments one at a time with an alternating toggle and appends each answer's
        /// data until a segment says no more are pending. Returns false only on a timeout. A length
        /// that differs from indicatedSize is printed, but the method still returns true with the
        /// data.
        /// </summary>
        private bool DoSegmentedUpload(string messageString, int indicatedSize, out Byte[] receivedData, Boolean displayASCII)
        {
            receivedData = new Byte[0];
            ArrayList rec_buffer = new System.Collections.ArrayList();
            bool state = false;
            int segNr = 0;

            DateTime _startTime = DateTime.Now;

            while (true)
            {
                SDOSegmentUploadeResponse segResponse = new SDOSegmentUploadeResponse(this.canInterface, sdoConfig.NodeNumber, objectIndex, subindex, state);
                CanOutgoing upload_req = new CanOutgoing(string.Format(RM.GetString("msg.segment"), messageString, segNr), (ushort)(1536 + sdoConfig.NodeNumber),
                    new byte[8] { (byte)(state ? 0x70 : 0x60), 0, 0, 0, 0, 0, 0, 0 });
                // The waiter above was built with the toggle of this request, so the flip has to
                // come after it.
                state = !state;
                this.canInterface.Send(upload_req);
                if (!segResponse.Wait(this.sdoConfig.Timeout, messageString, this.messageWindow)) return false;
                rec_buffer.AddRange(segResponse.Data);
                if (!segResponse.SegmentsPending) break;
                segNr++;
            }

            receivedData = (Byte[])rec_buffer.ToArray(typeof(Byte));
            if (indicatedSize != SDOReadThread.NoSizeIndicated && indicatedSize != receivedData.Length)
            {
                this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.wrongReceivedCnt"), indicatedSize, receivedData.Length));
            }
            else
            {
                if (displayASCII)
                {
                    string output = string.Empty;
                    foreach (byte b in receivedData) output += ((char)b).ToString();
                    this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.bytesReceived"), receivedData.Length, output));
                }
                else
                {
                    // Time since the first segment request, printed in whole milliseconds.
                    TimeSpan timeTransmitted = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                    this.messageWindow.Print(messageString, -1, -1, string.Format(RM.GetString("msg.bytesReceivedIn"), receivedData.Length, Convert.ToInt32(timeTransmitted.TotalMilliseconds)));
                }
            }
            return true;
        }

        protected static void OnSaveData(object sender, byte[] data)
        {
            EventHelpers<ByteArrayEventArgs>.SignalEvent(saveData, sender, new ByteArrayEventArgs(data));
        }
    }
}
