/*
 * Extends the package property bag for SDO packages. It adds the SDO number and the receive and
 * transmit SDO IDs. When the device's object directory knows the index, it also adds the data type
 * and decoded value. GetIndexAndSub looks up the directory entry, and AddPropertiesIdxSub stores
 * its data type in type and adds the specs. GetFields rewrites the index and subindex fields with
 * directory names and inserts descriptor fields after them. OnGetValue answers the SDO and
 * object-directory categories.
 */
using ControlsBase;
using System.Collections.Generic;
using System;
using System.Globalization;
using CommBase.Protocol;
using CommBase;

namespace CanOpenProtocol {
	internal class SdoPropertyBag : PackagePropertyBag {
		ISdo package;
		IDeviceInfo deviceInfo;
		/// <summary>
		/// A value of -1 means no data type is known, and then no type or value specs are added.
		/// </summary>
		int type = -1;

		public SdoPropertyBag( ISdo package, IDeviceInfo deviceInfo )
			: base( package ) {
			this.package = package;
			this.deviceInfo = deviceInfo;

			PropertySpec spec = new PropertySpec( RM.GetString( "properties.number" ), typeof( string ), RM.GetString( "properties.sdo" ), RM.GetString( "properties.desc.number" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );

			spec = new PropertySpec( RM.GetString( "properties.rsdoid" ), typeof( string ), RM.GetString( "properties.sdo" ), RM.GetString( "properties.desc.rsdoid" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );

			spec = new PropertySpec( RM.GetString( "properties.tsdoid" ), typeof( string ), RM.GetString( "properties.sdo" ), RM.GetString( "properties.desc.tsdoid" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );

			IIndex index;
			ISubIndex subIdx;

			GetIndexAndSub( out index, out subIdx );

			AddPropertiesIdxSub( index, subIdx );

		}

		/// <summary>
		/// Sets only package and deviceInfo. No specs are added and type stays -1, while GetFields
		/// still works because it needs only these two fields.
		/// </summary>
		public SdoPropertyBag( IDeviceInfo deviceInfo, ISdo package )
			: base() {
			this.package = package;
			this.deviceInfo = deviceInfo;

		}

		/// <summary>
		/// Overwrites fields[iIndex] and fields[iSubIdx] in the caller's array, keeping each mask
		/// and name. Descriptor fields are inserted after them when the directory entry has a
		/// description.
		/// </summary>
		public IField[] GetFields( IField[] fields, int iIndex, int iSubIdx ) {
			IIndex index;
			ISubIndex subIdx;

			GetIndexAndSub( out index, out subIdx );

			string indexStr;
			string indexLbl;
			string subStr;
			string subLbl;

			IField indexField = null;
			IField subField = null;

			if ( index == null ) {
				// Without a directory entry the raw index is shown as four hex digits, for example
				// 0x1018 gives "1018".
				indexStr = ( package as ISdoPackage ).Index.ToString( "X4", CultureInfo.CurrentUICulture );
				indexLbl = RM.GetString( "field.desc.objectIndex" );
			} else {
				if ( index.Description.Length > 0 )
					indexField = new Field( 0ul, RM.GetString( "properties.index.descriptor" ), index.Description, RM.GetString( "properties.index.desc.desc" ) );
				indexStr = index.Name + " (" + ( package as ISdoPackage ).Index.ToString( "X4" ) + ")";
				indexLbl = RM.GetString( "properties.index.desc" );
			}

			if ( subIdx != null ) {
				if ( subIdx.Description.Length > 0 )
					subField = new Field( 0ul, RM.GetString( "properties.subindex.descriptor" ), subIdx.Description, RM.GetString( "properties.subindex.desc.desc" ) );
				// A known subindex is shown unpadded next to its name (5 gives "5"). An unknown
				// one is padded to two digits (5 gives "05").
				subStr = subIdx.Name + " (" + ( package as ISdoPackage ).Subindex.ToString( "X" ) + ")";
				subLbl = RM.GetString( "properties.subidx.desc.name" );
			} else {
				subStr = ( package as ISdoPackage ).Subindex.ToString( "X2", CultureInfo.CurrentUICulture );
				subLbl = RM.GetString( "field.desc.objectSubindex" );
			}


			IField tf = fields[iIndex];
			fields[iIndex] = new Field( tf.Bits.Mask, tf.Name, indexStr, indexLbl );

			tf = fields[iSubIdx];
			fields[iSubIdx] = new Field( tf.Bits.Mask, tf.Name, subStr, subLbl );


			if ( indexField == null && subField == null )
				return fields;
			List<IField> fieldList = new List<IField>( fields );
			// The subindex descriptor is inserted first so that, when iIndex is below iSubIdx,
			// iIndex + 1 still points past the index field. Example: with iIndex 2 and iSubIdx 3,
			// the order becomes index, index descriptor, subindex, subindex descriptor.
			if ( subField != null )
				fieldList.Insert( iSubIdx + 1, subField );
			if ( indexField != null )
				fieldList.Insert( iIndex + 1, indexField );
			return fieldList.ToArray();
		}

		private void GetIndexAndSub( out IIndex index, out ISubIndex sub ) {
			index = null;
			sub = null;

			// Both outputs stay null without a device, a directory, or an ISdoProperty package.
			if ( deviceInfo == null || deviceInfo.ObjectDirectory == null || !( package is ISdoProperty ) )
				return;
			ISdoProperty p = package as ISdoProperty;
			index = deviceInfo.ObjectDirectory[p.Index];
			if ( index == null )
				return;
			// The subindex is looked up only when it is nonzero or the index has sub-entries. For
			// a simple entry with subindex 0, sub stays null and the index's own type is used.
			if ( p.Subindex > 0 || index.Length > 0 )
				sub = index[( byte )p.Subindex];
		}

		private void AddPropertiesIdxSub( IIndex index, ISubIndex subIdx ) {
			if ( index == null && subIdx == null )
				return;
			// A subindex data type takes precedence over the index's type.
			type = subIdx == null ? ( index == null ? -1 : index.DataType ) : subIdx.DataType;
			if ( type == -1 )
				return;

			PropertySpec spec = new PropertySpec( RM.GetString( "properties.sdo.type" ), typeof( string ), RM.GetString( "properties.objdir" ), RM.GetString( "properties.sdo.type.desc" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );

			spec = new PropertySpec( RM.GetString( "properties.sdo.value" ), typeof( string ), RM.GetString( "properties.objdir" ), RM.GetString( "properties.sdo.value.desc" ) );
			spec.ReadOnly = true;
			base.Properties.Add( spec );
		}

		protected override void OnGetValue( PropertySpecEventArgs e ) {
			string name = e.Property.Name;

			ISdoPackage p = package as ISdoPackage;

			if ( e.Property.Category == RM.GetString( "properties.sdo" ) ) {
				// The SDO number is shown one-based, so SdoNumber 0 is displayed as "1".
				if ( name == RM.GetString( "properties.number" ) )
					e.Value = ( ( package as ISdoPackage ).SdoNumber + 1 ).ToString( CultureInfo.CurrentUICulture );
				else if ( name == RM.GetString( "properties.rsdoid" ) )
					e.Value = package.RSdoID.ToString( "X", CultureInfo.CurrentUICulture );
				else if ( name == RM.GetString( "properties.tsdoid" ) )
					e.Value = package.TSdoID.ToString( "X", CultureInfo.CurrentUICulture );
			} else {
				if ( e.Property.Category == RM.GetString( "properties.objdir" ) ) {
					if ( name == RM.GetString( "properties.sdo.type" ) )
						e.Value = Formatter.Factory.Create( ( ushort )type ).Name;
					else if ( name == RM.GetString( "properties.sdo.value" ) ) {
						// The payload from GetData is decoded by the formatter created for the
						// stored type.
						byte[] be = ( p as ISdoProperty ).GetData();
						e.Value = ( ( DeviceNetObjectLibrary.INonameFormatter )Formatter.Factory.Create( ( ushort )type ) ).ToString( be );
					}
				}
				// Every non-SDO category also reaches the base, which resolves the general and
				// field properties.
				base.OnGetValue( e );
			}
		}
	}
}
