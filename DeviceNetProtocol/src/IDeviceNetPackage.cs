/*
 * Decoded view of a DeviceNet frame: group, message ID, destination node, sub-protocol chain and
 * service.
 */
using CommBase.Protocol;
using CommBase;
using CanComm;

namespace DeviceNetProtocol
{
	public interface IDeviceNetPackage : IPackage
	{
		int DstNode { get; }
		int Group { get; }
		int ID { get; }
		string IDText { get; }
		ISubProtocol SubProtocol { get; }
		ISubProtocol InnerProtocol { get; }
		IServiceDescription Service { get; }
	}
}
