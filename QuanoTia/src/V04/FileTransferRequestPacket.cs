/*
 * Maps the file transfer request telegram onto the inherited data buffer. A request type byte sits
 * at offset 3 and a 32-bit little-endian parameter at 4–7, whose bit 0 is written by Recursive. A
 * 256-byte ASCII area spans 8–263, followed by the checksum at 264–265. FileData is the string
 * view over FileDataBytes, which handles the length limit and null.
 */
using System;
using System.Linq;
using System.Text;
using Tools;

namespace QuanoTia.V04
{
    public class FileTransferRequestPacket : ValbeVanPacket, IHaveCheckSum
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

        public uint _FunctionParameter
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 4);
            set => EndianHelpers.SetUInt32LittleEndian(data, 4, value);
        }

        public bool Recursive
        {
            get => _FunctionParameter != 0;
            set => _FunctionParameter = value ? _FunctionParameter | 1u : _FunctionParameter & ~1u;
        }

        public byte[] FileDataBytes
        {
            get => data.Skip(8).Take(256).ToArray();
            set
            {
                if (value != null)
                {
                    // Copies at most 256 bytes; a shorter array overwrites only its own length.
                    Array.Copy(value, 0, data, 8, value.Length > 256 ? 256 : value.Length);
                }
                else
                {
                    Array.Clear(data, 8, 256);
                }
            }
        }

        public string FileData
        {
            // Stops at the first zero byte, so "a.txt" followed by zeros reads back as "a.txt".
            get => Encoding.ASCII.GetString(FileDataBytes.TakeWhile(d => d != 0).ToArray());
            // ASCII encoding turns non-ASCII characters into '?' before the 256-byte limit
            // applies.
            set => FileDataBytes = Encoding.ASCII.GetBytes(value);
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 264);
            set => EndianHelpers.SetUInt16LittleEndian(data, 264, value);
        }

        public FileTransferRequestPacket() : base(PacketType.FileTransferRequest) { }
    }
}
