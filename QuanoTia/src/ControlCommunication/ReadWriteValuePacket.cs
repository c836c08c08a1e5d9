/*
 * Carries a parameter read or write addressed by a 16-bit index at 3 and an 8-bit subindex at 5,
 * with an action byte at 6, a signed 32-bit value at 7 and the checksum at 11, all little-endian
 * after the three header bytes.
 */
using System;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class ReadWriteValuePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        /// <summary>
        /// Actions 0, 1, 10 and 11 sit at the low end and status codes from 156 to 255 at the top;
        /// every value fits the single action byte.
        /// </summary>
        public enum ReadWriteActionEnum
        {
            NoAction = 156,
            ParameterizationStopped = 245,
            ParameterizationStarted = 246,
            FalseAction = 253,
            NotDefined = 254,
            ReadOnly = 255,

            Read = 0,
            WriteWritten = 1,
            ParameterizationStart = 10,
            ParameterizationStop = 11,
        }

        public UInt16 Index { get { return EndianHelpers.GetUInt16LittleEndian(data, 3); } set { EndianHelpers.SetUInt16LittleEndian(data, 3, value); } }
        public byte SubIndex { get { return data[5]; } set { data[5] = value; } }
        public byte _Action { get { return data[6]; } set { data[6] = value; } }
        public ReadWriteActionEnum Action { get { return (ReadWriteActionEnum)_Action; } set { _Action = (byte)value; } }
        public int Value { get { return EndianHelpers.GetInt32LittleEndian(data, 7); } set { EndianHelpers.SetInt32LittleEndian(data, 7, value); } }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 11); } set { EndianHelpers.SetUInt16LittleEndian(data, 11, value); } }

        public ReadWriteValuePacket() : base(PacketType.ReadWriteValue) { }
        /// <summary>
        /// Copies index, subindex, value and action from the other packet type; the header comes
        /// from the parameterless constructor, and the checksum stays zero.
        /// </summary>
        public ReadWriteValuePacket(QuanoTia.ReadWriteValuePacket packet) : this()
        {
            Index = packet.Index;
            SubIndex = packet.SubIndex;
            Value = packet.Value;
            _Action = packet._Action;
        }
        public ReadWriteValuePacket(ValbeVanPacket originalPacket) : this()
        { }
        public override string ToString()
        {
            // Action Read, index 4096, subindex 1 and value 42 give QuanoTia.ReadWriteValuePacket:
            // Read: 4096.1 - 42; an action byte with no enum name prints as its number.
            return "QuanoTia.ReadWriteValuePacket: " + Action + ": " + Index + "." + SubIndex + " - " + Value;
        }
    }
}
