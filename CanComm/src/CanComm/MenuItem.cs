namespace CanComm
{
	/// <summary>
	/// A command an IProvideMenu component offers for its menu.
	/// </summary>
	public class MenuItem
	{
	}
}
