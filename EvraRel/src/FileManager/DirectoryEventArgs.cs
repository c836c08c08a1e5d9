using System;

namespace EvraRel.FileManager
{
	/// <summary>
	/// Directory is the root of a directory listing, or null when the device sent none.
	/// </summary>
	public class DirectoryEventArgs : EventArgs
	{
		public Directory Directory { get; private set; }

		public DirectoryEventArgs(Directory directory)
		{
			Directory = directory;
		}
	}
}
