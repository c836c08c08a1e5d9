/*
 * One layer in a linked chain of DeviceNet sub-protocols, with its fields and its protocol and
 * data bit masks.
 */
using CommBase.Protocol;
using CommBase;
using CanComm;

namespace DeviceNetProtocol
{
	public interface ISubProtocol
	{
		string Name { get; }
		ulong ProtocolBitmask { get; }
		ulong DataBitmask { get; }
		IField[] GetFields();
		ISubProtocol SubProtocol { get; }
		bool StreamSegment(ICanPackage canPackage);
	}
}
