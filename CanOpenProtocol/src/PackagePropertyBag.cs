/*
 * Presents any IPackage as read-only properties. Init registers specs for the name, the node, the
 * description and one spec per field from GetFields. OnGetValue fills each value on request by
 * reading the package again. When the ShowBits setting is on, field values are prefixed with their
 * bit pattern.
 */
using CommBase.Protocol;
using ControlsBase;

namespace CanOpenProtocol {
	public class PackagePropertyBag : CanPropertyBag {
		private IPackage package;

		public IPackage Package {
			get {
				return package;
			}
		}

		/// <summary>
		/// Adds no specs and leaves package null, which is how subclasses can build their own set.
		/// </summary>
		protected PackagePropertyBag() {
		}

		/// <summary>
		/// When small is true, only the name spec is added.
		/// </summary>
		protected PackagePropertyBag( IPackage package, bool small ) {
			Init( package, small );
		}


		public PackagePropertyBag(IPackage package) {
			Init( package, false );
		}

		private void Init( IPackage package, bool small ) {
			this.package = package;

			PropertySpec spec = new PropertySpec( RM.GetString( "properties.name" ), typeof( string ), RM.GetString( "properties.general" ), RM.GetString( "properties.desc.name" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );
			if ( small )
				return;
			// The node spec is omitted for node 0 and -1; for example, an NMT broadcast has node
			// 0.
			if ( package.Node != -1 && package.Node != 0 ) {
				spec = new PropertySpec( RM.GetString( "node" ), typeof( string ), RM.GetString( "properties.general" ), RM.GetString( "properties.desc.node" ) );
				spec.ReadOnly = true;
				base.Properties.Add( spec );
			}
			spec = new PropertySpec( RM.GetString( "properties.description" ), typeof( string ), RM.GetString( "properties.general" ), RM.GetString( "properties.desc.description" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );

			IField[] fields = package.GetFields();
			if ( fields != null ) {
				foreach ( IField field in fields ) {
					spec = new PropertySpec( field.Name, typeof( string ), RM.GetString( "properties.fields" ), field.Description );
					spec.ReadOnly = true;
					base.Properties.Add( spec );
				}
			}
		}

		protected override void OnGetValue( PropertySpecEventArgs e ) {
			string propertyName = e.Property.Name;
			// Field properties are matched by name against a fresh GetFields result, so the shown
			// values follow the current payload.
			if ( e.Property.Category == RM.GetString( "properties.fields" ) ) {
				foreach ( IField field in package.GetFields() ) {
					if ( field.Name != propertyName )
						continue;
					if ( ApplicationSettings.Settings.Instance.ShowBits
						&& field.Bits.Mask != 0
						&& ( package.CommPackage.Data.Length != 0 ) ) {
						string text = string.Empty;
						byte[] data = package.CommPackage.Data;
						for ( int byteIndex = 0; byteIndex < data.Length; byteIndex++ ) {
							for ( int i = 7; i >= 0; i-- ) {
								// The shift is (7 - byteIndex) * 8 + i, so byte 0 bit 7 maps to
								// mask bit 63 and byte 1 bit 0 maps to bit 48. Byte 0 is therefore
								// treated as the most significant byte of a 64-bit mask.
								ulong mask = ( ulong )1 << ( 7 - byteIndex ) * 8 + i;
								if ( ( field.Bits.Mask & mask ) == 0 )
									text += ".";
								else
									text += ( data[byteIndex] & ( 1 << i ) ) == 0 ? "0" : "1"; 
							}
							text += " ";
						}
						// Example: each byte produces eight characters ('.' outside the mask,
						// otherwise the bit value) followed by a space. The field value is then
						// appended in parentheses.
						e.Value = text + " (" + field.Value + ")";
					} else
						e.Value = field.Value;
					return;
				}
			}
			// Non-field properties are matched by their localized names. Anything else is left to
			// the base class.
			if ( propertyName == RM.GetString( "node" ) ) {
				e.Value = package.Node;
			} else if ( propertyName == RM.GetString( "properties.name" ) ) {
				e.Value = package.Object;
			} else if ( propertyName == RM.GetString( "properties.description" ) ) {
				e.Value = package.Description;
			} else
				base.OnGetValue( e );
		}
	}
}
