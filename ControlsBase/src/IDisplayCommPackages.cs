/*
 * Contract for a view told which communication packages to select.
 */
using CommBase;

namespace ControlsBase
{
	public interface IDisplayCommPackages
	{
		void Select(ICommPackage []packages);
	}
}
