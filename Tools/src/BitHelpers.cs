namespace Tools
{
    /// <summary>
    /// Bit shifts of byte arrays.
    /// </summary>
    public static class BitHelpers
    {
        /// <summary>
        /// The array shifted left by bits, read as one bit string (byte 0 first, most significant
        /// bit first): bit number bits becomes bit 0, zeros come in at the end. The array itself
        /// is not changed.
        /// </summary>
        public static byte[] SHL(byte[] data, int bits)
        {
            byte[] result = new byte[data.Length];
            int bytes = bits / 8;
            int rest = bits % 8;
            for (int i = 0; i < data.Length; i++)
            {
                int from = i + bytes;
                int value = from < data.Length ? data[from] << rest : 0;
                if (rest != 0 && from + 1 < data.Length)
                    value |= data[from + 1] >> (8 - rest);
                result[i] = (byte)value;
            }
            return result;
        }
    }
}
