using System;

namespace QuanoTia.V03
{
    /// <summary>
    /// ValbeVan V03 state: output bits at 3, reserve bytes at 4-7, checksum at 8-9.
    /// </summary>
    public class SysaTixSidStatePacket : ValbeVanPacket, IHaveCheckSum    //ValbeVan V03
        //Length from byte: 8 to 9 - CRC of the whole message
    {
        #region enums
        /// <summary>
        /// Control bits:
        /// 00000001    Termination 120R on/off
        /// 00000010    High Speed CAN-Mode (CAN-Controllerclock 16 MHz)
        /// 00000100    Low Speed CAN-Mode (CAN-Controllerclock 8 MHz)
        /// 00001000    Single Wire
        /// 00010000    Two Wire
        /// 00100000    State 1
        /// 01000000    State 2
        /// 10000000    not used
        /// </summary>
        [Flags]
        public enum OutputDataEnum
        {
            #region OutputDataEnum
            /// <summary>
            /// Only bit 0, termination, has a name; the other control bits listed above must be set
            /// in _OutputData as raw values.
            /// </summary>
            CAN0Termination = 0x1
            #endregion
        };
        #endregion

        public SysaTixSidStatePacket()
            : base(PacketType.SysaTixSidState)
        {
            //no constructor required
        }


        /// Length from byte: 3 to 3
        ///node number | Output Data |
        ///O OO OO ^^^ |  ^^^^^ ^^^  |
        public byte _OutputData
        {
            // The whole byte is written as given, so change one bit by reading first, for example
            // data[3] | 0x01 to turn termination on.
            get { return data[3]; }
            set { data[3] = value; }
        }

        /// Length from byte: 4 to 4
        public byte _Reserve1
        {
            // Reserve bytes keep their place so the checksum stays at offset 8; they are written
            // as they stand.
            get { return data[4]; }
            set { data[4] = value; }
        }
        
        /// Length from byte: 5 to 5
        public byte _Reserve2
        {
            get { return data[5]; }
            set { data[5] = value; }
        }

        /// Length from byte: 6 to 6
        public byte _Reserve3
        {
            get { return data[6]; }
            set { data[6] = value; }
        }

        /// Length from byte: 7 to 7
        public byte _Reserve4
        {
            get { return data[7]; }
            set { data[7] = value; }
        }

        /// Length from byte: 8 to 9
        public ushort CheckSum
        {
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(data, 8); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(data, 8, value); }
        }
    }
}
