/*
 * Lays out a file transfer request after the three header bytes: a function byte at 3 read as the
 * request type, a 32-bit little-endian parameter at 4, a 256-byte file field at 8, a second
 * 256-byte field for the local file at 264 and the checksum at 520. The text fields are ASCII and
 * end at the first zero byte or after 256 bytes.
 */
using System;
using System.Linq;
using System.Text;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class FileTransferRequestPacket : ControlPacket, IHaveCheckSum
    {
        public byte _FunctionNumber { get { return data[3]; } set { data[3] = value; } }
        public FileTransfer.RequestTypeEnum RequestType { get { return (FileTransfer.RequestTypeEnum)_FunctionNumber; } set { _FunctionNumber = (byte)value; } }
        public UInt32 _FunctionParameter { get { return EndianHelpers.GetUInt32LittleEndian(data, 4); } set { EndianHelpers.SetUInt32LittleEndian(data, 4, value); } }
        /// <summary>
        /// The getter tests the whole parameter for nonzero, while the setter changes only bit 0;
        /// for example, parameter 0 with Recursive set to true becomes 1.
        /// </summary>
        public bool Recursive { get { return _FunctionParameter != 0; } set { if (value) _FunctionParameter |= 1; else _FunctionParameter &= ~1u; } }
        /// <summary>
        /// A null value zeroes all 256 bytes; otherwise at most 256 bytes are copied to the start
        /// of the field.
        /// </summary>
        public byte[] FileDataBytes { get { return data.Skip(8).Take(256).ToArray(); } set { if (value == null) Array.Clear(data, 8, 256); else Array.Copy(value, 0, data, 8, value.Length > 256 ? 256 : value.Length); } }
        public byte[] FileDataBytesLocal { get { return data.Skip(264).Take(256).ToArray(); } set { if (value == null) Array.Clear(data, 264, 256); else Array.Copy(value, 0, data, 264, value.Length > 256 ? 256 : value.Length); } }
        /// <summary>
        /// Encoding.ASCII turns non-ASCII characters into '?' when writing; reading stops at the
        /// first zero byte, so bytes a, b, 0 give ab.
        /// </summary>
        public string FileData { get { return new string(Encoding.ASCII.GetString(FileDataBytes.TakeWhile(d => d != 0).ToArray()).ToCharArray()); } set { FileDataBytes = Encoding.ASCII.GetBytes(value); } }
        public string FileDataLocal { get { return new string(Encoding.ASCII.GetString(FileDataBytesLocal.TakeWhile(d => d != 0).ToArray()).ToCharArray()); } set { FileDataBytesLocal = Encoding.ASCII.GetBytes(value); } }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 520); } set { EndianHelpers.SetUInt16LittleEndian(data, 520, value); } }

        public FileTransferRequestPacket() : base(PacketType.FileTransferRequest) { }
    }
}
