/*
 * Converts between hex text and byte arrays for display. ToBinary parses space-separated hex
 * groups into bytes. The ToString overloads print bytes as uppercase digits padded to two
 * characters, grouped in blocks. ToASCII decodes bytes as ASCII text. INFINITE serves as a length
 * meaning up to the end of the array.
 */
using System;
using System.Collections;
using System.Text;

namespace ControlsBase
{
	public class StringToBinary
	{
		public const int INFINITE = 0x7fffffff;
		public static byte[] ToBinary(string str)
		{
			// Tokens are walked from last to first, and each is cut into two-character pieces from
			// its right end, so an odd-length token keeps its single leftover digit as the most
			// significant piece. The list is therefore in reverse order, which the store at 634
			// undoes. For example, "1 ABC" gives the list BC, A, 1 and the result bytes 01 0A BC.
			// Empty tokens from repeated spaces add nothing.
			string [] strList = str.Split(new char [] {' '});
			ArrayList list = new ArrayList();
			for (int i = strList.Length-1; i >= 0; i--)
			{
				string s = strList[i];
				while (s.Length > 2)
				{
					list.Add(s.Substring(s.Length-2));
					s = s.Substring(0, s.Length-2);
				}
				if (s.Length > 0)
					list.Add(s);
			}

			byte[] buf = new byte[list.Count];
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
                // A piece that is not valid hex becomes 0 instead of failing the whole conversion.
                try
                {
				    buf[count-i-1] = Convert.ToByte((string) list[i], 16);
                }
                catch (Exception ) 
                {
                    buf[count-i-1] = 0;
                }
			}
			return buf;
		}
		/// <summary>
		/// Convert a byte array into a string representation of the array
		/// </summary>
		public static string ToString(byte[] binary, int start, int length, int byteBlockSize, int baseMode = 16)
		{
            StringBuilder sb = new StringBuilder(binary.Length * 3 - (binary.Length>0?1:0));
			// A start past the end gives an empty string, and the length is clamped to the
			// remaining bytes, which is how INFINITE means the rest of the array.
			if (start >= binary.Length) 
                return String.Empty;
            if (start + length > binary.Length)
                length = binary.Length - start;

			for (int i = start; i < start+length; i++)
			{
                // A space follows every byteBlockSize-th byte except the last. With block size 2,
                // bytes 01 02 03 give "0102 03". Padding only reaches two characters, so 255 in
                // base 10 prints as "255".
                if (i == start + length -1 || (i-start) % byteBlockSize != byteBlockSize-1)
				    sb.Append(Convert.ToString(binary[i], baseMode).ToUpper().PadLeft(2, '0'));
                else
                    sb.Append(Convert.ToString(binary[i], baseMode).ToUpper().PadLeft(2, '0')).Append(' ');
			}
			return sb.ToString();
		}
        /// <summary>
        /// Convert a byte array into a string representation of the array
        /// </summary>
        public static string ToString(byte[] binary, int baseMode)
        {
            // Block size 1 puts a space between every byte of the whole array.
            return ToString(binary, 0, INFINITE, 1, baseMode);
        }
        /// <summary>
        /// Convert a byte array into a string representation of the array
        /// </summary>
        public static string ToString(byte[] binary)
        {
            return ToString(binary, 0, INFINITE, 1, 16);
        }
        /// <summary>
        /// Convert a byte array into an ASCII representation
        /// </summary>
        public static string ToASCII(byte[] binary)
		{
			return ToASCII(binary, 0, INFINITE);
		}
        public static string ToASCII(byte[] binary, int start, int length)
        {
            if (start >= binary.Length)
                return String.Empty;
            if (start + length > binary.Length)
                length = binary.Length - start;
            // Decodes with the .NET ASCII encoding, which turns bytes above 0x7F into '?'.
            string strHexadecimal = System.Text.Encoding.ASCII.GetString(binary, start, length);
            return strHexadecimal;
        }
    }
}
