using System;
using System.IO;
using System.Reflection;
using CanComm;
using CommBase;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// A CAN interface on the device stand-in's own bus (Usb2CanDevice.exe, run in-process) with
    /// its DeviceNet slave, MAC 10, on it: what the tool sends reaches the slave, what the slave
    /// answers comes in. Active is an ActiveCanInterface on it with the DeviceNet decoder, as the
    /// main window sets it up.
    /// </summary>
    internal sealed class SlaveBus : ICanInterface
    {
        public const int Mac = 10, Tool = 63;
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly Assembly Device = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Usb2CanDevice.exe"));
        private readonly object bus;
        private readonly ConstructorInfo newFrame = Device.GetType("Usb2CanDevice.CanFrame").GetConstructor(new[] { typeof(uint), typeof(byte[]) });
        private readonly MethodInfo send;

        public readonly ActiveCanInterface Active;
        private readonly bool ownActive;

        public SlaveBus(ActiveCanInterface active = null)
        {
            Type busType = Device.GetType("Usb2CanDevice.CanBus");
            bus = Activator.CreateInstance(busType, All, null, new object[] { 250000u }, null);
            busType.GetMethod("Add").Invoke(bus, new[] { Activator.CreateInstance(Device.GetType("Usb2CanDevice.DeviceNetSlave"), All, null, new[] { bus, (byte)Mac }, null) });
            EventInfo transmitted = busType.GetEvent("Transmitted");
            transmitted.AddEventHandler(bus, Delegate.CreateDelegate(transmitted.EventHandlerType, this, GetType().GetMethod("Transmitted", All)));
            send = busType.GetMethod("Send");
            busType.GetMethod("Start").Invoke(bus, null);
            ownActive = active == null;
            Active = active ?? new ActiveCanInterface { DeviceNet = new DeviceNetProtocol.DeviceNetProtocol() };
            Active.Active = this;
        }

        /// <summary>
        /// The program's interface manager, made anew: a closed main window disposes the one it used.
        /// </summary>
        public static CanInterfaceManager FreshManager()
        {
            typeof(CanInterfaceManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return (CanInterfaceManager)CanInterfaceManager.Instance;
        }

        private void Transmitted(object frame, object sender)
        {
            if (sender == null)
                return; // our own frame
            Type type = frame.GetType();
            var incoming = new CanIncoming((int)(uint)type.GetField("Id").GetValue(frame), (byte[])type.GetField("Data").GetValue(frame), DateTime.Now);
            PackageReceivedUnfiltered?.Invoke(new Can.ICanIncoming[] { incoming });
        }

        public bool Send(Can.ICanOutgoing package)
        {
            PackageSent?.Invoke(package);
            send.Invoke(bus, new[] { null, newFrame.Invoke(new object[] { (uint)package.COBID, package.Data }), 0 });
            return true;
        }

        public event Can.Delegates.CanOutgoing PackageSent;
        public event Can.Delegates.CanOutgoingError PackageSendError { add { } remove { } }
        public event Can.Delegates.CanIncoming PackageReceivedUnfiltered;

        public string Name { get { return "DeviceNet slave bus"; } }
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
            if (ownActive)
                Active.Dispose();
            // the bus thread of the stand-in runs until its process ends
            ((System.Threading.Thread)bus.GetType().GetField("thread", All).GetValue(bus)).Abort();
        }
    }
}
