/*
 * Exposes an enum entry together with its integer lower and upper bounds.
 */
using Eds.DeviceNet;

namespace DeviceNetEdsEditor
{
    public interface IAmAEnum
    {
        EnumEntry EnumEntry { get; }
        int LowerBound { get; }
        int UpperBound { get; }
    }
}
