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
    internal sealed class SlaveBus : TestCanInterface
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
            Received(incoming);
        }

        public override bool Send(Can.ICanOutgoing package)
        {
            Sent(package);
            send.Invoke(bus, new[] { null, newFrame.Invoke(new object[] { (uint)package.COBID, package.Data }), 0 });
            return true;
        }

        public override string Name { get { return "DeviceNet slave bus"; } }
        public override bool Online { get { return true; } set { } }
        public override bool CAN20Aactive { get { return true; } set { } }
        public override object Clone() { return this; }

        public override void Dispose()
        {
            Active.Active = null;
            if (ownActive)
                Active.Dispose();
            // the bus thread of the stand-in runs until its process ends
            ((System.Threading.Thread)bus.GetType().GetField("thread", All).GetValue(bus)).Abort();
        }
    }
}
