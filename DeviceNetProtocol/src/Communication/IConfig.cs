/*
 * Connection settings shared by the blocking DeviceNet exchanges: interface, nodes, timeout.
 */
using CanComm;

namespace DeviceNetProtocol.Communication
{
	public interface IConfig
	{
		ActiveCanInterface CanInterface { get; }
		int ToolNode { get; }
		int DstNode { get; }
		int Timeout { get; set; }
	}
}
