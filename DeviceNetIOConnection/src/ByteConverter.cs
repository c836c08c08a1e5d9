/*
 * Converts a 16-bit unsigned value to and from a two-byte little-endian array, low byte first; any
 * other array length throws OverflowException.
 */
using System;

namespace DeviceNetIOConnection
{
	class ByteConverter
	{
		public static UInt16 ToUShort( byte[] data)
		{
			if( data.Length != 2)
				throw new OverflowException();

			return (UInt16) (data[0] | (data[1] << 8));
		}

		public static byte[] ToByteArray( UInt16 value)
		{
			return new byte[] { (byte) (value & 0xFF), (byte) ((value >> 8) & 0xFF) };
		}
	}
}
