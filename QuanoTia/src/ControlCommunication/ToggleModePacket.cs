/*
 * Command that writes an operating mode for one or both CAN controllers. Layout: serial at 3–6,
 * device byte at 7, a 32-bit mode value at 8–11 and checksum at 12–13; Mode is a typed view over
 * the same bytes as _Mode.
 */
using System;

namespace QuanoTia.ControlCommunication
{
    public class ToggleModePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {

        /// <summary>
        /// Some members combine bits: LoopBackSilent 0x18 is LoopBack 0x10 | SilentMode 0x08, and
        /// ActiveMode and RestMode are aliases with the same values as Normal and SilentMode.
        /// </summary>
        public enum Modes : int
        {
            Normal = 0,
            BasicMode = 0x04,
            SilentMode = 0x08,
            LoopBack = 0x10,
            LoopBackSilent = 0x18,
            TxLow = 0x40,
            TxHigh = 0x60,
            RxSample = 0x80,
            ActiveMode = Normal,
            RestMode = SilentMode
        }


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

        public UInt32 _Mode
        {
            get { return Tools.EndianHelpers.GetUInt32LittleEndian(this.data, 8); }
            set { Tools.EndianHelpers.SetUInt32LittleEndian(this.data, 8, value); }
        }
        
        public Modes Mode
        {
            // The cast does no range check, so a raw value absent from Modes, such as 0x20, comes
            // back as an unnamed Modes value.
            get { return (Modes)_Mode; }
            set { _Mode = (UInt32)value; }
        }

        public UInt16 CheckSum
        {
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(this.data, 12); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(this.data, 12, value); }
        }

        public ToggleModePacket()
            : base(PacketType.ToggleMode)
        {
        }

        public ToggleModePacket(UInt32 mode)
            : this()
        {
            _Mode = mode;
        }

        public override string ToString()
        {
            return "ToggleModePacket";
        }
    }
}
