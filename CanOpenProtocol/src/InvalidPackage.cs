/*
 * Represents a CAN frame that could not be interpreted. One Make overload builds it from the raw
 * frame and takes its errors from the base CheckError. The other wraps an existing interpretation,
 * taking the frame from that interpretation's CommPackage. The wrapped interpretation is kept so
 * that its property bag can still be shown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ControlsBase;
using CommBase.Protocol;
using CanUserFilter;

namespace CanOpenProtocol {
	public class InvalidPackage : InvalidOrUnknownPackage, ICanOpenPackage {
		private IPackage interpretation;

		private InvalidPackage( CanComm.ICanPackage canPackage )
			: base( canPackage ) {
		}

		/// <summary>
		/// The frame comes from the wrapped package. If that package's CommPackage is not an
		/// ICanPackage, the base receives null.
		/// </summary>
		private InvalidPackage( IPackage p )
			: base( p.CommPackage as CanComm.ICanPackage ) {
			interpretation = p;

		}

		public static InvalidPackage Make( CanComm.ICanPackage canPackage, out IError[] error ) {
			InvalidPackage p = new InvalidPackage( canPackage );
			error = p.CheckError();
			return p;
		}

		public static InvalidPackage Make( IPackage p ) {
			InvalidPackage newp = new InvalidPackage( p );
			return newp;
		}

		public CanOpenInfo.KindOf KindOf {
			get { return CanOpenInfo.KindOf.Invalid; }
		}

		public string Object {
			get { return RM.GetString( "cao.analyze.error.invalid" ); }
		}

		public IPackage Interpretation {
			get {
				return interpretation;
			}
		}

		/// <summary>
		/// Returns null when there is no interpretation or its bag is not a PropertyBag. Otherwise
		/// the interpretation's bag is returned, and when it has a spec named properties.name, one
		/// more read-only spec with that same name is added under a category of a space plus
		/// properties.interpret.
		/// </summary>
		public object Properties {
			get {
				if ( Interpretation == null )
					return null;
				PropertyBag pb = Interpretation.Properties as PropertyBag;
				if ( pb == null )
					return null;
				PropertySpec ps;
				int index = pb.Properties.IndexOf( RM.GetString( "properties.name" ) );
				if ( index == -1 )
					return pb;
				ps = pb.Properties[index];
				PropertySpec spec = new PropertySpec( ps.Name, typeof( string ), " " + RM.GetString( "properties.interpret" ),
					RM.GetString( "properties.interpret.desc" ) );
				spec.ReadOnly = true;
				pb.Properties.Add( spec );
				return pb;
			}
		}
	}
}
