using System;
using Tools;

namespace QuanoTia
{
    /// <summary>
    /// Layout after the routing header: index at 3-4, subindex at 5, action at 6, value at 7-10,
    /// checksum at 11-12, all little endian.
    /// </summary>
    public class ReadWriteValuePacket : ValbeVanPacket, IHaveCheckSum, INeedAcknowledge
    {
        public enum ReadWriteActionEnum: int
        {            
            // Length from byte: 7 to 10
            //index  | subi3| Action|   value              |
            //       |      |Control|   4 Bytes            |
            //    0  |   0  |   0   |  0xFF  set 0x01      |
            //    0  |   0  |   1   |   int  set value     |
            //-------|------|-------|----------------------|
            //    0  |   0  |   10  |  0xF6  set 0x01      |  Parameterization Step 1
            //    0  |   0  |   11  |  0xF5  set 0x00      |  Parameterization Step 2
            //-------|------|-------|----------------------|
            //    0  |   0  |-------|  0xFD  false arg     |
            //    0  |   0  |-------|  0x9C  No action     |
            #region EnumDefinition
            NoAction = 0x9C,
            /// <summary>
            /// Values at 0x9C and above are reply codes from the device; 0, 1, 10 and 11 are
            /// requests sent to it.
            /// </summary>
            ParameterizationStopped = 0xF5,
            ParameterizationStarted = 0xF6,
            FalseAction = 0xFD,
            NotDefined = 0xFE,
            ReadOnly = 0xFF,
            Read = 0x00,
            WriteWritten = 0x01,
            ParameterizationStart = 10,
            ParameterizationStop = 11
            #endregion
        };

        /// <summary>
        /// Subindices of a CAN controller's index (1: CAN0, 2: CAN1).
        /// </summary>
        public enum SubIndexEnum
        {
            BusSpeed = 1,
            DeviceMode = 2,
            TxLoopbackBitActive = 3
        }


        
        public ReadWriteValuePacket()
            : base(PacketType.ReadWriteValue)   // default payload length is ok
        {
            //no constructor required
        }
        /// <summary>
        /// Copies the fields one by one into this type's own buffer, so the checksum must be set
        /// again before sending.
        /// </summary>
        public ReadWriteValuePacket(ControlCommunication.ReadWriteValuePacket packet)
            : this()
        {
            Index = packet.Index;
            SubIndex = packet.SubIndex;
            Value = packet.Value;
            _Action = packet._Action;
        }

        /// <summary>
        /// The argument is not read; the result is a default packet with an empty payload.
        /// </summary>
        public ReadWriteValuePacket(ValbeVanPacket originalPacket)
            : this()
        { }
                

        #region properties
            
         // Length from byte: 3 to 4
        //index  |
        // 2 Bytes|
        public ushort Index
        {
            get { return EndianHelpers.GetUInt16LittleEndian(data, 3); }
            set { EndianHelpers.SetUInt16LittleEndian(data, 3, value); }
        }
        // Length from byte: 5 to 5
        //index  | subi3|
        //       |      |
        //   0xFF|  0x01|
        public byte SubIndex
        {
            get { return data[5]; }
            set { data[5] = value; }
        }

        // Length from byte: 6 to 6
        //index  | subi3| Action|
        //       |      |Control|
        //   0xFF|  0x01|  0x01 |
        public byte _Action
        {
            get { return data[6]; }
            set { data[6] = value; }
        }
        // Length from byte: 6 to 6
        //index  | subi3| Action|
        //       |      |Control|
        //   0xFF|  0x01|  0x01 |
        public ReadWriteActionEnum Action
        {
            // The byte is cast without a check, so an unknown code gives an enum value with no
            // name.
            get { return (ReadWriteActionEnum)_Action; }
            set { _Action = (byte)value; }
        }


        // Length from byte: 7 to 10
        //index  | subi3| Action|   value              |
        //       |      |Control|   4 Bytes            |
        //    0  |   0  |   0   |  0xFF  set 0x01      |
        //    0  |   0  |   1   |   int  set value     |
        //-------|------|-------|----------------------|
        //    0  |   0  |   10  |  0xF6  set 0x01      |  Parameterization Step 1
        //    0  |   0  |   11  |  0xF5  set 0x00      |  Parameterization Step 2
        //-------|------|-------|----------------------|
        //    0  |   0  |-------|  0xFD  false arg     |
        //    0  |   0  |-------|  0x9C  No action     |
        public int Value
        {
            // Signed read: 0xFFFFFFFF on the wire gives -1, not 4294967295.
            get { return EndianHelpers.GetInt32LittleEndian(data, 7); }
            set { EndianHelpers.SetInt32LittleEndian(data, 7, value); }
        }


        // Length from byte: 11 to 12
        public ushort CheckSum
        {
            // The checksum follows the value directly, so any field added before it shifts these
            // offsets.
            get { return EndianHelpers.GetUInt16LittleEndian(data, 11); }
            set { EndianHelpers.SetUInt16LittleEndian(data, 11, value); }
        }
        #endregion

        public override string ToString()
        {
            // Example output: "QuanoTia.ReadWriteValuePacket: Read: 4096.1 - 25".
            return "QuanoTia.ReadWriteValuePacket: " + Action.ToString() + ": " + Index.ToString() + "." + SubIndex.ToString() + " - " + Value.ToString();
        }
    }
}
