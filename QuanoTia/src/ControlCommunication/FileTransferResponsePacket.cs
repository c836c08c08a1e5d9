/*
 * Lays out a file transfer reply after the three header bytes: the request type byte at 3, an
 * unsigned 32-bit return value at 4 that is also exposed as Size, a signed 32-bit second return
 * value at 8 and the checksum at 12, all little-endian.
 */
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class FileTransferResponsePacket : ControlPacket, IHaveCheckSum
    {
        public byte _FunctionNumber { get { return data[3]; } set { data[3] = value; } }
        public FileTransfer.RequestTypeEnum RequestType { get { return (FileTransfer.RequestTypeEnum)_FunctionNumber; } set { _FunctionNumber = (byte)value; } }
        public uint _ReturnValue0 { get { return EndianHelpers.GetUInt32LittleEndian(data, 4); } set { EndianHelpers.SetUInt32LittleEndian(data, 4, value); } }
        public uint Size { get { return _ReturnValue0; } set { _ReturnValue0 = value; } }
        public int _ReturnValue1 { get { return EndianHelpers.GetInt32LittleEndian(data, 8); } set { EndianHelpers.SetInt32LittleEndian(data, 8, value); } }
        public ushort CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 12); } set { EndianHelpers.SetUInt16LittleEndian(data, 12, value); } }

        public FileTransferResponsePacket() : base(PacketType.FileTransferResponse) { }
    }
}
