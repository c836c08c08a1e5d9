// Part of the USB-to-CAN gateway device stand-in (see Program.cs): the gateway's SDO client. On up
// to four channels (SdoRequestControl telegrams: drive label, directory, file name, device data,
// start download/upload, status, abort) it moves a file of the gateway's storage to an object of
// a CANopen node or back, with segmented or block transfer, honouring the timeout, retries and
// inhibit time set through ReadWriteValue index 0x10, and reports SdoRequestStatus telegrams.
// Transfers to the same node run one after the other.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuanoTia;
using QuanoTia.V02;
using Tools;
using Status = QuanoTia.V02.SdoRequestStatusPacket.StatusEnum;
using Command = QuanoTia.V02.SdoRequestControlPacket.ControlEnum;

namespace Usb2CanDevice
{
    internal class SdoMaster
    {
        private enum Phase
        {
            None,
            Waiting,
            DownloadInitiate,
            DownloadSegment,
            BlockDownloadInitiate,
            BlockDownloadBlock,
            BlockDownloadEnd,
            UploadInitiate,
            UploadSegment,
            BlockUploadInitiate,
            BlockUploadBlock,
            BlockUploadEnd,
        }

        private class Channel
        {
            public SdoChannelEnum Id;
            public string Label = string.Empty, Directory = string.Empty, File = string.Empty;
            public byte Controller, Node, SubIndex;
            public ushort Index;
            public bool Block, Upload, Overwrite;
            public Status Status = Status.Idle;
            public uint SdoError, Total, Done;

            public Phase Phase;
            public string Path;
            public byte[] Data;
            public readonly List<byte> Received = new List<byte>();
            public int Toggle, Offset, BlockStart, BlockSize, AckSeq, RetriesLeft;
            public bool SizeIndicated, Crc, LastSent;
            public byte[] LastFrame;
            public DateTime Deadline;
        }

        private const byte UploadBlockSize = 32;

        private readonly Dictionary<SdoChannelEnum, Channel> channels = new Dictionary<SdoChannelEnum, Channel>();
        private readonly Queue<KeyValuePair<Channel, byte[]>> outgoing = new Queue<KeyValuePair<Channel, byte[]>>();
        private readonly object locker = new object();
        private DateTime nextSend;

        // settings (ReadWriteValue index 0x10)
        public int MasterNode = 1;
        public int TimeoutMs = 1000;
        public int Retries = 2;
        public int InhibitMs;

        /// <summary>Puts a frame of the gateway on the bus; false when its controller cannot send.</summary>
        public Func<CanFrame, bool> Transmit;

        /// <summary>The folder of a drive label ("MMC"), or null when there is no such storage.</summary>
        public Func<string, string> Drive;

        /// <summary>Sends a status telegram to the service.</summary>
        public Action<SdoRequestStatusPacket> Report;

        public SdoMaster()
        {
            foreach (SdoChannelEnum id in new[] { SdoChannelEnum.Channel1, SdoChannelEnum.Channel2, SdoChannelEnum.Channel3, SdoChannelEnum.Channel4 })
                channels[id] = new Channel { Id = id };
        }

        public void Control(SdoRequestControlPacket request)
        {
            lock (locker)
            {
                Channel c;
                if (!channels.TryGetValue(request.SdoChannel, out c))
                    return;
                byte[] data = request.SdoData;
                switch (request.Control)
                {
                    case Command.SetDriveLabel:
                        c.Label = Text(data);
                        break;
                    case Command.SetDirectory:
                        c.Directory = Text(data);
                        break;
                    case Command.SetFilename:
                        c.File = Text(data);
                        break;
                    case Command.SetDeviceData:
                        c.Controller = data[0];
                        c.Node = data[1];
                        c.Index = EndianHelpers.GetUInt16LittleEndian(data, 2);
                        c.SubIndex = data[4];
                        c.Block = data[5] != 0;
                        break;
                    case Command.StartDownload:
                    case Command.StartUpload:
                        if (c.Phase != Phase.None)
                            break;
                        c.Upload = request.Control == Command.StartUpload;
                        c.Overwrite = c.Upload && (data[0] & 1) != 0;
                        Start(c);
                        break;
                    case Command.Abort:
                        if (c.Phase != Phase.None)
                        {
                            if (c.Phase != Phase.Waiting)
                                SendAbort(c, SdoAbort.General);
                            Finish(c, Status.AbortUser, 0);
                        }
                        break;
                    case Command.GetStatus:
                        Report(StatusOf(c));
                        break;
                }
            }
        }

        private static string Text(byte[] data)
        {
            return Encoding.ASCII.GetString(data.TakeWhile(b => b != 0).ToArray());
        }

        private SdoRequestStatusPacket StatusOf(Channel c)
        {
            return new SdoRequestStatusPacket
            {
                SdoChannel = c.Id,
                Status = c.Status,
                _SdoError = c.SdoError,
                CompleteData = c.Total,
                SubmittedData = c.Done,
            };
        }

        private void Start(Channel c)
        {
            c.SdoError = 0;
            c.Total = 0;
            c.Done = 0;
            string root = Drive(c.Label);
            Status? refused = null;
            if (root == null)
                refused = Status.AbortMissingDriveLabel;
            else if (c.Directory.Length == 0)
                refused = Status.AbortMissingDirectory;
            else if (c.File.Length == 0)
                refused = Status.AbortMissingFilename;
            else if (c.Controller > 1)
                refused = Status.AbortSetCanControllerMissing;
            else if (c.Node < 1 || c.Node > 127)
                refused = Status.AbortWrongNodeAddressDevice;
            else if (MasterNode < 1 || MasterNode > 127 || MasterNode == c.Node)
                refused = Status.AbortWrongNodeAddressMaster;
            else if (c.Index == 0)
                refused = Status.AbortWrongIndex;
            if (refused == null)
            {
                string directory = System.IO.Path.Combine(root, c.Directory.TrimStart('/', '\\'));
                c.Path = System.IO.Path.Combine(directory, c.File);
                if (!System.IO.Directory.Exists(directory))
                    refused = c.Upload ? Status.AbortCreateNotPossible : Status.AbortMissingDirectory;
                else if (!c.Upload && !System.IO.File.Exists(c.Path))
                    refused = Status.AbortFileMissing;
                else if (c.Upload && System.IO.File.Exists(c.Path) && !c.Overwrite)
                    refused = Status.AbortFileExists;
            }
            if (refused != null)
            {
                c.Status = refused.Value;
                return;
            }
            c.Status = c.Upload ? Status.UploadRunning : Status.DownloadRunning;
            if (!c.Upload)
            {
                c.Data = System.IO.File.ReadAllBytes(c.Path);
                c.Total = (uint)c.Data.Length;
            }
            c.Phase = Phase.Waiting;
            BeginWaiting();
        }

        /// <summary>Starts the waiting channels whose node has no transfer running.</summary>
        private void BeginWaiting()
        {
            foreach (Channel c in channels.Values.Where(c => c.Phase == Phase.Waiting).ToList())
            {
                if (channels.Values.Any(o => o != c && o.Node == c.Node && o.Phase != Phase.None && o.Phase != Phase.Waiting))
                    continue;
                var frame = new byte[8];
                SetMux(frame, c);
                c.Received.Clear();
                c.Offset = 0;
                c.Toggle = 0;
                if (c.Upload)
                {
                    if (c.Block)
                    {
                        frame[0] = 0xA4; // client CRC support
                        frame[4] = UploadBlockSize;
                        c.Phase = Phase.BlockUploadInitiate;
                    }
                    else
                    {
                        frame[0] = 0x40;
                        c.Phase = Phase.UploadInitiate;
                    }
                }
                else if (c.Block)
                {
                    frame[0] = 0xC6; // client CRC support, size indicated
                    EndianHelpers.SetUInt32LittleEndian(frame, 4, c.Total);
                    c.Phase = Phase.BlockDownloadInitiate;
                }
                else if (c.Data.Length > 0 && c.Data.Length <= 4)
                {
                    frame[0] = (byte)(0x23 | (4 - c.Data.Length) << 2);
                    Array.Copy(c.Data, 0, frame, 4, c.Data.Length);
                    c.Offset = c.Data.Length;
                    c.Phase = Phase.DownloadInitiate;
                }
                else
                {
                    frame[0] = 0x21;
                    EndianHelpers.SetUInt32LittleEndian(frame, 4, c.Total);
                    c.Phase = Phase.DownloadInitiate;
                }
                Request(c, frame);
            }
        }

        /// <summary>A frame the gateway's controller received.</summary>
        public void Receive(CanFrame frame)
        {
            if (frame.Extended || frame.Rtr || frame.Data.Length != 8 || frame.Id < 0x581 || frame.Id > 0x5FF)
                return;
            lock (locker)
            {
                Channel c = channels.Values.FirstOrDefault(o => o.Node == frame.Id - 0x580 && o.Phase > Phase.Waiting);
                if (c != null)
                    Answer(c, frame.Data);
            }
        }

        private void Answer(Channel c, byte[] d)
        {
            if (c.Phase == Phase.BlockUploadBlock)
            {
                BlockUploadSegment(c, d);
                return;
            }
            if (d[0] == 0x80)
            {
                Finish(c, Status.AbortSdoFailure, EndianHelpers.GetUInt32LittleEndian(d, 4));
                return;
            }
            int scs = d[0] >> 5;
            switch (c.Phase)
            {
                case Phase.DownloadInitiate:
                case Phase.DownloadSegment:
                    if ((c.Phase == Phase.DownloadInitiate && scs != 3) || (c.Phase == Phase.DownloadSegment && (scs != 1 || ((d[0] >> 4) & 1) != c.Toggle)))
                    {
                        Protocol(c);
                        return;
                    }
                    if (c.Phase == Phase.DownloadSegment)
                        c.Toggle ^= 1;
                    c.Done = (uint)c.Offset;
                    if (c.Offset >= c.Data.Length && (c.Phase == Phase.DownloadSegment || c.Data.Length <= 4 && c.Data.Length > 0))
                    {
                        Finish(c, Status.RequestFinished, 0);
                        return;
                    }
                    c.Phase = Phase.DownloadSegment;
                    int n = Math.Min(7, c.Data.Length - c.Offset);
                    bool last = c.Offset + n >= c.Data.Length;
                    var segment = new byte[8];
                    segment[0] = (byte)(c.Toggle << 4 | (7 - n) << 1 | (last ? 1 : 0));
                    Array.Copy(c.Data, c.Offset, segment, 1, n);
                    c.Offset += n;
                    Request(c, segment);
                    break;
                case Phase.BlockDownloadInitiate:
                    if (scs != 5 || (d[0] & 0x03) != 0 || d[4] < 1 || d[4] > 127)
                    {
                        Protocol(c);
                        return;
                    }
                    c.Crc = (d[0] & 0x04) != 0;
                    c.BlockSize = d[4];
                    c.BlockStart = 0;
                    SendDownloadBlock(c);
                    break;
                case Phase.BlockDownloadBlock:
                    if (scs != 5 || (d[0] & 0x03) != 2 || d[2] < 1 || d[2] > 127)
                    {
                        Protocol(c);
                        return;
                    }
                    c.BlockStart = Math.Min(c.Data.Length, c.BlockStart + 7 * d[1]);
                    c.BlockSize = d[2];
                    c.Done = (uint)c.BlockStart;
                    if (c.BlockStart >= c.Data.Length && c.LastSent && d[1] > 0)
                    {
                        int lastBytes = c.Data.Length - Math.Max(0, (Math.Max(1, (c.Data.Length + 6) / 7) - 1) * 7);
                        var end = new byte[8];
                        end[0] = (byte)(0xC1 | (7 - lastBytes) << 2);
                        ushort crc = Tools.Crc.CalcCrc16(c.Data, 0, 0x1021);
                        end[1] = (byte)crc;
                        end[2] = (byte)(crc >> 8);
                        c.Phase = Phase.BlockDownloadEnd;
                        Request(c, end);
                        return;
                    }
                    SendDownloadBlock(c);
                    break;
                case Phase.BlockDownloadEnd:
                    if (scs != 5 || (d[0] & 0x03) != 1)
                    {
                        Protocol(c);
                        return;
                    }
                    Finish(c, Status.RequestFinished, 0);
                    break;
                case Phase.UploadInitiate:
                    if (scs != 2)
                    {
                        Protocol(c);
                        return;
                    }
                    if ((d[0] & 0x02) != 0)
                    {
                        int length = (d[0] & 0x01) != 0 ? 4 - ((d[0] >> 2) & 3) : 4;
                        c.Received.AddRange(d.Skip(4).Take(length));
                        c.Total = c.Done = (uint)length;
                        Store(c);
                        return;
                    }
                    c.SizeIndicated = (d[0] & 0x01) != 0;
                    c.Total = c.SizeIndicated ? EndianHelpers.GetUInt32LittleEndian(d, 4) : 0;
                    c.Phase = Phase.UploadSegment;
                    Request(c, new byte[] { 0x60, 0, 0, 0, 0, 0, 0, 0 });
                    break;
                case Phase.UploadSegment:
                    if (scs != 0 || ((d[0] >> 4) & 1) != c.Toggle)
                    {
                        Protocol(c);
                        return;
                    }
                    c.Received.AddRange(d.Skip(1).Take(7 - ((d[0] >> 1) & 7)));
                    c.Done = (uint)c.Received.Count;
                    if ((d[0] & 0x01) != 0)
                    {
                        Store(c);
                        return;
                    }
                    c.Toggle ^= 1;
                    Request(c, new byte[] { (byte)(0x60 | c.Toggle << 4), 0, 0, 0, 0, 0, 0, 0 });
                    break;
                case Phase.BlockUploadInitiate:
                    if (scs != 6 || (d[0] & 0x01) != 0)
                    {
                        Protocol(c);
                        return;
                    }
                    c.Crc = (d[0] & 0x04) != 0;
                    c.SizeIndicated = (d[0] & 0x02) != 0;
                    c.Total = c.SizeIndicated ? EndianHelpers.GetUInt32LittleEndian(d, 4) : 0;
                    c.BlockSize = UploadBlockSize;
                    c.AckSeq = 0;
                    c.LastSent = false;
                    c.Phase = Phase.BlockUploadBlock;
                    Request(c, new byte[] { 0xA3, 0, 0, 0, 0, 0, 0, 0 });
                    break;
                case Phase.BlockUploadEnd:
                    if (scs != 6 || (d[0] & 0x03) != 1)
                    {
                        Protocol(c);
                        return;
                    }
                    int unused = (d[0] >> 2) & 7;
                    int keep = Math.Max(0, c.Received.Count - unused);
                    c.Received.RemoveRange(keep, c.Received.Count - keep);
                    if (c.Crc && Tools.Crc.CalcCrc16(c.Received.ToArray(), 0, 0x1021) != EndianHelpers.GetUInt16LittleEndian(d, 1))
                    {
                        SendAbort(c, SdoAbort.CrcError);
                        Finish(c, Status.AbortSdoFailure, SdoAbort.CrcError);
                        return;
                    }
                    Send(c, new byte[] { 0xA1, 0, 0, 0, 0, 0, 0, 0 });
                    Store(c);
                    break;
            }
        }

        private void BlockUploadSegment(Channel c, byte[] d)
        {
            int seqno = d[0] & 0x7F;
            bool last = (d[0] & 0x80) != 0;
            c.Deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
            if (seqno == c.AckSeq + 1)
            {
                c.AckSeq = seqno;
                c.Received.AddRange(d.Skip(1));
                c.Done = (uint)Math.Min(c.Received.Count, c.Total > 0 ? c.Total : uint.MaxValue);
                c.LastSent = last;
            }
            if (seqno < c.BlockSize && !last)
                return;
            c.Phase = c.LastSent ? Phase.BlockUploadEnd : Phase.BlockUploadBlock;
            var ack = new byte[] { 0xA2, (byte)c.AckSeq, (byte)c.BlockSize, 0, 0, 0, 0, 0 };
            c.AckSeq = 0;
            Request(c, ack);
        }

        private void SendDownloadBlock(Channel c)
        {
            c.Phase = Phase.BlockDownloadBlock;
            int offset = c.BlockStart;
            c.LastSent = false;
            for (int seqno = 1; seqno <= c.BlockSize; seqno++)
            {
                int n = Math.Min(7, c.Data.Length - offset);
                bool last = offset + n >= c.Data.Length;
                var segment = new byte[8];
                segment[0] = (byte)(seqno | (last ? 0x80 : 0));
                Array.Copy(c.Data, offset, segment, 1, n);
                offset += n;
                if (last || seqno == c.BlockSize)
                {
                    c.LastSent = last;
                    Request(c, segment);
                    break;
                }
                Send(c, segment);
            }
        }

        /// <summary>Writes the uploaded data to the channel's file.</summary>
        private void Store(Channel c)
        {
            if (c.SizeIndicated && c.Total != c.Received.Count)
            {
                Finish(c, Status.AbortFileLengthCorrupted, 0);
                return;
            }
            try
            {
                System.IO.File.WriteAllBytes(c.Path, c.Received.ToArray());
            }
            catch (Exception)
            {
                Finish(c, Status.AbortFileWrite, 0);
                return;
            }
            c.Total = c.Done = (uint)c.Received.Count;
            Finish(c, Status.RequestFinished, 0);
        }

        private void Protocol(Channel c)
        {
            SendAbort(c, SdoAbort.InvalidCommand);
            Finish(c, Status.AbortSdoFailure, SdoAbort.InvalidCommand);
        }

        private void Finish(Channel c, Status status, uint sdoError)
        {
            c.Phase = Phase.None;
            c.Status = status;
            c.SdoError = sdoError;
            c.LastFrame = null;
            BeginWaiting();
        }

        /// <summary>Sends a frame that waits for an answer (resent on timeout).</summary>
        private void Request(Channel c, byte[] frame)
        {
            c.LastFrame = frame;
            c.RetriesLeft = Retries;
            c.Deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs + InhibitMs * (outgoing.Count + 1));
            Send(c, frame);
        }

        private void Send(Channel c, byte[] frame)
        {
            outgoing.Enqueue(new KeyValuePair<Channel, byte[]>(c, frame));
            Flush(DateTime.UtcNow);
        }

        private void SendAbort(Channel c, uint code)
        {
            var frame = new byte[8];
            frame[0] = 0x80;
            SetMux(frame, c);
            EndianHelpers.SetUInt32LittleEndian(frame, 4, code);
            Send(c, frame);
        }

        /// <summary>Puts queued frames on the bus, keeping the inhibit time between two.</summary>
        private void Flush(DateTime now)
        {
            while (outgoing.Count > 0 && now >= nextSend)
            {
                KeyValuePair<Channel, byte[]> next = outgoing.Dequeue();
                if (!Transmit(new CanFrame(0x600u + next.Key.Node, next.Value)))
                {
                    if (next.Key.Phase != Phase.None)
                        Finish(next.Key, Status.AbortCanInitFailure, 0);
                    continue;
                }
                if (InhibitMs > 0)
                    nextSend = now.AddMilliseconds(InhibitMs);
            }
        }

        public void Tick(DateTime now)
        {
            lock (locker)
            {
                Flush(now);
                foreach (Channel c in channels.Values)
                {
                    if (c.Phase <= Phase.Waiting || c.LastFrame == null || now < c.Deadline)
                        continue;
                    if (c.RetriesLeft > 0 && c.Phase != Phase.BlockUploadBlock && c.Phase != Phase.BlockDownloadBlock)
                    {
                        c.RetriesLeft--;
                        c.Deadline = now.AddMilliseconds(TimeoutMs);
                        Send(c, c.LastFrame);
                        continue;
                    }
                    SendAbort(c, SdoAbort.Timeout);
                    Finish(c, Status.AbortSdoFailure, SdoAbort.Timeout);
                }
            }
        }

        private static void SetMux(byte[] frame, Channel c)
        {
            frame[1] = (byte)c.Index;
            frame[2] = (byte)(c.Index >> 8);
            frame[3] = c.SubIndex;
        }
    }
}
