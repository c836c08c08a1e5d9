/*
 * Event data holding a text that says which operation timed out.
 */
using System;

namespace EvraRel.FileManager
{
	public class TimeoutEventArgs : EventArgs
	{
		public string Info { get; private set; }

		public TimeoutEventArgs(string info)
		{
			Info = info;
		}
	}
}
