/*
 * Wraps the three-byte header at the start of every control packet. Byte 0 is the version, byte 1
 * the telegram type and byte 2 a counter, and each property reads or writes its byte directly in
 * the one backing array.
 */
using System;

namespace QuanoTia.ControlCommunication
{
    public class ControlHeader
    {
        private byte[] rawData;

        /// <summary>
        /// Returns the backing array itself, so changes made through it reach the header.
        /// </summary>
        public byte[] RawData { get { return rawData; } }
        public byte Version { get { return rawData[0]; } set { rawData[0] = value; } }
        public byte TelegramType { get { return rawData[1]; } set { rawData[1] = value; } }
        public PacketType TelegramTypeEnum { get { return (PacketType)TelegramType; } set { TelegramType = (byte)value; } }
        public byte Counter { get { return rawData[2]; } set { rawData[2] = value; } }

        public ControlHeader()
        {
            rawData = new byte[3];
        }

        public void Fill(byte[] data)
        {
            // Copies only the first three bytes, so shorter input throws.
            Buffer.BlockCopy(data, 0, rawData, 0, rawData.Length);
        }
        public override string ToString()
        {
            return "ControlHeader";
        }
    }
}
