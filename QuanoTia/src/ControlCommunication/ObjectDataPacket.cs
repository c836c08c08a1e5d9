/*
 * Carries one block of a streamed object transfer in the ObjectData telegram. A 32-bit total byte
 * count sits at offset 3 and a 16-bit count of bytes used in this packet at 7. A fixed 512-byte
 * payload area starts at offset 9, with the checksum right after it.
 */
using System;
using System.Linq;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class ObjectDataPacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public ObjectDataPacket()
            : base(PacketType.ObjectData)
        {
        }

        public static readonly int StreamBlockSize = 512;
        /// <summary>
        /// Adds 11 bytes around the payload, 9 before it plus 2 for the checksum, so 512 + 11 = 523
        /// bytes in all.
        /// </summary>
        public static readonly int PacketSize = StreamBlockSize + 11;

        public uint ByteCountTotal
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 3);
            set => EndianHelpers.SetUInt32LittleEndian(data, 3, value);
        }

        public int ByteCountInPacket
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 7);
            private set => EndianHelpers.SetUInt16LittleEndian(data, 7, (ushort)value);
        }

        public byte[] ObjectData
        {
            // Always returns the full 512-byte area including unused trailing bytes, so callers
            // trim it with ByteCountInPacket.
            get => data.Skip(9).Take(StreamBlockSize).ToArray();
            set
            {
                if (value != null)
                {
                    // A 700-byte array stores 512 bytes and count 512; a 100-byte array stores 100
                    // bytes and count 100, leaving payload bytes from offset 109 on as they were.
                    ByteCountInPacket = value.Length > StreamBlockSize ? StreamBlockSize : value.Length;
                    Array.Copy(value, 0, data, 9, ByteCountInPacket);
                }
                else
                {
                    //This is the way to clear a block of memory
                    Array.Clear(data, 9, StreamBlockSize);
                }
            }
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, StreamBlockSize + 9);
            set => EndianHelpers.SetUInt16LittleEndian(data, StreamBlockSize + 9, value);
        }

        public override string ToString()
        {
            return "ObjectDataPacket";
        }
    }
}
