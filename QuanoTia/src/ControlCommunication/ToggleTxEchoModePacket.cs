/*
 * Command that turns transmit echo on or off for one or both CAN controllers. Layout: serial at
 * 3–6, device byte at 7, the echo flag in bit 0 of byte 8, and checksum at 9–10.
 */
using System;

namespace QuanoTia.ControlCommunication
{
    public class ToggleTxEchoModePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public UInt32 HwSerialNo
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 3); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 3, value); }
        }

        public CanControllerInfoEnum Device
        {
            get { return (CanControllerInfoEnum)this.data[7]; }
            set { this.data[7] = (byte)value; }
        }

        public bool EnableTxEcho
        {
            get { return (data[8] & 0x01) > 0; }
            set
            {
                // Only bit 0 changes and the other bits of byte 8 stay. With 0x03 stored, clearing
                // gives 0x02, and the getter then reads false because it tests bit 0 alone.
                if (value)
                    data[8] |= 0x01;
                else
                    data[8] &= 0xfe;
            }
        }

        public UInt16 CheckSum
        {
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(this.data, 9); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(this.data, 9, value); }
        }

        public ToggleTxEchoModePacket()
            : base(PacketType.ToggleTxEcho)
        {
        }

        public ToggleTxEchoModePacket(bool set)
            : this()
        {
            EnableTxEcho = set;
        }

        public override string ToString()
        {
            return "ToggleTxEchoModePacket";
        }
    }
}
