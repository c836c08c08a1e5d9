/*
 * Wraps the Acknowledge telegram in the shared ControlPacket byte buffer: byte 3 holds the
 * answered telegram's header version, byte 4 its telegram type, and bytes 5–6 a little-endian
 * checksum. The copying constructor fills both bytes from the given packet's Header.
 */
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class AcknowledgePacket : ControlPacket, IHaveCheckSum
    {
        public AcknowledgePacket() : base(PacketType.Acknowledge) { }

        public AcknowledgePacket(ControlPacket packet) : this()
        {
            // A null packet is accepted and simply leaves bytes 3 and 4 unwritten.
            if (packet != null)
            {
                TelegramVersionOriginal = packet.Header.Version;
                TelegramTypeOriginal = packet.Header.TelegramType;
            }
        }

        public byte TelegramVersionOriginal
        {
            get => data[3];
            set => data[3] = value;
        }

        public byte TelegramTypeOriginal
        {
            get => data[4];
            set => data[4] = value;
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 5);
            set => EndianHelpers.SetUInt16LittleEndian(data, 5, value);
        }
        public override string ToString()
        {
            return "AcknowledgePacket";
        }
    }
}
