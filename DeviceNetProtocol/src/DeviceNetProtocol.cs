/*
 * Turns each incoming frame into a protocol package. Remote-request CAN frames return an
 * RtrPackage at once; other CAN frames become a DeviceNetPackage linked back to the frame. Every
 * open stream is then offered the frame, and the first non-null result wins. A new package still
 * at Status None joins the open streams.
 */
using CanComm;
using CommBase.Protocol;
using CommBase;
using System.Collections.Generic;

namespace DeviceNetProtocol
{
	public class DeviceNetProtocol : IProtocol
	{
		#region fields

		List<IStream> streams = new List<IStream>();

		#endregion fields

		#region constructor

		public DeviceNetProtocol()
		{
		}

		#endregion constructor

		#region methods

		public IPackage Analyze(ICommPackage canPackage, out IError[] error)
		{
			error = null;
			DeviceNetPackage package = null;
			var canPkg = canPackage as ICanPackage;

			if (canPkg != null)
			{
				if (canPkg.RTR)
				{
					return new RtrPackage(canPkg, out error);
				}

				package = new DeviceNetPackage(canPkg);
				canPkg.SetDeviceNet(package);
			}

			for (int index = 0; index < streams.Count; index++)
			{
				IStream stream = streams[index];
				try
				{
					var pkg = stream.StreamSegment(canPackage, out error);

					if (pkg != null)
					{
						return pkg;
					}
				}
				finally
				{
					// This runs on early return too, so a stream finished by this frame is
					// removed; index-- keeps the next stream from being skipped.
					if (stream.Status != Status.None)
					{
						this.streams.Remove(stream);
						index--;
					}
				}
			}

			if (package != null && package.Status == Status.None)
			{
				this.streams.Add(package);
			}

			return package;
		}

		#endregion methods
	}
}
