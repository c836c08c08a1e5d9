using System;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// Basisklasse für alle Control-Pakete mit Header zur eindeutigen Identifizierung
    /// </summary>
    public abstract class ControlPacket
    {
        private ControlHeader header;
        protected byte[] data;

        public ControlHeader Header { get { return header; } protected set { header = value; } }
        /// <summary>
        /// The header lives in its own array and is copied over the first three bytes on every
        /// read. Header changes made after construction therefore still reach the sent bytes. The
        /// returned array is the live buffer, not a copy.
        /// </summary>
        public byte[] RawData { get { Header.RawData.CopyTo(data, 0); return data; } }

        /// <summary>
        /// Im Konstruktor wird ein Header mit den entsprechenden Daten erstellt und 
        /// ein Daten-Array mit der Größe des Control-Pakets angelegt.
        /// </summary>
        /// <param name="packetType">enum-Wert des Control-Pakets - für den Header</param>
        protected ControlPacket(PacketType packetType)
        {
            Header = new ControlHeader() { Version = Constants.CurrentProtocolVersion, TelegramType = (byte)packetType };
            // Packet length comes from the factory table keyed by telegram type and protocol
            // version. A type and version pair missing from the table fails here.
            PacketFactory.PacketInfo packetInfo = PacketFactory.PacketTypes[Header.TelegramType][Header.Version];
            data = new byte[packetInfo.Length];
        }

        /// <summary>
        /// Hier werden die empfangenen Daten übergeben; es wird automatisch ein neuer Header erstellt
        /// </summary>
        /// <param name="data">Rohdaten des Pakets inkl. aller Informationen und des Headers</param>
        public void Fill(byte[] data)
        {
            // Copies exactly this packet's length: shorter input throws and extra bytes are
            // ignored. The header is then rebuilt from the copied bytes, so it reflects the
            // received version and counter.
            Buffer.BlockCopy(data, 0, this.data, 0, this.data.Length);
            Header = new ControlHeader();
            Header.Fill(this.data);
        }

        /// <summary>
        /// Returns false for null instead of throwing.
        /// </summary>
        public static bool IsAcknowledgePacket(ControlPacket packet)
        {
            if (packet == null)
                return false;

            return packet.Header.TelegramTypeEnum == PacketType.Acknowledge;
        }

        public override string ToString()
        {
            return "ControlPacket";
        }
    }

    /// <summary>
    /// Übergabe des ControlPackets in der Event-Queue
    /// </summary>
    public class ControlPacketEventArgs : EventArgs
    {
        public ControlPacket Packet { get; private set; }

        public ControlPacketEventArgs(ControlPacket packet)
        {
            Packet = packet;
        }
    }
}
