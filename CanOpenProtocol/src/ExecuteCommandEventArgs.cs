/*
 * Event data carrying only the name of a command to execute.
 */
using System;

namespace CanOpenProtocol
{
	public class ExecuteCommandEventArgs : EventArgs
	{
		public string CommandName { get; set; }

	}
}
