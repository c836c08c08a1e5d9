using System;

namespace Tools
{
    public static class Crc
    {
        /// <summary>
        /// CRC-16 as used by the CANopen SDO block transfer: MSB first, no final XOR.
        /// With initial value 0 and polynomial 0x1021, "123456789" gives 0x31C3.
        /// </summary>
        public static ushort CalcCrc16(byte[] data, ushort initialValue, ushort polynomial)
        {
            ushort crc = initialValue;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ polynomial);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
