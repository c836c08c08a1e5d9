using Tools;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// This packet is send from device to computer in idle mode
    /// </summary>
    public class BusStatePacket : ControlPacket, IHaveCheckSum
    {
        public uint HwSerialNo
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 3);
            set => EndianHelpers.SetUInt32LittleEndian(data, 3, value);
        }

        public byte _Info
        {
            get => data[7];
            set => data[7] = value;
        }

        /// <summary>
        /// This field contains information about the state of the can controller
        /// </summary>
        public CanControllerInfoEnum Info
        {
            get => (CanControllerInfoEnum)_Info;
            set => _Info = (byte)value;
        }

        public byte _ControllerState
        {
            get => data[8];
            set => data[8] = value;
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
        /// Byte 9 holds flag bits, and device mode is bit 0 here, unlike bit 7 in the V03 info
        /// byte.
        /// </summary>
        private byte divData
        {
            get => data[9];
            set => data[9] = value;
        }

        public bool DeviceModeActive
        {
            get => (divData & 0x01) > 0;
            set
            {
                if (value)
                {
                    divData = (byte)(divData | 0x01);
                }
                else
                {
                    divData = (byte)(divData & ~0x01);
                }
            }
        }

        /// <summary>
        /// From version 3 on, byte 10 holds the inputs and busload moves to 11. Before version 3,
        /// inputs and busload share byte 10, so setting one overwrites the other.
        /// </summary>
        private byte inputData
        {
            get => data[10];
            set => data[10] = value;
        }

        /// <summary>
        /// This field contains the state of the Input Data. The user interface can
        /// use this to display the state of the input buttons (A & B) by using the BitVector32 class
        /// </summary>
        public CouplerStatePacket.InputDataEnum InputData
        {
            get => (CouplerStatePacket.InputDataEnum)inputData;
            set => inputData = (byte)value;
        }

        /// <summary>
        /// Contains the busload from 0 to 100%
        /// </summary>
        public byte Busload
        {
            //Busload is throughout at 3
            get => Header.Version >= 3 ? data[11] : data[10];
            set
            {
                if (Header.Version < 3)
                {
                    data[10] = value;
                }
                else
                {
                    data[11] = value;
                }
            }
        }

        public uint PassiveState

        {
            // From version 3 every counter is one byte later: offsets 11..43 become 12..44.
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 12) : EndianHelpers.GetUInt32LittleEndian(data, 11);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 11, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 12, value);
                }
            }
        }

        public uint WarningState
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 16) : EndianHelpers.GetUInt32LittleEndian(data, 15);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 15, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 16, value);
                }
            }
        }

        public uint BusoffState
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 20) : EndianHelpers.GetUInt32LittleEndian(data, 19);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 19, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 20, value);
                }
            }
        }

        public uint StuffError
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 24) : EndianHelpers.GetUInt32LittleEndian(data, 23);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 23, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 24, value);
                }
            }
        }

        public uint FormError
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 28) : EndianHelpers.GetUInt32LittleEndian(data, 27);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 27, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 28, value);
                }
            }
        }

        public uint AckError
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 32) : EndianHelpers.GetUInt32LittleEndian(data, 31);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 31, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 32, value);
                }
            }
        }

        public uint Bit0Error
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 36) : EndianHelpers.GetUInt32LittleEndian(data, 35);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 35, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 36, value);
                }
            }
        }

        public uint Bit1Error
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 40) : EndianHelpers.GetUInt32LittleEndian(data, 39);

            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 39, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 40, value);
                }
            }
        }

        public uint CrcError
        {
            get => Header.Version >= 3 ? EndianHelpers.GetUInt32LittleEndian(data, 44) : EndianHelpers.GetUInt32LittleEndian(data, 43);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 43, value);
                }
                else
                {
                    EndianHelpers.SetUInt32LittleEndian(data, 44, value);
                }
            }
        }

        /// <summary>
        /// This checksum consists of the sum of every byte in the packet,
        /// right before the 16-bit checksum field (i.e. the first 47 bytes, 48 bytes from version 3 on).
        /// If the calculation results in a value that does not fit into 16 bits,
        /// the high byte of the sum should be ignored.
        /// </summary>
        public ushort CheckSum
        {
            // The checksum moves with the counters, to 47 before version 3 and 48 from version 3,
            // making the packet 49 or 50 bytes.
            get => Header.Version >= 3 ? EndianHelpers.GetUInt16LittleEndian(data, 48) : EndianHelpers.GetUInt16LittleEndian(data, 47);
            set
            {
                if (Header.Version < 3)
                {
                    EndianHelpers.SetUInt16LittleEndian(data, 47, value);
                }
                else
                {
                    EndianHelpers.SetUInt16LittleEndian(data, 48, value);
                }
            }
        }


        public BusStatePacket() : base(PacketType.BusState)
        {
        }

        public override string ToString()
        {
            return "BusStatePacket";
        }
    }
}
