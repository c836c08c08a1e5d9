/*
 * Event data pairing a stream with a name, both set once by the constructor.
 */
using System;

namespace EvraRel.FileManager
{
	public class StreamEventArgs : EventArgs
	{
		public string Name { get; private set; }

		public System.IO.Stream Stream { get; private set; }

		public StreamEventArgs(System.IO.Stream stream, string name)
		{
			Stream = stream;
			Name = name;
		}
	}
}
