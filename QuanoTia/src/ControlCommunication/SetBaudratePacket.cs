/*
 * Command that sets the baud rate of one or both CAN controllers. Its fields sit at fixed offsets
 * in the base class's data buffer: serial at 3–6, device byte at 7, baud rate at 8–11 and checksum
 * at 12–13.
 */
using System;

namespace QuanoTia.ControlCommunication
{
    public class SetBaudratePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public UInt32 HwSerialNo
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 3); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 3, value); }
        }

        public CanControllerInfoEnum Device
        {
            get { return (CanControllerInfoEnum)this.data[7]; }
            // The flags value is stored in a single byte, so CAN0 | CAN1 writes 0x03.
            set { this.data[7] = (byte)value; }
        }

        public UInt32 Baudrate
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 8); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 8, value); }
        }

        public UInt16 CheckSum
        {
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(this.data, 12); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(this.data, 12, value); }
        }

        public SetBaudratePacket()
            : base(PacketType.SetBaudrate)
        {
        }

        /// <summary>
        /// Sets only Baudrate; serial number, device and checksum are left for the caller to fill.
        /// </summary>
        public SetBaudratePacket(UInt32 baudrate)
            : this()
        {
            Baudrate = baudrate;
        }

        public override string ToString()
        {
            return "SetBaudratePacket";
        }
        
    }
}
