/*
 * Event data holding a list, initially empty, of commands, each described by its name, whether it
 * has a send action, and its cyclic state.
 */
using System;
using System.Collections.Generic;


namespace CanOpenProtocol
{
	public class GetCommandsEventArgs : EventArgs
	{
		public List<Command> Commands { get; private set; } = new List<Command>();

		public class Command
		{
			public string Name { get; set; }

			public bool HasSendAction { get; set; }

			public bool IsCyclic { get; set; }

			public bool IsCyclicRunning { get; set; }
		}
	}
}
