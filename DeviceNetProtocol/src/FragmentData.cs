using System;
using System.Text;

using CommBase.Protocol;
using CommBase;

namespace DeviceNetProtocol
{
	/// <summary>
	/// This class handels the representation of fragmented dtat such as acknowledge and download messages
	/// </summary>
	public class FragmentData : IServiceDescription
	{
		#region constructor
		/// <summary>
		/// Creates an instance of the class
		/// </summary>
		/// <param name="package">device net package</param>
		/// <param name="protocol">fragmenting protocol underlying device net</param>
		public FragmentData( IDeviceNetPackage package, ISubProtocol protocol )
		{
			this.package = package;

			int dataOffset = protocol != null ? Bitmask.FirstByte( protocol.DataBitmask ) : 0;

			// Everything after the data offset is kept as fragment payload, so a payload exactly
			// as long as the offset gives an empty array with length 0.
			data = new byte[package.CommPackage.Data.Length - dataOffset];
			Array.Copy( package.CommPackage.Data, dataOffset, data, 0, data.Length );
		}
		#endregion

		#region attributes
		private IDeviceNetPackage package;
		private byte[] data;

		private byte[] Data { get { return data; } }
		#endregion

		#region IServiceDescription Members

		/// <summary>
		/// Gets an array of <see cref="IField"/> containing the data about this package
		/// </summary>
		/// <returns>array of <see cref="IField"/></returns>
		public IField[] GetFields()
		{
			return new IField[] { 
				new Field( BitmaskDefs.CompleteMask, RM.GetString( "field.fragmentData" ), string.Format( RM.GetString( "bytes" ), ControlsBase.StringToBinary.ToString( Data ), Data.Length ), string.Empty ),
			};
		}

		/// <summary>
		/// Gets a description of this message
		/// </summary>
		public string Description
		{
			get
			{
				// The resource string takes the byte text as argument 0 and the byte count as
				// argument 1.
				return string.Format( RM.GetString( "fragBytes" ), ControlsBase.StringToBinary.ToString( Data ), Data.Length );
			}
		}
		#endregion
	}
}
