using System;

namespace CanComm
{
	/// <summary>
	/// Carries one CAN package with an event.
	/// </summary>
	public class CanPackageEventArgs : EventArgs
	{
		public CanPackageEventArgs(ICanPackage package)
		{
			Package = package;
		}

		public ICanPackage Package { get; }
	}
}
