/*
 * Reads and writes single bits and little-endian 16- and 32-bit integers at a given byte offset in
 * a caller-supplied array; the setters change that array in place.
 */
using System;

namespace CommBase
{
	/// <summary>
	/// Provides functions to access values stored in a byte array.
	/// </summary>
	public class ByteArrayValueHelper
	{
		/// <summary>
		/// Bit offset 0 is the least significant bit, so byte 0x04 with bitOffset 2 gives true.
		/// </summary>
		public static bool GetBit(byte[] data, int byteOffset, int bitOffset)
		{
			return Convert.ToBoolean((data[byteOffset] >> bitOffset) & 0x01);
		}
		public static void SetBit(byte[] data, int byteOffset, int bitOffset, bool val)
		{
			// The bit is cleared first so that a false value takes effect; an OR alone could only
			// set it.
			data[byteOffset] &= (byte)~(1 << bitOffset);
			data[byteOffset] |= (byte)(Convert.ToByte(val) << bitOffset);
		}

		public static Int16 GetINT16(byte[] data, int byteOffset)
		{
			// A read that would run past the end of the array returns 0 instead of throwing.
			if (data.Length < byteOffset + 2)
				return 0;
			// The low byte comes first, so bytes 0x34, 0x12 give 0x1234.
			return (Int16)((data[byteOffset + 1] << 8) + data[byteOffset]);
		}
		public static void SetINT16(byte[] data, int byteOffset, Int16 val)
		{
			// A write that does not fit is skipped, and the array stays unchanged.
			if (data.Length < byteOffset + 2)
				return;
			data[byteOffset + 1] = (byte)(val >> 8);
			data[byteOffset] = (byte)(val & 0xff);
		}

		public static Int32 GetINT32(byte[] data, int byteOffset)
		{
			if (data.Length < byteOffset + 4)
				return 0;
			return (data[byteOffset + 3] << 24) + (data[byteOffset + 2] << 16) + (data[byteOffset + 1] << 8) + data[byteOffset];
		}
		public static void SetINT32(byte[] data, int byteOffset, Int32 val)
		{
			if (data.Length < byteOffset + 4)
				return;
			data[byteOffset + 3] = (byte)(val >> 24);
			data[byteOffset + 2] = (byte)((val >> 16) & 0xff);
			data[byteOffset + 1] = (byte)((val >> 8) & 0xff);
			data[byteOffset] = (byte)(val & 0xff);
		}
	}
}
