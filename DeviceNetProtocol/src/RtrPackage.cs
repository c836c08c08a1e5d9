/*
 * Represents a remote-request CAN frame, which carries no DeviceNet data. It reports an
 * Information-level error on creation and answers -1, empty text or null for every decoded member.
 * Its description uses only the frame's COB-ID and DLC.
 */
using CanComm;
using CommBase.Protocol;
using System;
using System.Text;

namespace DeviceNetProtocol
{
	class RtrPackage : IDeviceNetPackage
	{
		#region fields

		ICanPackage canPackage;

		#endregion fields

		#region constructors

		public RtrPackage(ICanPackage canPackage, out IError[] error)
		{
			this.canPackage = canPackage;
			// The out error is always this single informational entry, so Analyze hands it to the
			// caller along with the package.
			error = new IError[] { new ErrorPackage(ErrorLevel.Information, RM.GetString("error.rtr.name"), RM.GetString("error.rtr.description"), this, null) };
		}

		#endregion constructors

		public int DstNode => -1;

		public int Group => -1;

		public int ID => -1;

		public string IDText => string.Empty;

		public ISubProtocol SubProtocol => null;

		public ISubProtocol InnerProtocol => null;

		public IServiceDescription Service => null;

		public IField[] GetFields()
		{
			return null;
		}

		public IStream Stream => null;

		public int Node => -1;

		public string Description => string.Format(RM.GetString("package.rtr.description"), canPackage.COBID, canPackage.DLC);

		public string Object => string.Empty;

		public object Properties => null;
		public CommBase.ICommPackage CommPackage => canPackage;
	}
}
