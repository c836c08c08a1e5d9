/*
 * Exposes whether the implementing item is a module.
 */
namespace Eds.DeviceNet.OptionalTypes
{
	interface IAmModule
	{
		bool Module { get; }
	}
}
