// Part of the USB-to-CAN gateway device stand-in (see Program.cs): the CAN bus behind the gateway.
// Frames sent by a participant reach every other participant after the time they take on the wire
// (plus the reaction time of the sender); one thread delivers them in order and gives the nodes
// their clock ticks, so the nodes need no locks of their own.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Usb2CanDevice
{
    internal class CanFrame
    {
        public uint Id;
        public bool Extended;
        public bool Rtr;
        public byte[] Data = new byte[0];

        public CanFrame(uint id, params byte[] data)
        {
            Id = id;
            Data = data;
        }

        public CanFrame()
        {
        }

        /// <summary>Length on the wire without stuff bits: 47 (11-bit id) or 67 (29-bit id) bits plus the data.</summary>
        public int Bits
        {
            get { return (Extended ? 67 : 47) + (Rtr ? 0 : 8 * Data.Length); }
        }

        public override string ToString()
        {
            return (Extended ? Id.ToString("X8") : Id.ToString("X3")) + (Rtr ? " RTR" : "") + " [" + Data.Length + "] " +
                BitConverter.ToString(Data).Replace('-', ' ');
        }
    }

    internal interface IBusNode
    {
        /// <summary>A frame another participant sent (called on the bus thread).</summary>
        void Receive(CanFrame frame);

        /// <summary>Called on the bus thread about every 5 ms.</summary>
        void Tick(DateTime now);
    }

    internal class CanBus
    {
        private class Pending
        {
            public DateTime Due;
            public long Seq;
            public CanFrame Frame;
            public object Sender;
        }

        private readonly List<IBusNode> nodes = new List<IBusNode>();
        private readonly List<Pending> queue = new List<Pending>();
        private readonly AutoResetEvent queued = new AutoResetEvent(false);
        private readonly Thread thread;
        private long seq;
        private DateTime lastDue = DateTime.MinValue;

        /// <summary>The bit rate the nodes on the bus use.</summary>
        public uint BitRate { get; private set; }

        /// <summary>
        /// Every frame when it has gone over the wire, with its sender (null: the gateway), for the
        /// gateway's controller (called on the bus thread).
        /// </summary>
        public event Action<CanFrame, object> Transmitted;

        /// <summary>The clock tick the nodes get, for the gateway's own timing (bus thread).</summary>
        public event Action<DateTime> Ticked;

        public CanBus(uint bitRate)
        {
            BitRate = bitRate;
            thread = new Thread(Run) { IsBackground = true, Name = "CAN bus" };
        }

        public void Add(IBusNode node)
        {
            nodes.Add(node);
        }

        public void Start()
        {
            thread.Start();
        }

        /// <summary>
        /// Queues a frame of a participant (a node, or null for the gateway). It arrives after
        /// reactionMs plus its time on the wire, never before frames queued earlier.
        /// </summary>
        public void Send(object sender, CanFrame frame, int reactionMs)
        {
            lock (queue)
            {
                DateTime due = DateTime.UtcNow.AddMilliseconds(reactionMs + frame.Bits * 1000.0 / BitRate);
                if (due < lastDue)
                    due = lastDue.AddMilliseconds(frame.Bits * 1000.0 / BitRate);
                lastDue = due;
                queue.Add(new Pending { Due = due, Seq = seq++, Frame = frame, Sender = sender });
            }
            queued.Set();
        }

        private void Run()
        {
            DateTime nextTick = DateTime.UtcNow;
            while (true)
            {
                Pending next = null;
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        next = queue[0];
                        foreach (Pending p in queue)
                        {
                            if (p.Due < next.Due || (p.Due == next.Due && p.Seq < next.Seq))
                                next = p;
                        }
                        if (next.Due <= DateTime.UtcNow)
                            queue.Remove(next);
                        else
                            next = null;
                    }
                }
                if (next != null)
                {
                    Deliver(next);
                    continue;
                }
                DateTime now = DateTime.UtcNow;
                if (now >= nextTick)
                {
                    foreach (IBusNode node in nodes)
                        Guard(() => node.Tick(now));
                    if (Ticked != null)
                        Guard(() => Ticked(now));
                    nextTick = now.AddMilliseconds(5);
                }
                queued.WaitOne(1);
            }
        }

        private void Deliver(Pending pending)
        {
            foreach (IBusNode node in nodes)
            {
                if (!ReferenceEquals(node, pending.Sender))
                    Guard(() => node.Receive(pending.Frame));
            }
            if (Transmitted != null)
                Guard(() => Transmitted(pending.Frame, pending.Sender));
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("bus: " + ex);
            }
        }
    }
}
