/*
 * Holds the statistics reply: the hardware serial number at 3–6, then four 32-bit counters for net
 * and control bytes sent and received, then a checksum. Each counter takes four bytes, so the
 * offsets step by 4 from 7 (7, 11, 15, 19), and the checksum lands at 19 + 4 = 23, filling 23–24.
 */
using System;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// Declares neither INeedAcknowledge nor IHaveCheckSum, so code that checks for those
    /// interfaces does not treat this packet as needing an acknowledge or a checksum, even though
    /// it has a CheckSum property.
    /// </summary>
    public class StatisticsPacket : ControlPacket
    {
        public UInt32 HwSerialNo
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 3); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 3, value); }
        }

        public UInt32 NettoBytesSent
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 7); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 7, value); }
        }

        public UInt32 NettoBytesReceived
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 11); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 11, value); }
        }

        public UInt32 ControlBytesSent
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 15); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 15, value); }
        }

        public UInt32 ControlBytesReceived
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 19); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 19, value); }
        }

        public UInt16 CheckSum
        {
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(this.data, 23); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(this.data, 23, value); }
        }

        public StatisticsPacket()
            : base(PacketType.Statistics)
        { }

        public override string ToString()
        {
            return "StatisticsPacket";
        }
    }
}
