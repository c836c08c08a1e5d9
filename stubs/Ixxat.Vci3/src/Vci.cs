// Stands in for the device part of the IXXAT VCI 3 driver (namespace Ixxat.Vci3), a device: the
// device manager lists one virtual device, which never goes away, so the device list never
// signals a change. Only the members the IXXAT CAN plug-in (030) calls are here.
using System;
using System.Collections;
using System.Threading;
using Ixxat.Vci3.Bal;

namespace Ixxat.Vci3
{
	/// <summary>Entry point of the driver.</summary>
	public static class VciServer
	{
		private static readonly IVciDeviceManager manager= new VirtualDeviceManager();

		public static IVciDeviceManager GetDeviceManager()
		{
			return manager;
		}
	}

	public interface IVciDeviceManager
	{
		IVciDeviceList GetDeviceList();
	}

	/// <summary>The devices present; the assigned event is set whenever the list changes.</summary>
	public interface IVciDeviceList : IEnumerable
	{
		void AssignEvent(AutoResetEvent changeEvent);
	}

	public interface IVciDevice
	{
		/// <summary>Stable for a device across runs; its ToString() names it in settings.</summary>
		object UniqueHardwareId { get; }
		string Description { get; }
		string Manufacturer { get; }
		IBalObject OpenBusAccessLayer();
	}

	public class VciException : Exception
	{
		public VciException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	internal class VirtualDeviceManager : IVciDeviceManager, IVciDeviceList
	{
		private readonly IVciDevice[] devices= { new Bal.Can.VirtualCanDevice() };
		private AutoResetEvent changeEvent;

		public IVciDeviceList GetDeviceList()
		{
			return this;
		}

		public void AssignEvent(AutoResetEvent changeEvent)
		{
			this.changeEvent= changeEvent;
		}

		public IEnumerator GetEnumerator()
		{
			return devices.GetEnumerator();
		}
	}
}
