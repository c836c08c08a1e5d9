/*
 * Describes a decoded service by its text and decoded fields.
 */
using CommBase.Protocol;

namespace DeviceNetProtocol
{
	public interface IServiceDescription
	{
		IField[] GetFields();
		string Description { get; }
	}
}
