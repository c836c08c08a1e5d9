/*
 * Turns bytes pushed in by callers into typed protocol packets on a background thread, and
 * switches to raw block delivery when a directory or file read response announces a data stream.
 * Push appends to a shared buffer under bufferLocker and signals an AutoResetEvent. InterpretProc
 * wakes, calls TryToInterpretPacket to cut frames that start with 0xAF 0xFE and are looked up by
 * telegram ID and version in a static table, checks the CRC, and raises PacketReceived. After a
 * read response, parsing pauses and HandleStreamBuffer hands out StreamBlockSize chunks until the
 * announced size is reached. A 500 ms timer, restarted by each Push, aborts a stream that stalls.
 */
using L = QuanoTia;
using QuanoTia.Common;
using QuanoTia.V02;
using QuanoTia.V03;
using QuanoTia.V04;
using SelveRel.Tools.EventHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace QuanoTia
{
    /// <summary>
    /// The constructor starts the interpret thread at once, so a new instance consumes pushed bytes
    /// immediately; only Dispose ends that thread.
    /// </summary>
    public class PacketFactory : IDisposable
    {
        /// <summary>
        /// Fixes the generic table entry to ValbeVanPacket; length is the frame size counted from
        /// the version byte, leaving out the two preamble bytes.
        /// </summary>
        public class PacketInfo : PacketInfo<ValbeVanPacket>
        {
            public PacketInfo(int length, Type packetType) : base(length, packetType)
            { }
        }

        /// <summary>
        /// TryToInterpretPacket waits for MinimumPacketSize + 2 = 7 buffered bytes before it reads
        /// the version and telegram ID.
        /// </summary>
        private const int MinimumPacketSize = 5;
        private readonly object bufferLocker = new object();
        /// <summary>
        /// Holds received bytes not yet consumed. Push writes it, the interpret thread trims it and
        /// the stream timeout clears it, each under bufferLocker.
        /// </summary>
        private readonly List<byte> buffer;
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne; the 10 ms wait timeout also makes the loop
        /// poll without a signal.
        /// </summary>
        private readonly AutoResetEvent bufferFilledEvent = new AutoResetEvent(false);
        private Thread interpretThread;
        /// <summary>
        /// True means bytes are parsed as framed packets; false is stream mode, where the loop
        /// sends them to HandleStreamBuffer instead.
        /// </summary>
        private bool interpretThreadEnabled;
        /// <summary>
        /// Loop condition of InterpretProc, cleared only by Dispose.
        /// </summary>
        private bool interpretThreadRunning;
        /// <summary>
        /// Counts frames that failed the CRC check; it is only incremented.
        /// </summary>
        private int invalidPacketsReceived = 0;
        private bool isReadingStream;
        /// <summary>
        /// Announced size of the current stream, taken from the read response.
        /// </summary>
        private uint bytesInStream;
        /// <summary>
        /// Number of full StreamBlockSize chunks delivered so far; with bytesInStream it gives the
        /// bytes still expected.
        /// </summary>
        private int nrOfStreamPacketsSent;
        private readonly System.Timers.Timer streamTimeout;
        /// <summary>
        /// Set before Start and cleared before Stop, so an Elapsed callback already queued when the
        /// timer is stopped returns without acting.
        /// </summary>
        private bool isStreamTimeoutRunning;
        /// <summary>
        /// Keyed first by telegram ID (buffer byte 3), then by protocol version (buffer byte 2).
        /// </summary>
        private static Dictionary<byte, Dictionary<byte, PacketInfo>> packetTypes;

        public static int StreamBlockSize
        {
            get
            {
                return L.ControlCommunication.ObjectDataPacket.StreamBlockSize;
            }
        }

        /// <summary>
        /// Returns the live static table, not a copy, so changes made through it affect parsing in
        /// every instance.
        /// </summary>
        public static Dictionary<byte, Dictionary<byte, PacketInfo>> PacketTypes
        {
            get
            {
                return packetTypes;
            }
        }

        public event EventHandler<ValbeVanPacketEventArgs> PacketReceived;
        public event EventHandler<StringEventArgs> ErrorHappened;
        /// <summary>
        /// The three stream events go through EventHelpers.SignalEventAsync, while PacketReceived
        /// and ErrorHappened call their handlers directly on the raising thread.
        /// </summary>
        public event EventHandler<StreamDataEventArgs> StreamPacketFinished;
        public event EventHandler<SizeEventArgs> StreamStarting;
        public event EventHandler<Tools.ErrorEventArgs> StreamReadError;

        /// <summary>
        /// Each telegram ID maps to a table of the versions that accept it, all with one length and
        /// type. IDs 0x0B and 0x0C start at version 2, 0x28 and 0x29 at version 3, and 0x32 and
        /// 0x33 exist only in version 4. Dictionary.Add throws on a duplicate key, so registering
        /// an ID twice fails type initialization.
        /// </summary>
        static PacketFactory()
        {
            packetTypes = new Dictionary<byte, Dictionary<byte, PacketInfo>>();

            //SysaTixWrite-ACK
            var result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x01, result);
            result.Add(0x01, new PacketInfo(7, typeof(AcknowledgePacket)));
            result.Add(0x02, new PacketInfo(7, typeof(AcknowledgePacket)));
            result.Add(0x03, new PacketInfo(7, typeof(AcknowledgePacket)));
            result.Add(0x04, new PacketInfo(7, typeof(AcknowledgePacket)));

            //StartupFirmware
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x02, result);
            result.Add(0x01, new PacketInfo(20, typeof(StartupFirmwarePacket)));
            result.Add(0x02, new PacketInfo(20, typeof(StartupFirmwarePacket)));
            result.Add(0x03, new PacketInfo(20, typeof(StartupFirmwarePacket)));
            result.Add(0x04, new PacketInfo(20, typeof(StartupFirmwarePacket)));

            //Prüfdatenanforderung
            result = new Dictionary<Byte, PacketInfo>();
            // One version table object is registered under both 0x03 and 0x04, so adding a version
            // to it changes both IDs.
            packetTypes.Add(0x03, result);
            packetTypes.Add(0x04, result);
            result.Add(0x01, new PacketInfo(5, typeof(StartupRequest)));
            result.Add(0x02, new PacketInfo(5, typeof(StartupRequest)));
            result.Add(0x03, new PacketInfo(5, typeof(StartupRequest)));
            result.Add(0x04, new PacketInfo(5, typeof(StartupRequest)));

            //Firmware Update Datenpacket
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x05, result);
            result.Add(0x01, new PacketInfo(41, typeof(FirmwareUpdatePacket)));
            result.Add(0x02, new PacketInfo(41, typeof(FirmwareUpdatePacket)));
            result.Add(0x03, new PacketInfo(41, typeof(FirmwareUpdatePacket)));
            result.Add(0x04, new PacketInfo(41, typeof(FirmwareUpdatePacket)));

            //Firmware Update Control Packet
            result = new Dictionary<Byte, PacketInfo>();
            // As above, 0x06 and 0x07 share one version table object.
            packetTypes.Add(0x06, result);
            packetTypes.Add(0x07, result);
            result.Add(0x01, new PacketInfo(10, typeof(FirmwareUpdateControlPacket)));
            result.Add(0x02, new PacketInfo(10, typeof(FirmwareUpdateControlPacket)));
            result.Add(0x03, new PacketInfo(10, typeof(FirmwareUpdateControlPacket)));
            result.Add(0x04, new PacketInfo(10, typeof(FirmwareUpdateControlPacket)));

            //Read/Write Value
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x08, result);
            result.Add(0x01, new PacketInfo(13, typeof(ReadWriteValuePacket)));
            result.Add(0x02, new PacketInfo(13, typeof(ReadWriteValuePacket)));
            result.Add(0x03, new PacketInfo(13, typeof(ReadWriteValuePacket)));
            result.Add(0x04, new PacketInfo(13, typeof(ReadWriteValuePacket)));

            //Steuerung Kupplung
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x09, result);
            result.Add(0x01, new PacketInfo(11, typeof(ControlCanCouplerPacket)));
            result.Add(0x02, new PacketInfo(11, typeof(ControlCanCouplerPacket)));
            result.Add(0x03, new PacketInfo(11, typeof(ControlCanCouplerPacket)));
            result.Add(0x04, new PacketInfo(11, typeof(ControlCanCouplerPacket)));

            //SysaTixState
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x0A, result);
            result.Add(0x01, new PacketInfo(6, typeof(SysaTixStatePacket)));
            result.Add(0x02, new PacketInfo(6, typeof(SysaTixStatePacket)));
            result.Add(0x03, new PacketInfo(6, typeof(SysaTixStatePacket)));
            result.Add(0x04, new PacketInfo(6, typeof(SysaTixStatePacket)));

            //Real Time Clock
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x0D, result);
            result.Add(0x01, new PacketInfo(13, typeof(RealTimeClockPacket)));
            result.Add(0x02, new PacketInfo(13, typeof(RealTimeClockPacket)));
            result.Add(0x03, new PacketInfo(13, typeof(RealTimeClockPacket)));
            result.Add(0x04, new PacketInfo(13, typeof(RealTimeClockPacket)));

            //CAN20a
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x14, result);
            result.Add(0x01, new PacketInfo(17, typeof(Can20aDataPacket)));
            result.Add(0x02, new PacketInfo(17, typeof(Can20aDataPacket)));
            result.Add(0x03, new PacketInfo(17, typeof(Can20aDataPacket)));
            result.Add(0x04, new PacketInfo(17, typeof(Can20aDataPacket)));

            //CAN20b
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x15, result);
            result.Add(0x01, new PacketInfo(19, typeof(Can20bDataPacket)));
            result.Add(0x02, new PacketInfo(19, typeof(Can20bDataPacket)));
            result.Add(0x03, new PacketInfo(19, typeof(Can20bDataPacket)));
            result.Add(0x04, new PacketInfo(19, typeof(Can20bDataPacket)));

            //SDO Request with Control V02
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x0B, result);
            result.Add(0x02, new PacketInfo(39, typeof(SdoRequestControlPacket)));
            result.Add(0x03, new PacketInfo(39, typeof(SdoRequestControlPacket)));
            result.Add(0x04, new PacketInfo(39, typeof(SdoRequestControlPacket)));

            //SDO Request with State V02
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x0C, result);
            result.Add(0x02, new PacketInfo(20, typeof(SdoRequestStatusPacket)));
            result.Add(0x03, new PacketInfo(20, typeof(SdoRequestStatusPacket)));
            result.Add(0x04, new PacketInfo(20, typeof(SdoRequestStatusPacket)));

            //Coupler State
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x1E, result);
            result.Add(0x01, new PacketInfo(45, typeof(CouplerStatePacket)));
            result.Add(0x02, new PacketInfo(45, typeof(CouplerStatePacket)));
            result.Add(0x03, new PacketInfo(45, typeof(CouplerStatePacket)));
            result.Add(0x04, new PacketInfo(45, typeof(CouplerStatePacket)));

            //SysaTixSidState V03
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x28, result);
            result.Add(0x03, new PacketInfo(10, typeof(SysaTixSidStatePacket)));
            result.Add(0x04, new PacketInfo(10, typeof(SysaTixSidStatePacket)));

            //SidState V03
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x29, result);
            result.Add(0x03, new PacketInfo(49, typeof(SidStatePacket)));
            result.Add(0x04, new PacketInfo(49, typeof(SidStatePacket)));

            //File Transfer Request
            result = new Dictionary<Byte, PacketInfo>();
            // At 266 bytes this is the longest frame; with the preamble it consumes 268 buffered
            // bytes.
            packetTypes.Add(0x32, result);
            result.Add(0x04, new PacketInfo(266, typeof(FileTransferRequestPacket)));

            //File Transfer Response
            result = new Dictionary<Byte, PacketInfo>();
            packetTypes.Add(0x33, result);
            result.Add(0x04, new PacketInfo(14, typeof(FileTransferResponsePacket)));
        }

        /// <summary>
        /// threadNameAdd only makes the thread name distinct. The buffer starts with capacity 5000
        /// and grows as needed. The timer is created stopped and runs only while a stream is read.
        /// </summary>
        public PacketFactory(String threadNameAdd)
        {
            buffer = new List<byte>(5000);
            interpretThreadEnabled = true;
            interpretThreadRunning = true;
            ThreadStart threadFunc = new ThreadStart(InterpretProc);
            interpretThread = new Thread(threadFunc)
            {
                IsBackground = true,
                Name = "ValbeVanService PacketFactory InterpretThread " + threadNameAdd,
                Priority = ThreadPriority.AboveNormal
            };
            interpretThread.Start();

            streamTimeout = new System.Timers.Timer(500);
            streamTimeout.Elapsed += StreamTimeout_Elapsed;
        }

        public bool IsReadingStream
        {
            get
            {
                return isReadingStream;
            }
        }

        /// <summary>
        /// Read without bufferLocker, so the count may already be stale when used.
        /// </summary>
        public Int32 BufferFillCount
        {
            get
            {
                return buffer.Count;
            }
        }

        public void Push(Byte data)
        {
            lock (bufferLocker)
            { buffer.Add(data); }
            bufferFilledEvent.Set();
            // While a stream is read, each Push restarts the 500 ms timeout, so a stream is
            // aborted only after 500 ms with no Push at all, not for being slow overall.
            if (isReadingStream)
            {
                StopStreamTimeout();
                StartStreamTimeout();
            }
        }

        public void Push(IEnumerable<Byte> bytes)
        {
            // The whole sequence is enumerated and appended under one lock, so the interpret
            // thread never sees part of it.
            lock (bufferLocker)
            { buffer.AddRange(bytes); }
            bufferFilledEvent.Set();
            if (isReadingStream)
            {
                StopStreamTimeout();
                StartStreamTimeout();
            }
        }

        /// <summary>
        /// Runs on the interpret thread in stream mode. Example with a block size of 256 and a
        /// stream of 600 bytes: two passes deliver 256 bytes each, the third delivers the last 88
        /// once they are buffered and ends stream mode.
        /// </summary>
        private void HandleStreamBuffer()
        {
            StreamDataEventArgs args = null;
            Int32 myStreamBlockSize = 0;
            // Computed before the lock from fields only the interpret thread changes while a
            // stream is running.
            Int32 remainingBytesToSend = (Int32)bytesInStream - nrOfStreamPacketsSent * StreamBlockSize;

            lock (bufferLocker)
            {
                if (buffer.Count >= StreamBlockSize &&
                    remainingBytesToSend >= StreamBlockSize)
                {
                    // A full block is due: enough bytes are buffered and at least a block is still
                    // expected.
                    myStreamBlockSize = StreamBlockSize;
                    ++nrOfStreamPacketsSent;
                }
                else if (buffer.Count >= remainingBytesToSend)
                {
                    // Last, possibly short, chunk; ending stream mode here lets leftover bytes be
                    // parsed as packets again. When the size is an exact multiple of
                    // StreamBlockSize, the remaining count is 0 after the last full block, so this
                    // branch ends the stream on the next pass without raising an event; a stream
                    // of size 0 ends the same way.
                    myStreamBlockSize = remainingBytesToSend;
                    interpretThreadEnabled = true;
                    isReadingStream = false;
                    nrOfStreamPacketsSent = 0;
                    StopStreamTimeout();
                }

                if (myStreamBlockSize > 0)
                {
                    // The bytes are copied into a new array before removal, so the event data is
                    // separate from the buffer.
                    byte[] data = buffer.Take(myStreamBlockSize).ToArray();
                    args = new StreamDataEventArgs(data);
                    buffer.RemoveRange(0, myStreamBlockSize);
                }
            }

            if (args == null) return;

            // Wakes the interpret thread at once, so another full block, or after the stream ends
            // any packet bytes already buffered, is handled without waiting for a Push or the 10
            // ms poll.
            bufferFilledEvent.Set();
            try
            {
                // Raised through the same ordered queue as StreamStarting, so the start of a
                // stream always reaches the handlers before its data. Handler exceptions are
                // swallowed so they cannot end stream handling.
                OnStreamPacketFinished(args.Data);
            }
            catch (Exception)
            {}
        }

        private void StartStreamTimeout()
        {
            isStreamTimeoutRunning = true;
            streamTimeout.Start();
        }

        private void StopStreamTimeout()
        {
            isStreamTimeoutRunning = false;
            streamTimeout.Stop();
        }

        /// <summary>
        /// Runs on a timer thread, separate from the interpret thread.
        /// </summary>
        private void StreamTimeout_Elapsed(Object sender, ElapsedEventArgs e)
        {
            if (!isStreamTimeoutRunning) return;

            StopStreamTimeout();
            if (!isReadingStream) return;

            Int32 remainingBytesToSend =
                (Int32)bytesInStream - nrOfStreamPacketsSent * StreamBlockSize;

            // If the rest of the stream is already buffered, the interpret thread will finish it,
            // so no error is raised.
            if (buffer.Count >= remainingBytesToSend) return;

            // Drops every buffered byte including the partial stream, returns to packet mode and
            // reports through ErrorHappened and StreamReadError with code 1. nrOfStreamPacketsSent
            // is reset only when the next stream starts.
            lock (bufferLocker)
            {
                isReadingStream = false;
                interpretThreadEnabled = true;
                buffer.Clear();
                OnErrorHappened("stream timeout");
                OnStreamReadError(1);
            }
        }

        /// <summary>
        /// The inner do-while keeps parsing while frames come out, so one wake-up drains every
        /// complete frame. It stops on the first null result, on a CRC failure, or when a read
        /// response switches to stream mode.
        /// </summary>
        private void InterpretProc()
        {
            Boolean packetFound = false;
            while (interpretThreadRunning)
            {
                // Every exception, including one thrown by a PacketReceived handler, is caught so
                // the loop keeps running; it only ends the drain pass for that wake-up.
                try
                {
                    bufferFilledEvent.WaitOne(10);
                    if (interpretThreadEnabled)
                    {
                        ValbeVanPacket newPacket = null;
                        do
                        {
                            packetFound = false;
                            lock (bufferLocker)
                            {
                                // The lock covers parsing only, so handlers below run without
                                // holding it.
                                newPacket = TryToInterpretPacket(this, buffer);
                            }
                            if (newPacket != null)
                            {
                                // CAN data telegrams 0x14 and 0x15, and packets without
                                // IHaveCheckSum, skip the check; the CRC covers all raw bytes but
                                // the last two.
                                if (newPacket.Header.TelegramType != 0x14 &&
                                    newPacket.Header.TelegramType != 0x15 &&
                                    newPacket as IHaveCheckSum != null)
                                {
                                    if (Crc.CalcCrc16(newPacket.RawData, newPacket.RawData.Length - 2) !=
                                        (newPacket as IHaveCheckSum).CheckSum)
                                    {
                                        OnErrorHappened("PacketFactory: invalid checksum!");
                                        invalidPacketsReceived++;
                                        // The frame is already removed from the buffer, so break
                                        // only ends this drain pass and the next wake-up goes on
                                        // with the bytes after it.
                                        break;
                                    }
                                }

                                if (newPacket.Header.TelegramType == 0x33) //File transfer response
                                {
                                    FileTransferResponsePacket ftresp =
                                        newPacket as FileTransferResponsePacket;
                                    if (ftresp.RequestType == FileTransfer.RequestTypeEnum.DirRead ||
                                        ftresp.RequestType == FileTransfer.RequestTypeEnum.FileRead)
                                    {
                                        // Clearing interpretThreadEnabled ends the drain loop, so
                                        // every byte after this frame goes to HandleStreamBuffer
                                        // as stream data. Stream state is set before
                                        // OnStreamStarting and the timeout start, and the response
                                        // itself is still raised through PacketReceived
                                        // afterwards.
                                        interpretThreadEnabled = false;
                                        isReadingStream = true;
                                        bytesInStream = ftresp.Size;
                                        nrOfStreamPacketsSent = 0;
                                        OnStreamStarting((Int32)bytesInStream);
                                        StartStreamTimeout();
                                    }
                                }
                                OnPacketReceived(newPacket);
                                packetFound = true;
                            }
                        }
                        while (packetFound && interpretThreadEnabled);
                    }
                    else
                    {
                        HandleStreamBuffer();
                    }
                }
                catch (ThreadInterruptedException)
                { }
                catch (ThreadAbortException)
                { }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Mutates the list, so the caller must hold its lock. Returns null both when more bytes
        /// are needed and when a byte was dropped, and drops at most one byte beyond leading
        /// garbage per call, so resynchronizing takes several calls.
        /// </summary>
        public static ValbeVanPacket TryToInterpretPacket(PacketFactory instance,
            List<byte> buffer)
        {
            // Skips to the first 0xAF; a buffer without 0xAF ends up empty.
            while (buffer.Count > 0 && buffer[0] != 0xAF)
            {
                buffer.RemoveAt(0);
            }

            if (buffer.Count < MinimumPacketSize + 2)
            {   //Header(Preamble, Version, TelegramId) + Checksum(2 Bytes)
                return null;
            }

            // Check preamble (2nd byte).
            Byte preamble2ndByte = buffer[1];
            if (preamble2ndByte != 0xFE)
            {
                // Dropping only the leading 0xAF lets the next call scan from the following byte,
                // which may start a real frame.
                buffer.RemoveAt(0);
                return null;
            }
            Byte version = buffer[2];
            Byte telegramId = buffer[3];

            if (!packetTypes.ContainsKey(telegramId))
            {
                // An unknown telegram ID or version is treated as a false start in the same way.
                buffer.RemoveAt(0);
                return null;
            }
            if (!packetTypes[telegramId].ContainsKey(version))
            {
                buffer.RemoveAt(0);
                return null;
            }

            PacketInfo packetInfo;
            packetInfo = packetTypes[telegramId][version];

            // For an acknowledge frame (ID 0x01, length 7) the buffer needs 9 bytes: AF FE,
            // version, ID and five more.
            if (buffer.Count < packetInfo.Length + 2)
            {
                // wait for more bytes to arrive
                return null;
            }

            ValbeVanPacket result = packetInfo.CreatePacket();
            if (result == null)
            {
                buffer.RemoveAt(0);
                return null;
            }

            // Raw data starts at the version byte, so rawdata[0] is the version and rawdata[1] the
            // telegram ID.
            Byte[] rawdata = buffer.GetRange(2, packetInfo.Length).ToArray();

            result.Fill(rawdata);
            buffer.RemoveRange(0, packetInfo.Length + 2);
            // Each parsed frame overwrites this global version, including calls made outside any
            // instance.
            Constants.CurrentProtocolVersion = result.Header.Version;

            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing both flags and setting the event lets the loop exit at its next check; after a
        /// 100 ms join the thread is aborted if still alive, and the event is disposed only after
        /// that.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                streamTimeout.Dispose();
                interpretThreadEnabled = false;
                interpretThreadRunning = false;
                bufferFilledEvent.Set();
                interpretThread.Join(100);
                if (interpretThread.IsAlive)
                {
                    interpretThread.Abort();
                }
                bufferFilledEvent.Dispose();
            }
        }

        /// <summary>
        /// Handlers run synchronously on the interpret thread; an exception from one reaches the
        /// catch in InterpretProc.
        /// </summary>
        protected virtual void OnPacketReceived(ValbeVanPacket packet)
        {
            if (PacketReceived != null)
            {
                PacketReceived(this, new ValbeVanPacketEventArgs(packet));
            }
        }

        /// <summary>
        /// Raised from the interpret thread for a bad checksum and from the timer thread for a
        /// stream timeout.
        /// </summary>
        protected virtual void OnErrorHappened(String errorMessage)
        {
            if (ErrorHappened != null)
            {
                ErrorHappened(this, new StringEventArgs(errorMessage));
            }
        }

        protected virtual void OnStreamPacketFinished(byte[] data)
        {
            EventHelpers<StreamDataEventArgs>.SignalEventAsync(
                StreamPacketFinished, this,
                new StreamDataEventArgs(data));
        }

        protected virtual void OnStreamStarting(Int32 overallByteCount)
        {
            EventHelpers<SizeEventArgs>.SignalEventAsync(
                StreamStarting, this,
                new SizeEventArgs(overallByteCount));
        }

        /// <summary>
        /// The message is String.Empty and the second argument null, so only the code tells
        /// failures apart; the only code raised here is 1.
        /// </summary>
        protected virtual void OnStreamReadError(Int32 errorCode)
        {
            EventHelpers<Tools.ErrorEventArgs>.SignalEventAsync(
                StreamReadError, this,
                new Tools.ErrorEventArgs(String.Empty, null, errorCode));
        }
    }

    /// <summary>
    /// Stores the array it is given without copying it.
    /// </summary>
    public class StreamDataEventArgs : EventArgs
    {
        public StreamDataEventArgs(Byte[] data)
        {
            this.Data = data;
        }

        public Byte[] Data { get; private set; } = null;
    }

    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves Message null.
        /// </summary>
        public StringEventArgs()
        { }

        public StringEventArgs(String message) : this()
        {
            Message = message;
        }

        public String Message { get; private set; }
    }
}
