using System.Collections.Generic;
using System.Linq;
using CanComm;
using CommBase;

namespace SysaTix.Tests.Commands
{
    /// <summary>
    /// A CAN interface whose bus is a list: every frame sent is kept, with the active interface
    /// (the layer the command tree sends through) on it.
    /// </summary>
    internal sealed class BusRecorder : TestCanInterface
    {
        private readonly List<Can.ICanOutgoing> frames = new List<Can.ICanOutgoing>();
        public readonly ActiveCanInterface Active = new ActiveCanInterface();

        public BusRecorder()
        {
            Active.Active = this;
        }

        public Can.ICanOutgoing[] Frames
        {
            get { lock (frames) return frames.ToArray(); }
        }

        public int Count(int cobid)
        {
            return Frames.Count(f => f.COBID == cobid);
        }

        public override bool Send(Can.ICanOutgoing package)
        {
            lock (frames)
                frames.Add(package);
            Sent(package);
            return true;
        }

        public override string Name { get { return "recorder"; } }
        public override bool Online { get { return true; } set { } }
        public override bool CAN20Aactive { get { return true; } set { } }
        public override object Clone() { return this; }

        public override void Dispose()
        {
            Active.Active = null;
            Active.Dispose();
        }
    }
}
