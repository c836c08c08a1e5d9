/*
 * Descriptive text for an item: its category, name and help.
 */
namespace Eds.DeviceNet.Reader
{
	public interface IStandard
	{
		string Category { get; }
		string Name { get; }
		string Help { get; }
	}
}
