/*
 * Serializable record of the registration data that BitTiming.CheckAuth verifies.
 */
using System;

namespace SysaTix
{
	[Serializable()]
	public class Auth
	{
		public string UserName;
		public string CompanyName;
		public string SerialNumber;
		public string HardwareID;
		public string Key;
	}
}
