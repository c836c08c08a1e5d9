/*
 * Event data carrying a progress value and the maximum it counts toward, both fixed at
 * construction.
 */
using System;

namespace EvraRel.FileManager
{
	public class ProgressEventArgs : EventArgs
	{
		public int Value { get; private set; }

		public int Maximum { get; private set; }

		public ProgressEventArgs(int value, int maximum)
		{
			Value = value;
			Maximum = maximum;
		}
	}
}
