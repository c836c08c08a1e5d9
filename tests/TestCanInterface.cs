/*
 * Serves as the base class for the tests' CAN interfaces. Subclasses implement Name, Send and
 * Dispose, and call Sent and Received to raise PackageSent and PackageReceivedUnfiltered. The
 * other members answer with empty or fixed values, or simply store what they are given.
 */
using System;
using Can;
using CanComm;
using CommBase;

namespace SysaTix.Tests
{
    /// <summary>
    /// What the tests' CAN interfaces share: no baud rates, no status, no settings; frames are
    /// handed on with Sent and Received.
    /// </summary>
    internal abstract class TestCanInterface : ICanInterface
    {
        public abstract string Name { get; }
        public abstract bool Send(ICanOutgoing package);
        public abstract void Dispose();

        protected void Sent(ICanOutgoing package)
        {
            // With no subscriber, the event is null and nothing is raised.
            PackageSent?.Invoke(package);
        }

        protected void Received(params ICanIncoming[] packages)
        {
            PackageReceivedUnfiltered?.Invoke(packages);
        }

        public event Delegates.CanOutgoing PackageSent;
        /// <summary>
        /// Handlers are dropped on add, so send errors are never reported.
        /// </summary>
        public event Delegates.CanOutgoingError PackageSendError { add { } remove { } }
        public event Delegates.CanIncoming PackageReceivedUnfiltered;

        public string Manufacturer => string.Empty;
        public string Info => string.Empty;
        public virtual bool Online { get; set; }
        public string Save() => string.Empty;
        public void Load(string xml) { }
        public CanStatus[] GetStatus() => new CanStatus[0];
        public WarningLevel GetWarningLevel(out string warning) { warning = string.Empty; return WarningLevel.OK; }
        public void Reset() { }
        public IBaudRate[] SupportedBaudRates => new IBaudRate[0];
        public IBaudRate BaudRate { get; set; }
        public bool Passive { get; set; }
        public bool TxEcho { get; set; }
        /// <summary>
        /// The frame-type capabilities are fixed and do not change with the active flags below.
        /// </summary>
        public bool CAN20B => false;
        public bool CAN20AoB => true;
        public bool CAN20AuB => false;
        public virtual bool CAN20Aactive { get; set; }
        public bool CAN20Bactive { get; set; }
        public IBaudRate DetectBaudrate(int timeout) => null;
        public bool BaudrateDetectionCapable() => false;
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference fields such as a subclass's
        /// collections, and the event handlers, are shared with the copy.
        /// </summary>
        public virtual object Clone() => MemberwiseClone();
    }
}
