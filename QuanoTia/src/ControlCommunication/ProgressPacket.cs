using Tools;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// Layout: current value at 3, maximum at 7 and checksum at 11. Both are 32-bit unsigned, and a
    /// maximum of 0 has to be handled before computing a ratio.
    /// </summary>
    public class ProgressPacket : ControlPacket, IHaveCheckSum
    {
        public uint _Actual
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 3);
            set => EndianHelpers.SetUInt32LittleEndian(data, 3, value);
        }

        public uint Actual { get => _Actual; set => _Actual = value; }

        public uint _Maximum
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 7);
            set => EndianHelpers.SetUInt32LittleEndian(data, 7, value);
        }

        public uint Maximum { get => _Maximum; set => _Maximum = value; }

        /// <summary>
        /// This checksum consists of the sum of every byte in the packet,
        /// right before the 16-bit checksum field (i.e. the first 11 bytes).
        /// If the calculation results in a value that does not fit into 16 bits,
        /// the high byte of the sum should be ignored.
        /// </summary>
        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 11);
            set => EndianHelpers.SetUInt16LittleEndian(data, 11, value);
        }
        
        public ProgressPacket() : base(PacketType.ProgressPacket) { }
    }
}
