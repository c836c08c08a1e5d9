/*
 * Interprets the reply to a NodeguardRequest: one byte whose bit 0x80 is the toggle bit and whose
 * low seven bits hold the state. Check matches the reply by node number alone. Make reports a
 * wrong length (interpretation level if empty, error level if longer) or an unknown state. Unlike
 * Heartbeat, Make still returns the NodeguardResponse itself when it reports errors.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CanUserFilter;
using CommBase.Protocol;

namespace CanOpenProtocol {
	class NodeguardResponse : ICanOpenPackage {
		NodeguardRequest stream;
		CanComm.ICanPackage canPackage;

		/// <summary>
		/// No bootup value is listed, so a state of 0x00 is reported as invalid.
		/// </summary>
		enum State : byte {
			Stopped = 0x04,
			Operational = 0x05,
			PreOperational = 0x7f
		};

		public static bool Check( NodeguardRequest stream, CanComm.ICanPackage canPackage ) {
			return ( canPackage.COBID - 0x700 == stream.Node );
		}

		private NodeguardResponse( NodeguardRequest stream, CanComm.ICanPackage canPackage ) {
			this.stream = stream;
			this.canPackage = canPackage;

		}

		public static IPackage Make( NodeguardRequest stream, CanComm.ICanPackage canPackage, out IError[] error ) {
			error = null;
			IPackage p = new NodeguardResponse( stream, canPackage );
			if ( canPackage.Data.Length != 1 ) {
				string msg = RM.GetString( "cao.analyze.error.nodeguard.length" );
				// Example: zero bytes gives an Interpretation error, and two bytes gives an Error.
				ErrorLevel level = ( canPackage.Data.Length == 0 ) ? ErrorLevel.Interpretation : ErrorLevel.Error;
				CommBase.Protocol.IError[] err = new ErrorPackage[] {
					new ErrorPackage( level, msg, p, null, RM.GetString("cao.analyze.error.nodeguard.desc") )
				};
				error = err;
			} else
				if ( !Enum.IsDefined( typeof( State ), ( byte )( canPackage.Data[0] & 0x7f ) ) ) {
					error = new IError[] {
						new ErrorPackage(ErrorLevel.Interpretation, RM.GetString("cao.analyze.error.nodeguard.statusinvalid"), p,
							null,RM.GetString("cao.analyze.error.nodeguard.desc")) };
				}
			return p;
		}

		private bool T {
			// With an empty payload the toggle reads as false instead of indexing past the end.
			get { return ( canPackage.Data.Length == 0 ) ? false : ( canPackage.Data[0] & 0x80 ) == 0x80; }
		}

		public string Status {
			get {
				if ( canPackage.Data.Length == 0 )
					return RM.GetString("invalid");
				// The mask means the toggle bit never affects the decoded state.
				switch ( canPackage.Data[0] & 0x7f ) {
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
			get { return stream; }
		}

		public int Node {
			get { return canPackage.COBID - 0x700; }
		}

		public string Object {
			get { return "Nodeguard response"; }
		}

		public string Description {
			get { return string.Format( RM.GetString("nodeNoNo"), Node, Status); }
		}

		public CommBase.ICommPackage CommPackage {
			get { return canPackage; }
		}

		public IField[] GetFields() {
			// Safe on an empty payload because both T and Status check the length first.
			return new IField[] {
				new Field( 0x80ul, "t", (T)? "1":"0", RM.GetString("toggleBit") ),
				new Field( 0x7ful, "s", Status , RM.GetString("deviceStatus"))
			};
		}

		public object Properties {
			get {
				return new PackagePropertyBag( this );
			}
		}

		public CanOpenInfo.KindOf KindOf {
			get { return CanOpenInfo.KindOf.NodeguardResponse; }
		}
	}
}
