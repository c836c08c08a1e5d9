using System;

namespace EvraRel
{
	/// <summary>
	/// Progress of a running firmware update as a fraction from 0 to 1 (1 = finished).
	/// </summary>
	public class FirmwareUpdateRunningEventArgs : EventArgs
	{
		public double Progress { get; private set; }

		public FirmwareUpdateRunningEventArgs(double progress)
		{
			Progress = progress;
		}
	}
}
