using Tools;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// Layout: a 32-bit signed error code at 3 and the checksum at 7, giving a 9-byte packet.
    /// </summary>
    public class FileTransferErrorPacket : ControlPacket, IHaveCheckSum
    {
        public int _ErrorCode
        {
            get => EndianHelpers.GetInt32LittleEndian(data, 3);
            set => EndianHelpers.SetInt32LittleEndian(data, 3, value);
        }

        public ErrorEnum Error
        {
            // Codes other than None or Timeout still cast without error, so check for undefined
            // values before using them in a switch.
            get => (ErrorEnum)_ErrorCode;
            set => _ErrorCode = (int)value;
        }


        /// <summary>
        /// This checksum consists of the sum of every byte in the packet,
        /// right before the 16-bit checksum field (i.e. the first 7 bytes).
        /// If the calculation results in a value that does not fit into 16 bits,
        /// the high byte of the sum should be ignored.
        /// </summary>
        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 7);
            set => EndianHelpers.SetUInt16LittleEndian(data, 7, value);
        }

        public FileTransferErrorPacket() : base(PacketType.FileTransferError) { }

        public enum ErrorEnum : int
        {
            None,
            Timeout
        }
    }
}
