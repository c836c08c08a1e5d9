/*
 * Interprets frames with COB-ID 0 as NMT commands. Byte 0 holds the command specifier and byte 1
 * holds the target node, where 0 means broadcast. Make flags any length other than two bytes.
 * Shorter frames become an InvalidPackage at interpretation level, while longer frames keep the
 * Nmt interpretation and get an error-level message. Node returns 0xFF when there is no node byte,
 * and GetFields shows that value as invalid.
 */
using System.ComponentModel;
using System.Windows.Forms;
using CanUserFilter;
using CommBase.Protocol;
using System.Globalization;

namespace CanOpenProtocol {
	public class Nmt : ICanOpenPackage {
		private CanComm.ICanPackage canPackage;

		public static bool Check( CanComm.ICanPackage canPackage ) {
			return canPackage.COBID == 0;
		}

		public static IPackage Make( CanComm.ICanPackage canPackage, out IError[] error ) {
			error = null;
			IPackage p = new Nmt( canPackage );
			if ( canPackage.Data.Length != 2 ) {
				string msg = RM.GetString( "cao.analyze.error.nmt.length" );
				// Example: a one-byte frame is an interpretation error and is wrapped, while a
				// three-byte frame stays an Nmt with an Error-level message.
				ErrorLevel level = ( canPackage.Data.Length < 2 ) ? ErrorLevel.Interpretation : ErrorLevel.Error;
				if ( level == ErrorLevel.Interpretation )
					p = InvalidPackage.Make( p );
				CommBase.Protocol.IError[] err = new ErrorPackage[] {
					new ErrorPackage( level, msg, p, null, string.Empty )
				};
				error = err;
			}
			return p;
		}

		private Nmt( CanComm.ICanPackage canPackage ) {
			this.canPackage = canPackage;
		}

		private string CSText {
			get {
				if ( canPackage.Data.Length == 0 )
					return string.Format( RM.GetString( "cancmd.unknownCommandSpecifier" ), Node );
				string addition = "";
				// The node suffix is added only when there are exactly two bytes. A byte of 0
				// reads as broadcast, and 1..255 reads as that node number.
				if ( canPackage.Data.Length == 2 ) {
					if ( canPackage.Data[1] == 0 )
						addition = " " + RM.GetString( "broadcast" );
					else if ( canPackage.Data[1] > 0 )
						addition = " " + string.Format( RM.GetString( "nodeNo" ), canPackage.Data[1] );
				}
				switch ( canPackage.Data[0] ) {
					case 0x01:
						return RM.GetString( "cancmd.start" ) + addition;
					case 0x02:
						return RM.GetString( "cancmd.stop" ) + addition;
					case 0x80:
						return RM.GetString( "cancmd.enterPreOperational" ) + addition;
					case 0x81:
						return RM.GetString( "cancmd.resetNode" ) + addition;
					case 0x82:
						return RM.GetString( "cancmd.resetCommunication" ) + addition;
					default:
						// The unknown-specifier text is formatted with Node, not with the
						// specifier byte, so a one-byte frame prints 255.
						return string.Format( RM.GetString( "cancmd.unknownCommandSpecifier" ), Node );
				}
			}
		}

		public IStream Stream {
			get { return null; }
		}

		public CommBase.ICommPackage CommPackage {
			get { return canPackage; }
		}

		public int Node {
			get {
				// 0xFF is returned for frames shorter than two bytes, and GetFields shows that
				// value as invalid.
				return ( canPackage.Data.Length > 1 ) ? canPackage.Data[1] : 0xff;
			}
		}

		public string Object {
			get { return "NMT"; }
		}

		public string Description {
			get { return CSText; }
		}

		public IField[] GetFields() {
			string nodeText;
			switch ( Node ) {
				case 0:
					nodeText = RM.GetString( "broadcast" ); break;
				case 0xff:
					nodeText = RM.GetString( "invalid" ); break;
				default:
					nodeText = Node.ToString( CultureInfo.CurrentUICulture ); break;
			}
			// Both fields use the CSText and Node logic above, so the field values match
			// Description.
			return new IField[] {
				new Field( 0xff00ul, RM.GetString("node"), nodeText,RM.GetString("nodeModifiedByThisCommand") ),			
				new Field( 0xfful, RM.GetString("commandSpecifier"), CSText,RM.GetString("nmtCommandIndicated") )
				};
		}

		public object Properties {
			get {
				return new PackagePropertyBag( this );
			}
		}

		public CanOpenInfo.KindOf KindOf {
			get { return CanOpenInfo.KindOf.Nmt; }
		}


	}
}
