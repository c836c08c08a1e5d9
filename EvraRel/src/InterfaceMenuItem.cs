using MenuItem = CanComm.MenuItem;

namespace EvraRel
{
	/// <summary>
	/// A command of the interface's menu; ToString gives the text to show.
	/// </summary>
	public class InterfaceMenuItem : MenuItem
	{
		public string Text { get; private set; }

		public InterfaceMenuItem(string text)
		{
			Text = text;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
