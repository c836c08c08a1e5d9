/*
 * Receive-PDO form of Pdo: it resolves the PDO number through the device's RPDO table and sets
 * rxPdo, so mapping, naming and checks use receive PDOs.
 */
using System;

using CommBase;
using CommBase.Protocol;

namespace CanOpenProtocol
{
	/// <summary>
	/// CanPackage with RPDO-Type.
	/// </summary>
	public class RPdo: Pdo
	{
		private RPdo(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo bi): base(canPackage, deviceInfo, bi)
		{
			rxPdo = true;
		}
		
		public static IPackage Make(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo bi, out IError[] error)
		{
			RPdo ret = new RPdo(canPackage, deviceInfo, bi);
			return Pdo.Check(ret, out error);
		}

		/// <summary>
		/// Runs inside the base constructor, before rxPdo is set.
		/// </summary>
		protected override int GetPdoFromCobId()
		{
			return deviceInfo.GetRPdoFromCobID(((CanComm.ICanPackage)CommPackage).COBID);
		}
	}
}
