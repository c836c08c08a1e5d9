namespace CanComm
{
	/// <summary>
	/// Index of the common entries at the start of an interface's status list (see CanStatus.CommonNames).
	/// </summary>
	public enum CommonStates { BusLoad, BypassStatus, Initialization, ReceiveBufferOverflow, Warning, BusOff }

	/// <summary>
	/// One named status value of a CAN interface.
	/// </summary>
	public class CanStatus
	{
		/// <summary>
		/// Names of the entries every interface reports first, in the order of CommonStates.
		/// </summary>
		public static readonly string[] CommonNames = {
			"Bus load", "Transmit pending", "Init mode", "Receive overflow", "Error warning", "Bus off"
		};

		public CanStatus(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public string Value { get; set; }
	}
}
