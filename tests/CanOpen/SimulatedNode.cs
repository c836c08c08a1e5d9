using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Can;
using CanComm;
using ControlsBase;

namespace SysaTix.Tests.CanOpen
{
    /// <summary>
    /// A CAN interface with one CANopen node (5) behind it: it answers expedited SDO uploads from
    /// its identity, keeps the bytes of 0x2001 (block download in one block, block upload), follows NMT,
    /// sends its heartbeat every 50 ms; frames of other nodes are put on the bus with Emit.
    /// </summary>
    internal sealed class SimulatedNode : TestCanInterface
    {
        public const int Node = 5;
        private readonly Dictionary<int, uint> dictionary = new Dictionary<int, uint>();
        private readonly System.Threading.Timer heartbeat;
        private readonly System.Collections.Concurrent.BlockingCollection<ICanOutgoing> inbox = new System.Collections.Concurrent.BlockingCollection<ICanOutgoing>();
        private byte state = 0x7F;
        private List<byte> segments;      // block download in progress
        private bool lastSegment;
        private int uploadBlock, uploaded; // block upload: segments per block, bytes acknowledged
        public byte[] Label = new byte[0];
        public int Lost;                  // last download segments lost on the bus before one arrives
        public bool Refuse;               // answers the end of a download with an abort
        public bool Prompt;               // answers each frame at once, before Send returns

        public SimulatedNode(uint vendor, uint product)
        {
            dictionary[0x100000] = 0x00030191;
            dictionary[0x101800] = 2;
            dictionary[0x101801] = vendor;
            dictionary[0x101802] = product;
            heartbeat = new System.Threading.Timer(s => Emit(0x700 + Node, state), null, 50, 50);
            // one frame after the other, each answered a little later
            new Thread(() =>
            {
                foreach (ICanOutgoing package in inbox.GetConsumingEnumerable())
                {
                    Thread.Sleep(2);
                    Receive(package.COBID, package.Data);
                }
            }) { IsBackground = true }.Start();
        }

        public void Emit(int cobId, params byte[] data)
        {
            Received(new CanIncoming(cobId, data, DateTime.Now));
        }

        public override bool Send(ICanOutgoing package)
        {
            Sent(package);
            if (Prompt)
                Receive(package.COBID, package.Data);
            else
                inbox.Add(package);
            return true;
        }

        private void Receive(int cobId, byte[] d)
        {
            if (cobId == 0 && (d[1] == 0 || d[1] == Node))
            {
                if (d[0] == 0x81 || d[0] == 0x82)
                    Emit(0x700 + Node, 0x00);
                state = d[0] == 0x01 ? (byte)0x05 : d[0] == 0x02 ? (byte)0x04 : (byte)0x7F;
            }
            else if (cobId == 0x600 + Node && state != 0x04 && d[0] != 0x40)
                Block(d);
            else if (cobId == 0x600 + Node && state != 0x04)
            {
                uint value;
                if (dictionary.TryGetValue(d[2] << 16 | d[1] << 8 | d[3], out value))
                    Emit(0x580 + Node, 0x43, d[1], d[2], d[3], (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24));
                else
                    Emit(0x580 + Node, 0x80, d[1], d[2], d[3], 0x00, 0x00, 0x02, 0x06);
            }
        }

        private void Block(byte[] d)
        {
            if (segments != null && !lastSegment)     // a download segment
            {
                if ((d[0] & 0x80) != 0 && Lost-- > 0)
                    return;
                segments.AddRange(d.Skip(1));
                lastSegment = (d[0] & 0x80) != 0;
                if (lastSegment)
                    Emit(0x580 + Node, 0xA2, (byte)(d[0] & 0x7F), 127, 0, 0, 0, 0, 0);
            }
            else if (segments != null)                // end of download: the bytes but the unused ones
            {
                byte[] data = segments.Take(segments.Count - (d[0] >> 2 & 7)).ToArray();
                segments = null;
                if (Refuse || Tools.Crc.CalcCrc16(data, 0, 0x1021) != (ushort)(d[1] | d[2] << 8))
                    Emit(0x580 + Node, 0x80, 0x01, 0x20, 0x00, 0x04, 0x00, 0x04, 0x05);
                else
                {
                    Label = data;
                    Emit(0x580 + Node, 0xA1, 0, 0, 0, 0, 0, 0, 0);
                }
            }
            else if (d[0] == 0xC6)                    // initiate download: block size 127
            {
                segments = new List<byte>();
                lastSegment = false;
                Emit(0x580 + Node, 0xA4, d[1], d[2], d[3], 127, 0, 0, 0);
            }
            else if (d[0] == 0xA4)                    // initiate upload, with the size; blocks of the size asked for
            {
                uploadBlock = d[4];
                Emit(0x580 + Node, 0xC6, d[1], d[2], d[3], (byte)Label.Length, 0, 0, 0);
            }
            else if (d[0] == 0xA7 || d[0] == 0xA2 && (uploaded += d[1] * 7) < Label.Length)
            {                                         // start upload, or block acknowledged: the next block
                if (d[0] == 0xA7)
                    uploaded = 0;
                for (int seq = 1; seq <= uploadBlock && uploaded + (seq - 1) * 7 < Label.Length; seq++)
                {
                    byte[] segment = new byte[8];
                    segment[0] = (byte)(uploaded + seq * 7 >= Label.Length ? 0x80 | seq : seq);
                    Array.Copy(Label, uploaded + (seq - 1) * 7, segment, 1, Math.Min(7, Label.Length - uploaded - (seq - 1) * 7));
                    Emit(0x580 + Node, segment);
                }
            }
            else if (d[0] == 0xA2)                    // last block acknowledged: end, unused bytes and CRC
            {
                ushort crc = Tools.Crc.CalcCrc16(Label, 0, 0x1021);
                Emit(0x580 + Node, (byte)(0xC1 | (6 - (Label.Length + 6) % 7) << 2), (byte)crc, (byte)(crc >> 8), 0, 0, 0, 0, 0);
            }
        }

        public override string Name => "simulated node";

        public override void Dispose()
        {
            heartbeat.Dispose();
            inbox.CompleteAdding();
        }
    }

    /// <summary>No documents open (the bus info window asks for the active one).</summary>
    internal sealed class NoDocuments : IDocumentContainer
    {
        public IDocument GetDocument(string fileName) => null;
        public IDocument Active => null;
        public void Activate(IDocument document) { }
        public bool Close(IDocument document) => true;
        public void OpenFile(string fileName) { }
    }

    /// <summary>Collects the lines printed to the message window.</summary>
    internal sealed class Messages : Control, IMessageWindow
    {
        public readonly List<string> Lines = new List<string>();
        public Messages() { CreateHandle(); }
        public void Print(string file, int line, int column, string message) { lock (Lines) Lines.Add(message); }
        public void Print(MessageFileType fileType, string file, int line, int column, string message) { Print(file, line, column, message); }
        public void ClearAllMessages() { }
    }

    internal static class Ui
    {
        /// <summary>Runs the message loop until done() holds or the time is up.</summary>
        public static bool Pump(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
