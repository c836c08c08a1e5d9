/*
 * Contract for an object that supplies status bar text.
 */
namespace ControlsBase
{
	public interface IStatusBarText
	{
		string StatusText{get;}
	}
}
