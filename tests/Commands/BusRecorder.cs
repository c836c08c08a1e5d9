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
    internal sealed class BusRecorder : ICanInterface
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

        public bool Send(Can.ICanOutgoing package)
        {
            lock (frames)
                frames.Add(package);
            PackageSent?.Invoke(package);
            return true;
        }

        public event Can.Delegates.CanOutgoing PackageSent;
        public event Can.Delegates.CanOutgoingError PackageSendError { add { } remove { } }
        public event Can.Delegates.CanIncoming PackageReceivedUnfiltered { add { } remove { } }

        public string Name { get { return "recorder"; } }
        public string Manufacturer { get { return string.Empty; } }
        public string Info { get { return string.Empty; } }
        public bool Online { get { return true; } set { } }
        public string Save() { return string.Empty; }
        public void Load(string xmlString) { }
        public CanStatus[] GetStatus() { return new CanStatus[0]; }
        public WarningLevel GetWarningLevel(out string warning) { warning = string.Empty; return WarningLevel.OK; }
        public void Reset() { }
        public IBaudRate[] SupportedBaudRates { get { return new IBaudRate[0]; } }
        public IBaudRate BaudRate { get { return null; } set { } }
        public bool Passive { get { return false; } set { } }
        public bool TxEcho { get { return false; } set { } }
        public bool CAN20B { get { return false; } }
        public bool CAN20AoB { get { return true; } }
        public bool CAN20AuB { get { return false; } }
        public bool CAN20Aactive { get { return true; } set { } }
        public bool CAN20Bactive { get { return false; } set { } }
        public IBaudRate DetectBaudrate(int timeout) { return null; }
        public bool BaudrateDetectionCapable() { return false; }
        public object Clone() { return this; }

        public void Dispose()
        {
            Active.Active = null;
            Active.Dispose();
        }
    }
}
