using System;

namespace CommBase
{
	/// <summary>
	/// Represents a bitmask.
	/// </summary>
	public class Bitmask
	{

        /// <summary>
        /// Retuns the index of the first set bit in the bitmask.
        /// </summary>
        /// <param name="bitmask"></param>
        /// <returns>-1 when no bits are set</returns>
        public static int FirstBit(ulong bitmask)
        {
            // Bit indices count from the most significant bit: index 0 is the 0x8000000000000000
            // bit and index 63 is the 0x1 bit.
            return FirstBit(bitmask, 0, true);
        }

        /// <summary>
        /// Retuns the next index of the bit in the bitmask.
        /// </summary>
        /// <param name="bitmask"></param>
        /// <param name="start">The start index for check for the next bit.</param>
        /// <param name="isSet">Which state of the bit has to be found?</param>
        /// <returns>-1 when no (more) bits are set</returns>
        public static int FirstBit(ulong bitmask, int start, bool isSet)
        {
            // Scans from start up to bit 63. A start of 64 or more returns -1 at once. For
            // example, FirstBit(0x00F0000000000000, 0, true) is 8, and FirstBit(that, 8, false) is
            // 12.
            for (int c = start; c < 8 * sizeof(ulong); c++)
                if ((((1UL << ((sizeof(ulong) * 8) - 1 - c)) & bitmask) != 0) == isSet)
                    return c;
            return -1;
        }

        /// <summary>
        /// Byte 0 holds bits 0 to 7, the most significant byte of the mask. For example,
        /// 0x0000FF0000000000 has its first bit at 16, which gives byte 2.
        /// </summary>
        public static int FirstByte(ulong bitmask)
        {
            if (bitmask == 0)
                return -1;

            return (FirstBit(bitmask)) / 8;
        }


        /// <summary>
        /// Returns the bytes of data from the first byte the mask touches through the end. The mask
        /// only sets the start; later bits are not looked at.
        /// </summary>
        public static byte[] GetData(byte[] data, ulong bitmask)
        {
            int start = FirstByte(bitmask);
            
            if (start < 0 || start > data.Length)
                return new byte[0];

            byte[] result = new byte[data.Length - start];

            Array.Copy(data, start, result, 0, result.Length);

            return result;
        }
	}
}
