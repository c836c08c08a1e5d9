namespace SysaTix.ObjDir
{
	using System;

	/// <summary>
	/// EventArgs class for passing a text string
	/// </summary>
	public class TextEventArgs : System.EventArgs
	{
		/// <summary>
		/// Set only in the constructor; there is no setter.
		/// </summary>
		private string text;
		/// <summary>
		/// Gets the text passed with the event
		/// </summary>
		public string Text
		{
			get { return this.text;}
		}

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="text">Text to pass with the event</param>
		public TextEventArgs(string text)
		{
			this.text = text;
		}
	}
}
