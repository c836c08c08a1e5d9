/*
 * Holds one output byte at offset 3, read through the output enum nested in
 * QuanoTia.V03.SysaTixSidStatePacket, then four reserve bytes at 4 to 7 and the little-endian
 * checksum at 8.
 */
using System;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class SysaTixSidStatePacket : ControlPacket, IHaveCheckSum
    {
        public byte _OutputData { get { return data[3]; } set { data[3] = value; } }
        public QuanoTia.V03.SysaTixSidStatePacket.OutputDataEnum OutputData { get { return (QuanoTia.V03.SysaTixSidStatePacket.OutputDataEnum)_OutputData; } set { _OutputData = (byte)value; } }
        /// <summary>
        /// The reserve bytes are exposed raw and are not interpreted by this class.
        /// </summary>
        public byte _Reserve1 { get { return data[4]; } set { data[4] = value; } }
        public byte _Reserve2 { get { return data[5]; } set { data[5] = value; } }
        public byte _Reserve3 { get { return data[6]; } set { data[6] = value; } }
        public byte _Reserve4 { get { return data[7]; } set { data[7] = value; } }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 8); } set { EndianHelpers.SetUInt16LittleEndian(data, 8, value); } }

        public SysaTixSidStatePacket() : base(PacketType.SysaTixSidState) { }
        public SysaTixSidStatePacket(ValbeVanPacket originalPacket) : this() { }
    }
}
