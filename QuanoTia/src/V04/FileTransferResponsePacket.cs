using Tools;

namespace QuanoTia.V04
{
    /// <summary>
    /// Layout: function number at 3, a 32-bit unsigned return value at 4, a 32-bit signed one at 8,
    /// and the checksum at 12.
    /// </summary>
    public class FileTransferResponsePacket : ValbeVanPacket, IHaveCheckSum
    {
        public byte _FunctionNumber
        {
            get => data[3];
            set => data[3] = value;
        }

        public FileTransfer.RequestTypeEnum RequestType
        {
            get => (FileTransfer.RequestTypeEnum)_FunctionNumber;
            set => _FunctionNumber = (byte)value;
        }

        public uint _ReturnValue0
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 4);
            set => EndianHelpers.SetUInt32LittleEndian(data, 4, value);
        }

        /// <summary>
        /// Size is the same bytes as _ReturnValue0 under a second name, not a separate field.
        /// </summary>
        public uint Size { get => _ReturnValue0; set => _ReturnValue0 = value; }

        public int _ReturnValue1
        {
            get => EndianHelpers.GetInt32LittleEndian(data, 8);
            set => EndianHelpers.SetInt32LittleEndian(data, 8, value);
        }

        /// <summary>
        /// This checksum consists of the sum of every byte in the packet,
        /// right before the 16-bit checksum field (i.e. the first 12 bytes).
        /// If the calculation results in a value that does not fit into 16 bits,
        /// the high byte of the sum should be ignored.
        /// </summary>
        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 12);
            set => EndianHelpers.SetUInt16LittleEndian(data, 12, value);
        }

        public FileTransferResponsePacket() : base(PacketType.FileTransferResponse) { }
    }
}
