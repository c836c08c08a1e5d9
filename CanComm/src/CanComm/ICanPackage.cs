/*
 * A CAN frame with its COBID, RTR and DLC values, plus CANopen and DeviceNet decodings that can be
 * attached after it is created.
 */
using System;
using CommBase;
using CommBase.Protocol;

namespace CanComm {
	public interface ICanPackage : CommBase.ICommPackage, ICloneable {
		int COBID { get; }
		bool RTR { get; }
		byte DLC { get; }
		IPackage CanOpen { get; }
		IPackage DeviceNet { get; }
    void SetCanOpen(IPackage package);
    void SetDeviceNet(IPackage package);
  }
}
