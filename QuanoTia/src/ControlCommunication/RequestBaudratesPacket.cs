/*
 * Has no payload beyond the three header bytes; only the 16-bit little-endian checksum at offsets
 * 3 and 4 follows them.
 */
using System;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class RequestBaudratesPacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 3); } set { EndianHelpers.SetUInt16LittleEndian(data, 3, value); } }

        public RequestBaudratesPacket() : base(PacketType.RequestBaudrates) { }
        public override string ToString()
        {
            return "RequestBaudratesPacket";
        }
    }
}
