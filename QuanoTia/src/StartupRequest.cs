using System;

namespace QuanoTia
{
    /// <summary>
    /// Only payload is the checksum at bytes 3-4, right after the routing header.
    /// </summary>
    public class StartupRequest : ValbeVanPacket, IHaveCheckSum, INeedAcknowledge  //SysaTix to LANca
        //Length from byte: 3 to 4 - CRC of the whole message
    {
        public StartupRequest()
            : base(PacketType.StartupRequestFromSysatix)
        {
            //no constructor required
        }


// Length from byte: 3 to 4
        //comment| Checksum|                     
        // Bytes |UInt16   |                     
        public UInt16 CheckSum
        {
            // Little endian: bytes 0x34 0x12 read as 0x1234.
            get { return Tools.EndianHelpers.GetUInt16LittleEndian(data, 3); }
            set { Tools.EndianHelpers.SetUInt16LittleEndian(data, 3, value); }
        }
    }
}
