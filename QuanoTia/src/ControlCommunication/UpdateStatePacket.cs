/*
 * Reports the state of an update: the file type as a 32-bit value at 3, the current and total
 * update packet numbers at 7 and 11, a flag byte at 15 and the checksum at 16, with all multi-byte
 * fields little-endian.
 */
using System;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class UpdateStatePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        /// <summary>
        /// Stored as 0, 1 and 2 in a four-byte field, so only the low byte is nonzero for these
        /// members.
        /// </summary>
        public enum FileTypeEnum
        {
            Bootloader,
            System,
            Application
        }
        [Flags]
        private enum FlagsEnum
        {
            Finished = 0x01,
            Failed = 0x02,
            InProgress = 0x04
        }

        public FileTypeEnum FileType { get { return (FileTypeEnum)EndianHelpers.GetInt32LittleEndian(data, 3); } set { EndianHelpers.SetInt32LittleEndian(data, 3, (int)value); } }
        public int CurrentUpdatePacket { get { return EndianHelpers.GetInt32LittleEndian(data, 7); } set { EndianHelpers.SetInt32LittleEndian(data, 7, value); } }
        public int NoOfUpdatePackets { get { return EndianHelpers.GetInt32LittleEndian(data, 11); } set { EndianHelpers.SetInt32LittleEndian(data, 11, value); } }
        private byte flags { get { return data[15]; } set { data[15] = value; } }
        /// <summary>
        /// Each setter changes one flag bit and keeps the others; the unchecked cast turns the
        /// constant ~1, which is -2, into byte 0xFE, which is needed because -2 cannot be assigned
        /// to a byte, and flags 0x05 with Finished set to false give 0x04.
        /// </summary>
        public bool Finished { get { return (flags & (int)FlagsEnum.Finished) > 0; } set { if (value) flags |= (int)FlagsEnum.Finished; else flags &= unchecked((byte)~(int)FlagsEnum.Finished); } }
        public bool Failed { get { return (flags & (int)FlagsEnum.Failed) > 0; } set { if (value) flags |= (int)FlagsEnum.Failed; else flags &= unchecked((byte)~(int)FlagsEnum.Failed); } }
        public bool InProgress { get { return (flags & (int)FlagsEnum.InProgress) > 0; } set { if (value) flags |= (int)FlagsEnum.InProgress; else flags &= unchecked((byte)~(int)FlagsEnum.InProgress); } }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 16); } set { EndianHelpers.SetUInt16LittleEndian(data, 16, value); } }

        public UpdateStatePacket() : base(PacketType.UpdateState) { }
        public override string ToString()
        {
            return "UpdateStatePacket";
        }
    }
}
