/*
 * Acts as a fake CANopen node on top of TestCanInterface. Each frame sent to COB-ID 0x600 + Node
 * is passed on as sent and then answered on 0x580 + Node from a thread-pool thread. Answers are
 * built from Values, whose keys are index << 8 | subindex. The fields transfer and entry carry one
 * segmented transfer from frame to frame, so only one segmented transfer can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Can;
using CanComm;

namespace SysaTix.Tests.ObjDir
{
    /// <summary>
    /// A CAN interface with CANopen node 5 behind it, answering expedited and segmented SDO
    /// uploads and downloads of the entries in Values (index &lt;&lt; 8 | subindex).
    /// </summary>
    internal sealed class SdoNode : TestCanInterface
    {
        public const int Node = 5;
        public readonly Dictionary<int, byte[]> Values = new Dictionary<int, byte[]>();
        private List<byte> transfer;        // segmented transfer in progress
        private int entry;

        public override bool Send(ICanOutgoing package)
        {
            Sent(package);
            byte[] d = package.Data;
            if (package.COBID == 0x600 + Node)
                ThreadPool.QueueUserWorkItem(s => Answer(d));
            return true;
        }

        private void Emit(params byte[] data)
        {
            Received(new CanIncoming(0x580 + Node, data, DateTime.Now));
        }

        private void Answer(byte[] d)
        {
            // Worked case: index 0x2100, subindex 2 comes as d[1]=0x00, d[2]=0x21, d[3]=2, which
            // gives 0x210002 = 0x2100 << 8 | 2.
            int key = d[2] << 16 | d[1] << 8 | d[3];
            byte[] value;
            // The top three bits of the command byte select the SDO command.
            switch (d[0] >> 5)
            {
                case 2:     // initiate upload: up to 4 bytes expedited, else the size
                    // An entry that is not in Values is answered with an abort frame.
                    if (!Values.TryGetValue(key, out value))
                        Emit(0x80, d[1], d[2], d[3], 0x00, 0x00, 0x02, 0x06);
                    else if (value.Length <= 4)
                        Emit(new byte[] { (byte)(0x43 | (4 - value.Length) << 2), d[1], d[2], d[3] }.Concat(value).Concat(new byte[4 - value.Length]).ToArray());
                    else
                    {
                        transfer = value.ToList();
                        // Only the low byte of the size is filled in, and the remaining bytes are
                        // left for the segments.
                        Emit(0x41, d[1], d[2], d[3], (byte)value.Length, 0, 0, 0);
                    }
                    break;
                case 3:     // upload segment
                    {
                        int n = Math.Min(7, transfer.Count);
                        byte[] segment = new byte[8];
                        // The toggle bit is copied from the request, bits 1 to 3 hold the unused
                        // count, and bit 0 marks the last segment. Worked case: with 10 bytes
                        // left, the first segment carries 7 bytes; the second carries 3, with
                        // (7-3) << 1 = 8, plus 1 for last.
                        segment[0] = (byte)((d[0] & 0x10) | (7 - n) << 1 | (n == transfer.Count ? 1 : 0));
                        transfer.CopyTo(0, segment, 1, n);
                        transfer.RemoveRange(0, n);
                        Emit(segment);
                    }
                    break;
                case 1:     // initiate download: expedited, or the start of segments
                    // Bit 1 marks an expedited download; bits 2 and 3 hold the unused count out of
                    // the 4 data bytes.
                    if ((d[0] & 0x02) != 0)
                        Values[key] = d.Skip(4).Take(4 - (d[0] >> 2 & 3)).ToArray();
                    else
                    {
                        transfer = new List<byte>();
                        entry = key;
                    }
                    Emit(0x60, d[1], d[2], d[3], 0, 0, 0, 0);
                    break;
                case 0:     // download segment
                    // Appends 7 bytes minus the unused count, and the value is stored only when
                    // bit 0 marks the last segment.
                    transfer.AddRange(d.Skip(1).Take(7 - (d[0] >> 1 & 7)));
                    if ((d[0] & 0x01) != 0)
                        Values[entry] = transfer.ToArray();
                    // The acknowledgement returns the request's toggle bit.
                    Emit((byte)(0x20 | d[0] & 0x10), 0, 0, 0, 0, 0, 0, 0);
                    break;
            }
        }

        public override string Name => "SDO node";

        public override void Dispose() { }
    }
}
