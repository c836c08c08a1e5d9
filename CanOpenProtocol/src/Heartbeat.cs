/*
 * Interprets a CAN frame whose COB-ID lies in 0x701..0x77F as a heartbeat that carries one status
 * byte. The node number is the COB-ID minus 0x700. Check selects the frame, and Make builds the
 * package. When the payload is not exactly one byte, or that byte is not a State value, Make wraps
 * the package in an InvalidPackage and returns an interpretation error. The display members read
 * the payload again each time they are called.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System;
using CanUserFilter;
using CommBase.Protocol;

namespace CanOpenProtocol {
	public class Heartbeat : ICanOpenPackage {
		private CanComm.ICanPackage canPackage;

		/// <summary>
		/// Make tests the whole status byte against these values with Enum.IsDefined, so a byte
		/// with the top bit set, such as 0x85, fails validation.
		/// </summary>
		enum State : byte {
			Bootup = 0x00,
			Stopped = 0x04,
			Operational = 0x05,
			PreOperational = 0x7f
		};

		public static bool Check( CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo ) {
			return ( canPackage.COBID >= 0x700 + 1 ) && ( canPackage.COBID <= 0x77f );
		}

		public static IPackage Make( CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, out IError[] error ) {
			error = null;
			IPackage p = new Heartbeat( canPackage );
			if ( canPackage.Data.Length != 1 ) {
				p = InvalidPackage.Make( p );
				error =	new IError[] {
					new ErrorPackage(ErrorLevel.Interpretation, RM.GetString("cao.analyze.heartbeat.mustcontainstatus"), p, 
						null, RM.GetString("cao.analyze.heartbeat.desc"))}; 
			} else if ( !Enum.IsDefined( typeof( State ), canPackage.Data[0] ) ) {
				p = InvalidPackage.Make( p );
				error = new IError[] {
					new ErrorPackage(ErrorLevel.Interpretation, RM.GetString("cao.analyze.heartbeat.statusinvalid"), p, 
						null, RM.GetString("cao.analyze.heartbeat.desc"))};
			}
			return p;
		}

		public Heartbeat( CanComm.ICanPackage canPackage ) {
			this.canPackage = canPackage;
		}

		private string StatusText {
			get {
				if ( canPackage.Data.Length != 1 )
					return RM.GetString("invalid");
				// The top bit is masked off here, so 0x85 still reads as operational even though
				// Make rejected it. A byte of 0xFF masks to 0x7F, which reads as pre-operational.
				switch ( canPackage.Data[0] & 0x7f ) {
					case 0x00:
						return RM.GetString("status.bootup");
					case 0x04:
						return RM.GetString("status.stopped");
					case 0x05:
						return RM.GetString("status.operational");
					case 0x7f:
						return RM.GetString("status.preOperational");
					default:
						return RM.GetString("invalid");
				}
			}
		}

		public IStream Stream {
			get { return null; }
		}

		public int Node {
			// Example: COB-ID 0x705 gives node 5.
			get { return canPackage.COBID - 0x700; }
		}

		public string Object {
			get { return "Heartbeat"; }
		}

		public string Description {
			get { return string.Format(RM.GetString("nodeNoNo"), Node, StatusText); }
		}

		public CommBase.ICommPackage CommPackage {
			get { return canPackage; }
		}

		public IField[] GetFields() {
			if ( canPackage.Data.Length < 1 )
				return null;
			// Bit 0x80 is shown as a reserved field with value "1" or "0", and the low seven bits
			// are shown as the status text.
			return new IField[] {
				new Field( 0x80ul, "r", ( canPackage.Data[0] & 0x80) == 0x80 ? "1":"0", RM.GetString("reserved") ),
				new Field( 0x7ful, "s", StatusText , RM.GetString("deviceStatus"))
			};
		}

		public object Properties {
			get {
				return new PackagePropertyBag( this );
			}
		}

		public CanOpenInfo.KindOf KindOf {
			get { return CanOpenInfo.KindOf.HeartBeat; }
		}
	}
}
