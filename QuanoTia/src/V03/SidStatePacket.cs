using Tools;
namespace QuanoTia.V03
{
    /// <summary>
    /// Fixed wire layout: a 3-byte header ahead of data[3], fields packed with no padding,
    /// little-endian multi-byte values and a 16-bit checksum at offset 47, so the packet is 49
    /// bytes.
    /// </summary>
    public class SidStatePacket : ValbeVanPacket, IHaveCheckSum
    {
        /// <summary>
        /// Raw byte behind Info and DeviceModeActive; both read and write the same data[3], so
        /// setting Info also overwrites the device mode bit.
        /// </summary>
        public byte _Info
        {
            get => data[3];
            set => data[3] = value;
        }

        /// <summary>
        /// This field contains information about the state of the can controller
        /// </summary>
        public CanControllerInfoEnum Info
        {
            get => (CanControllerInfoEnum)_Info;
            set => _Info = (byte)value;
        }

        /// <summary>
        /// Speicialized for device mode.
        /// </summary>
        public bool DeviceModeActive
        {
            // Bit 7 (value 128) of the info byte carries device mode; the other bits stay
            // untouched by this property.
            get => (_Info & 128) > 0;
            // Read-modify-write: only bit 7 changes. For example 0x05 with true becomes 0x85, and
            // 0x85 with false becomes 0x05.
            set => _Info = (byte)(value ? _Info | 128 : _Info & ~128);
        }

        /// <summary>
        /// Contains the state of the CAN-Controller.
        /// This value should be logged to the development log and the last value received
        /// monitored for change in the main cynelio program when the hardware is idle
        /// </summary>
        public byte _ControllerState
        {
            get => data[4];
            set => data[4] = value;
        }

        /// <summary>
        /// This field contains the state of the CAN-Controller.

        /// This value should be logged to the development log and the last value received
        /// monitored for change in the main cynelio program when the hardware is idle
        /// </summary>
        public ControllerStates ControllerState
        {
            get => (ControllerStates)_ControllerState;
            set => _ControllerState = (byte)value;
        }

        /// <summary>
        /// Contains the busload from 0 to 100%
        /// </summary>
        public byte Busload
        {
            get => data[5];
            set => data[5] = value;
        }

        public byte _InputData
        {
            get => data[6];
            set => data[6] = value;
        }

        /// <summary>
        /// This field contains the state of the Input Data. The user interface can
        /// use this to display the state of the input buttons (1..4) by using the BitVector32 class
        /// </summary>
        public InputDataEnum InputData
        {
            get => (InputDataEnum)_InputData;
            set => _InputData = (byte)value;
        }

        /// <summary>
        /// Reserved bytes 7 to 10 keep the counters below at their fixed offsets; removing them
        /// would shift every later field.
        /// </summary>
        public byte _Reserve1
        {
            get => data[7];
            set => data[7] = value;
        }
        public byte _Reserve2
        {
            get => data[8];
            set => data[8] = value;
        }
        public byte _Reserve3
        {
            get => data[9];
            set => data[9] = value;
        }
        public byte _Reserve4
        {
            get => data[10];
            set => data[10] = value;
        }
        /// <summary>
        /// Nine 32-bit little-endian counters follow back to back, from offset 11 to 46, each 4
        /// bytes after the one before.
        /// </summary>
        public uint PassiveState
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 11);
            set => EndianHelpers.SetUInt32LittleEndian(data, 11, value);
        }

        public uint WarningState
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 15);
            set => EndianHelpers.SetUInt32LittleEndian(data, 15, value);
        }

        public uint BusoffState
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 19);
            set => EndianHelpers.SetUInt32LittleEndian(data, 19, value);
        }

        public uint StuffError
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 23);
            set => EndianHelpers.SetUInt32LittleEndian(data, 23, value);
        }

        public uint FormError
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 27);
            set => EndianHelpers.SetUInt32LittleEndian(data, 27, value);
        }

        public uint AckError
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 31);
            set => EndianHelpers.SetUInt32LittleEndian(data, 31, value);
        }

        public uint Bit0Error
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 35);
            set => EndianHelpers.SetUInt32LittleEndian(data, 35, value);
        }

        public uint Bit1Error
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 39);
            set => EndianHelpers.SetUInt32LittleEndian(data, 39, value);
        }

        public uint CrcError
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 43);
            set => EndianHelpers.SetUInt32LittleEndian(data, 43, value);
        }

        /// <summary>
        /// This checksum consists of the sum of every byte in the packet,
        /// right before the 16-bit checksum field (i.e. the first 47 bytes).
        /// If the calculation results in a value that does not fit into 16 bits,
        /// the high byte of the sum should be ignored.
        /// </summary>
        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 47);
            set => EndianHelpers.SetUInt16LittleEndian(data, 47, value);
        }

        public SidStatePacket() : base(PacketType.SidState)
        {
        }

        /// <summary>
        /// Bit values do not follow button order: button 2 is bit 0 and button 1 is bit 1. Keep
        /// them in step with the device bit layout.
        /// </summary>
        [System.Flags]
        public enum InputDataEnum
        {
            PushButton2 = 1,
            PushButton1 = 2,
            PushButton3 = 4,
            PushButton4 = 8,
        }
    }
}
