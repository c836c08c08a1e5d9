/*
 * Exposes one output byte and a checksum, and reads the byte by a plain cast as an enum taken from
 * another packet type.
 */
using System;
using Tools;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// Layout: output byte at 3, checksum at 4-5. The output enum comes from
    /// QuanoTia.SysaTixStatePacket.
    /// </summary>
    public class SysaTixStatePacket : ControlPacket, IHaveCheckSum
    {
        public byte _OutputData { get { return data[3]; } set { data[3] = value; } }
        /// <summary>
        /// No range check is made, so a byte with no named member comes back as an unnamed enum
        /// value instead of being rejected.
        /// </summary>
        public QuanoTia.SysaTixStatePacket.OutputDataEnum OutputData { get { return (QuanoTia.SysaTixStatePacket.OutputDataEnum)_OutputData; } set { _OutputData = (byte)value; } }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 4); } set { EndianHelpers.SetUInt16LittleEndian(data, 4, value); } }

        public SysaTixStatePacket() : base(PacketType.SysaTixState) { }
        public SysaTixStatePacket(ValbeVanPacket originalPacket) : this() { }
    }
}
