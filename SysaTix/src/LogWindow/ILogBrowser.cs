/*
 * Contract for opening a CAN log for browsing, with an optional filter manager.
 */
using CanComm;
using CanComm.Filter;

namespace SysaTix.LogWindow
{
	public interface ILogBrowser
	{
		void BrowseLogFile( ICanLog canLog, FilterManager filterManager = null );
	}
}
