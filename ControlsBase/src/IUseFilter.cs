/*
 * Contract for an object that exposes its filter manager.
 */
using CommBase.Filter;
using CommBase.Protocol;
using CommBase;

namespace ControlsBase
{
	public interface IUseFilter
	{
        IFilterManager Filter { get; }
    }
}
