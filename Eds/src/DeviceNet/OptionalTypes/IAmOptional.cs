/*
 * Reports through Valid whether the implementing item is valid.
 */
namespace Eds.DeviceNet.OptionalTypes
{
	public interface IAmOptional
	{
		bool Valid { get; }
	}
}
