/*
 * Recognizes a DeviceNet group 2, ID 6 request with service code 75 and breaks its payload into
 * labelled display fields. Check filters packages before construction, the constructor copies the
 * payload from the protocol's data offset onward, and GetFields decodes bytes 0 to 4 of that copy.
 */
using System;
using System.Text;
using CommBase.Protocol;
using CommBase;

namespace DeviceNetProtocol
{
	public class Allocate_MSCS_Request : IServiceDescription
	{
		#region constructors
		public Allocate_MSCS_Request( IDeviceNetPackage package, ISubProtocol protocol )
		{
			this.package = package;

			// The offset is the first byte covered by the protocol's data bitmask; with no
			// protocol the payload starts at byte 0.
			int dataOffset = protocol != null ? Bitmask.FirstByte( protocol.DataBitmask ) : 0;

			data = new byte[package.CommPackage.Data.Length - dataOffset];
			Array.Copy( package.CommPackage.Data, dataOffset, data, 0, data.Length );
		}
		#endregion

		#region attributes
		private IDeviceNetPackage package;
		private byte[] data;

		private byte[] Data { get {return data;} }
		#endregion

		#region public static members
		public static bool Check( IDeviceNetPackage package, ISubProtocol protocol )
		{
			if( protocol == null )
				return false;

			int dataOffset = protocol != null ? Bitmask.FirstByte( protocol.DataBitmask ) : 0;

			// Five payload bytes are required because GetFields reads Data[0] through Data[4].
			if( package.CommPackage.Data.Length < ( dataOffset + 5 ) || package.Group != 2 || package.ID != 6 )
				return false;

			// Bit 7 is the request/response flag and is masked off, so 0xCB also yields 75 and
			// passes.
			int serviceCode = package.CommPackage.Data[ dataOffset ] & 0x7F;
			if( serviceCode != 75 )
				return false;

			return true;
		}
		#endregion

		#region public members

		private readonly string[] allocationChoiceStrings 
			= new string[] { RM.GetString( "explicitMessage" ),
				RM.GetString( "polled" ), RM.GetString( "bitStrobed" ),
				RM.GetString( "multicastPolling" ), RM.GetString( "changeOfState" ),
				RM.GetString( "cyclic" ), RM.GetString( "acknowledgeSuppression" ), RM.GetString( "reserved" ) };

		/// <summary>
		/// Joins the names of every set bit, lowest bit first; 0x03 gives the first two names
		/// separated by a comma, and 0 gives an empty string.
		/// </summary>
		private string AllocationChoiceString( byte allocationChoice )
		{
			string ret = string.Empty;
			for( int i = 0; i < 8; i++ )
			{
				if( ( ( allocationChoice >> i ) & 1 ) == 0 )
					continue;

				if( ret.Length > 0 ) ret += ", "; //multiple conditions
				ret += allocationChoiceStrings[ i ];
			}
			return ret;
		}

		/// <summary>
		/// Byte 4 is split into two unused high bits and a six-bit MAC ID, e.g. 0x45 gives unused 1
		/// and MAC ID 5.
		/// </summary>
		public IField[] GetFields()
		{
			return new IField[] { 
				new Field( BitmaskDefs.Response, RM.GetString( "field.R/R" ), (((Data[ 0 ] >> 7) & 0x01)).ToString(), RM.GetString( "field.desc.R/R2" ) ),
				new Field( BitmaskDefs.ServiceCode, RM.GetString( "field.serviceCode" ), (Data[ 0 ] & 0x7F).ToString( "X" ), RM.GetString( "field.desc.serviceCode5" ) ),
				new Field( BitmaskDefs.ClassID , RM.GetString( "field.classID" ), Data[ 1 ].ToString( "X" ), RM.GetString( "field.desc.classID2" ) ),
				new Field( BitmaskDefs.InstanceID, RM.GetString( "field.instanceID" ), Data[ 2 ].ToString( "X" ), RM.GetString( "field.desc.instanceID2" )  ),
				new Field( 0x000000FF00000000u, RM.GetString( "field.allocationChoice" ),
					string.Format( "{0:X}, {1}", Data[ 3 ], AllocationChoiceString( Data[ 3 ] ) ), RM.GetString( "field.desc.allocationChoice" ) ),
				new Field( 0x00000000C0000000u, RM.GetString( "field.unused" ), (((Data[ 4 ] >> 6) & 0x03)).ToString( "X" ), "(0)" ),
				new Field( 0x000000003F000000u, RM.GetString( "field.allocator'sMACID" ), (Data[ 4] & 0x3F).ToString( "X" ), string.Empty ),    
			};
		}

		public string Description
		{
			get
			{
				return RM.GetString( "allocateMSCS" );
			}
		}
		#endregion
	}
}
