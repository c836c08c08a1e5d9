/*
 * Describes one gateway in a fixed layout after the three header bytes: part number and part
 * count, hardware serial, id and variant, three firmware versions, two 32-bit port values, a
 * ten-byte COM port name at 29, an info flag byte at 39 and the checksum at 40. Multi-byte fields
 * are little-endian. Every field is read and written directly in the packet buffer, so setting a
 * field changes what RawData returns.
 */
using System;
using System.Linq;
using System.Text;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class GatewayInfoPacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public ushort PartNo { get { return EndianHelpers.GetUInt16LittleEndian(data, 3); } set { EndianHelpers.SetUInt16LittleEndian(data, 3, value); } }
        public ushort Parts { get { return EndianHelpers.GetUInt16LittleEndian(data, 5); } set { EndianHelpers.SetUInt16LittleEndian(data, 5, value); } }
        public uint HwSerialNo { get { return EndianHelpers.GetUInt32LittleEndian(data, 7); } set { EndianHelpers.SetUInt32LittleEndian(data, 7, value); } }
        public ushort HwId { get { return EndianHelpers.GetUInt16LittleEndian(data, 11); } set { EndianHelpers.SetUInt16LittleEndian(data, 11, value); } }
        public ushort HwVariant { get { return EndianHelpers.GetUInt16LittleEndian(data, 13); } set { EndianHelpers.SetUInt16LittleEndian(data, 13, value); } }
        public ushort FwSystemVersion { get { return EndianHelpers.GetUInt16LittleEndian(data, 15); } set { EndianHelpers.SetUInt16LittleEndian(data, 15, value); } }
        public ushort FwBootloaderVersion { get { return EndianHelpers.GetUInt16LittleEndian(data, 17); } set { EndianHelpers.SetUInt16LittleEndian(data, 17, value); } }
        public ushort FwAppVersion { get { return EndianHelpers.GetUInt16LittleEndian(data, 19); } set { EndianHelpers.SetUInt16LittleEndian(data, 19, value); } }
        public byte Info { get { return data[39]; } set { data[39] = value; } }
        /// <summary>
        /// Bit 0 of the info byte; the setter clears and then sets only that bit, so HasError in
        /// bit 1 is kept, and Info 0x02 with IsActive set to true gives 0x03.
        /// </summary>
        public bool IsActive { get { return (Info & 0x01) > 0; } set { Info = (byte)((Info & ~0x01) | (value ? 0x01 : 0)); } }
        public bool HasError { get { return (Info & 0x02) > 0; } set { Info = (byte)((Info & ~0x02) | (value ? 0x02 : 0)); } }
        public uint Port1 { get { return EndianHelpers.GetUInt32LittleEndian(data, 21); } set { EndianHelpers.SetUInt32LittleEndian(data, 21, value); } }
        public uint Port2 { get { return EndianHelpers.GetUInt32LittleEndian(data, 25); } set { EndianHelpers.SetUInt32LittleEndian(data, 25, value); } }
        public string ComPortName
        {
            get
            {
                // Counts the bytes before the first zero within the ten-byte name field; bytes C,
                // O, M, 3, 0 give c of 4 and the name COM3, and a field with no zero yields all
                // ten bytes.
                int c = 0;
                for (; c < 10; c++)
                    if (data[29 + c] == 0)
                        break;
                return new string(Encoding.ASCII.GetString(data.Skip(29).Take(c).ToArray()).ToCharArray());
            }
            set
            {
                int c = 0;
                // Writes at most ten characters, each cut to its low byte; a null value throws
                // when its Length is read.
                while (c < (value.Length > 10 ? 10 : value.Length))
                {
                    data[29 + c] = (byte)value[c];
                    c++;
                }
            }
        }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 40); } set { EndianHelpers.SetUInt16LittleEndian(data, 40, value); } }

        public GatewayInfoPacket() : base(PacketType.GatewayInfo) { }
        public override string ToString()
        {
            return "GatewayInfoPacket";
        }
    }
}
