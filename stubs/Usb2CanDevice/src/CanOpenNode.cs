// Part of the USB-to-CAN gateway device stand-in (see Program.cs): a CANopen node (CiA 301) on
// the stand-in bus. It boots into pre-operational with a boot-up message, follows NMT, answers
// node guarding, sends its heartbeat at the period of object 0x1017, and serves SDO upload and
// download (expedited, segmented and block, with CRC) on 0x600+n / 0x580+n from its object
// dictionary.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Usb2CanDevice
{
    internal class CanOpenNode : IBusNode
    {
        private enum NmtState : byte
        {
            BootUp = 0x00,
            Stopped = 0x04,
            Operational = 0x05,
            PreOperational = 0x7F,
        }

        private enum SdoMode
        {
            Idle,
            SegmentedUpload,
            SegmentedDownload,
            BlockUploadInitiated,
            BlockUploadSending,
            BlockUploadEnd,
            BlockDownload,
            BlockDownloadEnd,
        }

        /// <summary>Reaction time of the node to a request, in ms.</summary>
        private const int ReactionMs = 2;
        private const byte BlockDownloadSize = 32;

        private readonly CanBus bus;
        private readonly ObjectDictionary od;
        private readonly byte nodeId;

        private NmtState state = NmtState.BootUp;
        private DateTime nextHeartbeat = DateTime.MaxValue;
        private byte guardToggle;

        private SdoMode mode;
        private ushort sdoIndex;
        private byte sdoSub;
        private byte[] sdoData;
        private int sdoOffset;
        private int toggle;
        private bool sizeIndicated;
        private uint sdoSize;
        private bool crc;
        private int blockSize;
        private int blockStart;
        private int ackSeq;
        private readonly List<byte> received = new List<byte>();

        public CanOpenNode(CanBus bus, ObjectDictionary od, byte nodeId)
        {
            this.bus = bus;
            this.od = od;
            this.nodeId = nodeId;
        }

        public byte NodeId
        {
            get { return nodeId; }
        }

        /// <summary>Power on: boot-up message, then pre-operational.</summary>
        public void PowerOn()
        {
            BootUp();
        }

        private void BootUp()
        {
            mode = SdoMode.Idle;
            guardToggle = 0;
            state = NmtState.PreOperational;
            Send(0x700u + nodeId, 0x00);
            nextHeartbeat = DateTime.UtcNow.AddMilliseconds(HeartbeatTime);
        }

        private int HeartbeatTime
        {
            get { return (int)od.ReadNumber(0x1017, 0, 0); }
        }

        public void Tick(DateTime now)
        {
            int period = HeartbeatTime;
            if (period == 0)
            {
                nextHeartbeat = DateTime.MaxValue;
                return;
            }
            if (nextHeartbeat == DateTime.MaxValue)
                nextHeartbeat = now.AddMilliseconds(period);
            if (now >= nextHeartbeat)
            {
                Send(0x700u + nodeId, (byte)state);
                nextHeartbeat = now.AddMilliseconds(period);
            }
        }

        public void Receive(CanFrame frame)
        {
            if (frame.Extended)
                return;
            if (frame.Id == 0 && !frame.Rtr && frame.Data.Length >= 2)
            {
                if (frame.Data[1] == 0 || frame.Data[1] == nodeId)
                    Nmt(frame.Data[0]);
                return;
            }
            if (frame.Id == 0x700u + nodeId && frame.Rtr)
            {
                // node guarding: state with the toggle bit
                Send(0x700u + nodeId, (byte)((byte)state | guardToggle));
                guardToggle ^= 0x80;
                return;
            }
            if (frame.Id == 0x600u + nodeId && !frame.Rtr && frame.Data.Length == 8 && state != NmtState.Stopped)
                Sdo(frame.Data);
        }

        private void Nmt(byte command)
        {
            switch (command)
            {
                case 0x01:
                    state = NmtState.Operational;
                    break;
                case 0x02:
                    state = NmtState.Stopped;
                    mode = SdoMode.Idle;
                    break;
                case 0x80:
                    state = NmtState.PreOperational;
                    break;
                case 0x81:
                    od.Reset(false);
                    BootUp();
                    break;
                case 0x82:
                    od.Reset(true);
                    BootUp();
                    break;
            }
        }

        private void Sdo(byte[] d)
        {
            // Block download segments carry a sequence number, not a command specifier.
            if (mode == SdoMode.BlockDownload)
            {
                if (d[0] == 0x80)
                {
                    mode = SdoMode.Idle; // the client aborted
                    return;
                }
                BlockDownloadSegment(d);
                return;
            }

            int ccs = d[0] >> 5;
            if (ccs == 4)
            {
                mode = SdoMode.Idle; // abort from the client: no answer
                return;
            }
            ushort index = (ushort)(d[1] | d[2] << 8);
            byte sub = d[3];
            switch (ccs)
            {
                case 2:
                    InitiateUpload(index, sub);
                    break;
                case 3:
                    UploadSegment(d);
                    break;
                case 1:
                    InitiateDownload(d, index, sub);
                    break;
                case 0:
                    DownloadSegment(d);
                    break;
                case 5:
                    BlockUpload(d, index, sub);
                    break;
                case 6:
                    if (mode == SdoMode.BlockDownloadEnd && (d[0] & 0x01) == 0x01)
                        EndBlockDownload(d);
                    else if ((d[0] & 0x01) == 0)
                        InitiateBlockDownload(d, index, sub);
                    else
                        Abort(sdoIndex, sdoSub, SdoAbort.InvalidCommand);
                    break;
                default:
                    Abort(index, sub, SdoAbort.InvalidCommand);
                    break;
            }
        }

        private void InitiateUpload(ushort index, byte sub)
        {
            byte[] data;
            uint error = od.Read(index, sub, out data);
            if (error != 0)
            {
                Abort(index, sub, error);
                return;
            }
            sdoIndex = index;
            sdoSub = sub;
            if (data.Length > 0 && data.Length <= 4)
            {
                var answer = new byte[8];
                answer[0] = (byte)(0x43 | (4 - data.Length) << 2);
                SetMux(answer, index, sub);
                Array.Copy(data, 0, answer, 4, data.Length);
                mode = SdoMode.Idle;
                SendSdo(answer);
                return;
            }
            sdoData = data;
            sdoOffset = 0;
            toggle = 0;
            mode = SdoMode.SegmentedUpload;
            var initiate = new byte[8];
            initiate[0] = 0x41;
            SetMux(initiate, index, sub);
            SetUInt32(initiate, 4, (uint)data.Length);
            SendSdo(initiate);
        }

        private void UploadSegment(byte[] d)
        {
            if (mode != SdoMode.SegmentedUpload)
            {
                Abort(sdoIndex, sdoSub, SdoAbort.InvalidCommand);
                return;
            }
            int t = (d[0] >> 4) & 1;
            if (t != toggle)
            {
                mode = SdoMode.Idle;
                Abort(sdoIndex, sdoSub, SdoAbort.ToggleBit);
                return;
            }
            int n = Math.Min(7, sdoData.Length - sdoOffset);
            bool last = sdoOffset + n >= sdoData.Length;
            var answer = new byte[8];
            answer[0] = (byte)(t << 4 | (7 - n) << 1 | (last ? 1 : 0));
            Array.Copy(sdoData, sdoOffset, answer, 1, n);
            sdoOffset += n;
            toggle ^= 1;
            if (last)
                mode = SdoMode.Idle;
            SendSdo(answer);
        }

        private void InitiateDownload(byte[] d, ushort index, byte sub)
        {
            bool expedited = (d[0] & 0x02) != 0;
            bool size = (d[0] & 0x01) != 0;
            sdoIndex = index;
            sdoSub = sub;
            mode = SdoMode.Idle;
            if (expedited)
            {
                int length = size ? 4 - ((d[0] >> 2) & 3) : EntrySizeOr4(index, sub);
                var data = new byte[length];
                Array.Copy(d, 4, data, 0, length);
                uint error = od.Write(index, sub, data);
                if (error != 0)
                {
                    Abort(index, sub, error);
                    return;
                }
                SendSdo(Confirm(0x60, index, sub));
                return;
            }
            uint check = CheckWritable(index, sub);
            if (check != 0)
            {
                Abort(index, sub, check);
                return;
            }
            sizeIndicated = size;
            sdoSize = size ? GetUInt32(d, 4) : 0;
            received.Clear();
            toggle = 0;
            mode = SdoMode.SegmentedDownload;
            SendSdo(Confirm(0x60, index, sub));
        }

        private void DownloadSegment(byte[] d)
        {
            if (mode != SdoMode.SegmentedDownload)
            {
                Abort(sdoIndex, sdoSub, SdoAbort.InvalidCommand);
                return;
            }
            int t = (d[0] >> 4) & 1;
            if (t != toggle)
            {
                mode = SdoMode.Idle;
                Abort(sdoIndex, sdoSub, SdoAbort.ToggleBit);
                return;
            }
            int n = 7 - ((d[0] >> 1) & 7);
            received.AddRange(d.Skip(1).Take(n));
            toggle ^= 1;
            if ((d[0] & 0x01) != 0)
            {
                mode = SdoMode.Idle;
                uint error = Store(received.ToArray());
                if (error != 0)
                {
                    Abort(sdoIndex, sdoSub, error);
                    return;
                }
            }
            SendSdo(new byte[] { (byte)(0x20 | t << 4), 0, 0, 0, 0, 0, 0, 0 });
        }

        private void BlockUpload(byte[] d, ushort index, byte sub)
        {
            int cs = d[0] & 0x03;
            switch (cs)
            {
                case 0: // initiate
                {
                    byte[] data;
                    uint error = od.Read(index, sub, out data);
                    if (error != 0)
                    {
                        Abort(index, sub, error);
                        return;
                    }
                    int blksize = d[4];
                    if (blksize < 1 || blksize > 127)
                    {
                        Abort(index, sub, SdoAbort.InvalidBlockSize);
                        return;
                    }
                    int pst = d[5];
                    if (pst > 0 && data.Length <= pst)
                    {
                        // protocol switch threshold: the normal upload protocol serves it
                        InitiateUpload(index, sub);
                        return;
                    }
                    sdoIndex = index;
                    sdoSub = sub;
                    sdoData = data;
                    blockSize = blksize;
                    crc = (d[0] & 0x04) != 0;
                    blockStart = 0;
                    mode = SdoMode.BlockUploadInitiated;
                    var answer = new byte[8];
                    answer[0] = 0xC6; // server CRC support, size indicated
                    SetMux(answer, index, sub);
                    SetUInt32(answer, 4, (uint)data.Length);
                    SendSdo(answer);
                    break;
                }
                case 3: // start
                    if (mode != SdoMode.BlockUploadInitiated)
                    {
                        Abort(sdoIndex, sdoSub, SdoAbort.InvalidCommand);
                        return;
                    }
                    mode = SdoMode.BlockUploadSending;
                    SendBlock();
                    break;
                case 2: // block acknowledged
                {
                    if (mode != SdoMode.BlockUploadSending)
                    {
                        Abort(sdoIndex, sdoSub, SdoAbort.InvalidCommand);
                        return;
                    }
                    int acked = d[1];
                    if (acked > blockSize)
                    {
                        mode = SdoMode.Idle;
                        Abort(sdoIndex, sdoSub, SdoAbort.InvalidSequence);
                        return;
                    }
                    int blksize = d[2];
                    if (blksize < 1 || blksize > 127)
                    {
                        mode = SdoMode.Idle;
                        Abort(sdoIndex, sdoSub, SdoAbort.InvalidBlockSize);
                        return;
                    }
                    int segments = Math.Max(1, (sdoData.Length + 6) / 7);
                    int ackedSegments = blockStart / 7 + acked;
                    blockSize = blksize;
                    if (ackedSegments >= segments)
                    {
                        int lastBytes = sdoData.Length - (segments - 1) * 7;
                        var end = new byte[8];
                        end[0] = (byte)(0xC1 | (7 - lastBytes) << 2);
                        ushort sum = Tools.Crc.CalcCrc16(sdoData, 0, 0x1021);
                        end[1] = (byte)sum;
                        end[2] = (byte)(sum >> 8);
                        mode = SdoMode.BlockUploadEnd;
                        SendSdo(end);
                        return;
                    }
                    blockStart = ackedSegments * 7;
                    SendBlock();
                    break;
                }
                case 1: // end confirmed
                    if (mode != SdoMode.BlockUploadEnd)
                    {
                        Abort(sdoIndex, sdoSub, SdoAbort.InvalidCommand);
                        return;
                    }
                    mode = SdoMode.Idle;
                    break;
            }
        }

        /// <summary>Up to blockSize segments from blockStart; the segment with the last data has bit 7 set.</summary>
        private void SendBlock()
        {
            int offset = blockStart;
            for (int seqno = 1; seqno <= blockSize; seqno++)
            {
                int n = Math.Min(7, sdoData.Length - offset);
                bool last = offset + n >= sdoData.Length;
                var segment = new byte[8];
                segment[0] = (byte)(seqno | (last ? 0x80 : 0));
                Array.Copy(sdoData, offset, segment, 1, n);
                offset += n;
                SendSdo(segment);
                if (last)
                    break;
            }
        }

        private void InitiateBlockDownload(byte[] d, ushort index, byte sub)
        {
            uint check = CheckWritable(index, sub);
            if (check != 0)
            {
                Abort(index, sub, check);
                return;
            }
            sdoIndex = index;
            sdoSub = sub;
            crc = (d[0] & 0x04) != 0;
            sizeIndicated = (d[0] & 0x02) != 0;
            sdoSize = sizeIndicated ? GetUInt32(d, 4) : 0;
            received.Clear();
            ackSeq = 0;
            blockSize = BlockDownloadSize;
            mode = SdoMode.BlockDownload;
            var answer = new byte[8];
            answer[0] = 0xA4; // server CRC support
            SetMux(answer, index, sub);
            answer[4] = (byte)blockSize;
            SendSdo(answer);
        }

        private bool lastSegmentReceived;

        private void BlockDownloadSegment(byte[] d)
        {
            int seqno = d[0] & 0x7F;
            bool last = (d[0] & 0x80) != 0;
            if (seqno == ackSeq + 1)
            {
                ackSeq = seqno;
                received.AddRange(d.Skip(1));
                lastSegmentReceived = last;
            }
            if (seqno < blockSize && !last)
                return;
            // end of the block (or of the data): acknowledge the segments received in sequence
            SendSdo(new byte[] { 0xA2, (byte)ackSeq, (byte)blockSize, 0, 0, 0, 0, 0 });
            ackSeq = 0;
            if (lastSegmentReceived)
                mode = SdoMode.BlockDownloadEnd;
        }

        private void EndBlockDownload(byte[] d)
        {
            mode = SdoMode.Idle;
            int unused = (d[0] >> 2) & 7;
            int length = Math.Max(0, received.Count - unused);
            byte[] data = received.Take(length).ToArray();
            if (crc)
            {
                ushort expected = (ushort)(d[1] | d[2] << 8);
                if (Tools.Crc.CalcCrc16(data, 0, 0x1021) != expected)
                {
                    Abort(sdoIndex, sdoSub, SdoAbort.CrcError);
                    return;
                }
            }
            uint error = Store(data);
            if (error != 0)
            {
                Abort(sdoIndex, sdoSub, error);
                return;
            }
            SendSdo(new byte[] { 0xA1, 0, 0, 0, 0, 0, 0, 0 });
        }

        private uint Store(byte[] data)
        {
            if (sizeIndicated && data.Length != sdoSize)
                return SdoAbort.LengthMismatch;
            return od.Write(sdoIndex, sdoSub, data);
        }

        private uint CheckWritable(ushort index, byte sub)
        {
            OdEntry entry = od.Entries.FirstOrDefault(e => e.Index == index && e.SubIndex == sub);
            if (entry == null)
            {
                byte[] ignored;
                uint error = od.Read(index, sub, out ignored);
                return error != 0 ? error : SdoAbort.NoObject;
            }
            return entry.Writable ? 0 : SdoAbort.ReadOnly;
        }

        private int EntrySizeOr4(ushort index, byte sub)
        {
            OdEntry entry = od.Entries.FirstOrDefault(e => e.Index == index && e.SubIndex == sub);
            return entry != null && entry.Size > 0 && entry.Size <= 4 ? entry.Size : 4;
        }

        private void Abort(ushort index, byte sub, uint code)
        {
            var answer = new byte[8];
            answer[0] = 0x80;
            SetMux(answer, index, sub);
            SetUInt32(answer, 4, code);
            SendSdo(answer);
        }

        private static byte[] Confirm(byte command, ushort index, byte sub)
        {
            var answer = new byte[8];
            answer[0] = command;
            SetMux(answer, index, sub);
            return answer;
        }

        private void SendSdo(byte[] data)
        {
            bus.Send(this, new CanFrame(0x580u + nodeId, data), ReactionMs);
        }

        private void Send(uint id, params byte[] data)
        {
            bus.Send(this, new CanFrame(id, data), ReactionMs);
        }

        private static void SetMux(byte[] frame, ushort index, byte sub)
        {
            frame[1] = (byte)index;
            frame[2] = (byte)(index >> 8);
            frame[3] = sub;
        }

        private static void SetUInt32(byte[] frame, int offset, uint value)
        {
            Tools.EndianHelpers.SetUInt32LittleEndian(frame, offset, value);
        }

        private static uint GetUInt32(byte[] frame, int offset)
        {
            return Tools.EndianHelpers.GetUInt32LittleEndian(frame, offset);
        }
    }
}
