using System;

namespace EvraRel
{
	/// <summary>
	/// Names the gateway (by its hardware serial number) that has connected or disconnected.
	/// </summary>
	public class DeviceConnectedStateChanged : EventArgs
	{
		public uint HwSerialNo { get; private set; }

		public DeviceConnectedStateChanged(int hwSerialNo)
		{
			HwSerialNo = (uint)hwSerialNo;
		}
	}
}
