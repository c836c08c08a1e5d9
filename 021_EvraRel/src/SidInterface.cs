using ControlsBase;
using ValbeVanCommunication;

namespace EvraRel
{
	/// <summary>
	/// The SID gateway as a CAN interface, reached through its service on this machine (control
	/// port ControlPorts.SidService); otherwise like ValbeVanInterface.
	/// </summary>
	public class SidInterface : ValbeVanInterface
	{
		public SidInterface(IMessageWindow messageWindow)
			: base(messageWindow, ControlPorts.SidInterface, ControlPorts.SidService, "SelveRel SID", "SID")
		{
			Device = DeviceEnum.Sid;
		}
	}
}
