/*
 * Defines sentinel values for unset identifiers and the packages used for CAN frames that can't be
 * decoded. InvalidOrUnknownPackage wraps a raw frame, reports no node (-1) and no fields, and
 * describes the frame by its COB-ID plus the DLC for remote requests or the data bytes otherwise.
 * UnknownPackage is created only through Make, which also returns the single warning built by
 * CheckError.
 */
using System;
using CanUserFilter;
using CommBase;
using CommBase.Protocol;
using CanComm;
using Can;
using CanOpenProtocol;

namespace CanOpenProtocol
{
	public class Invalid
	{
		/// <summary>
		/// Invalid cob Id
		/// </summary>
		public const int CobId = -1;
		public const int SdoNumber = -1;
		public const int PdoNumber = -1;
		/// <summary>
		/// Identifiers of unsigned types use their type's maximum value as the unset marker.
		/// </summary>
		public const byte Node = System.Byte.MaxValue;
		public const ushort Index = ushort.MaxValue;
		public const byte SubIndex = System.Byte.MaxValue;
	}
	public class InvalidOrUnknownPackage : IPackage
	{
		private ICanPackage canPackage;
		protected InvalidOrUnknownPackage(ICanPackage canPackage)
		{
			this.canPackage = canPackage;
		}
		public IError[] CheckError()
		{
			string message;
			// Remote-request frames get their own warning text; the level is always Warning.
			if (((ICanPackage)this.CommPackage).RTR)
				message = RM.GetString("cao.analyze.error.invalid.rtr");
			else
				message = RM.GetString("cao.analyze.error.invalid");

			IError[] e = {new ErrorPackage(ErrorLevel.Warning, message, this, null, string.Empty)};
			return e;
		}
		public CommBase.Protocol.IField[] GetFields() { return null;}
		#region IPackage Members

		public IStream Stream
		{
			get { return null; }
		}

		public int Node
		{
			get { return -1; }
		}

		public string Description
		{
			get
			{
				if (((ICanPackage)CommPackage).RTR)
					return string.Format(RM.GetString("idRTR"),
						((ICanPackage)CommPackage).COBID,
						((ICanPackage)CommPackage).DLC);
				else
					return string.Format(RM.GetString("idData"),
						((ICanPackage)CommPackage).COBID,
						ControlsBase.StringToBinary.ToString(this.CommPackage.Data));
			}
		}

		public string Object
		{
			get { return string.Empty;}
		}

		public object Properties
		{
			get { return null;}
		}

		public ICommPackage CommPackage
		{
			get { return this.canPackage; }
		}

		#endregion

	}
	public class UnknownPackage : InvalidOrUnknownPackage, ICanOpenPackage, IPackage
	{
		private UnknownPackage(ICanPackage canPackage) : base(canPackage)
		{}

		public static UnknownPackage Make(ICanPackage canPackage, out IError[] error)
		{
			UnknownPackage package = new UnknownPackage(canPackage);
			error = package.CheckError();
			return package;
		}

		#region ICanOpenPackage Members

		public CanUserFilter.CanOpenInfo.KindOf KindOf
		{
			get { return CanUserFilter.CanOpenInfo.KindOf.Unknown; }
		}

		#endregion

		#region IPackage Members

		/// <summary>
		/// Because the class lists IPackage again, calls through IPackage get this text, while a
		/// reference typed as the base class still gets the empty string.
		/// </summary>
		public new string Object
		{
			get { return RM.GetString("cao.analyze.error.unknown"); }
		}

		#endregion
	}
}
