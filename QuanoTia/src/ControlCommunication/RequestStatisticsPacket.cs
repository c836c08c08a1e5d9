/*
 * Builds a statistics request that carries only the hardware serial number at offsets 3–6 and a
 * 16-bit checksum right after it at 7–8. It declares INeedAcknowledge and IHaveCheckSum, and takes
 * its type code from ControlCommunication.PacketType.RequestStatistics (1).
 */
using System;

namespace QuanoTia.ControlCommunication
{
    public class RequestStatisticsPacket : ControlPacket, INeedAcknowledge, IHaveCheckSum
    {
        public UInt32 HwSerialNo
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 3); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 3, value); }
        }

        public UInt16 CheckSum
        {
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(this.data, 7); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(this.data, 7, value); }
        }

        public RequestStatisticsPacket()
            : base(PacketType.RequestStatistics)
        {}

        public override string ToString()
        {
            return "RequestStatisticsPacket";
        }
    }
}
