using System;
using Tools;

namespace QuanoTia
{
    /// <summary>
    /// Layout: command or feedback at 3, seconds since 1970 UTC at 7-10, checksum at 11-12.
    /// </summary>
    public class RealTimeClockPacket : ValbeVanPacket, IHaveCheckSum
    {
        /// <summary>
        /// Flags, so the command byte can combine several bits, for example write and verify as
        /// 0x0C.
        /// </summary>
        [Flags]
        public enum CommandEnum : int
        {
            #region CommandEnum
            RtcWrite = 0x04,
            RtcVerify = 0x08,
            RtcRead = 0x10,
            RtcBlockIrq = 0x20,
            #endregion
        };
        public enum FeedbackEnum : int
        {
            #region FeedbackEnum
            CommandSuccess = 0x00,
            DestinationAddressNotMapped = 0x00000005,
            Busy = 0x0000000b,
            MallocError = 0x00000064,
            TimeOut = 0x00000066,
            NotSupported = 0x00000067,
            /// <summary>
            /// Feedback shares one byte with the command, so values above 0xFF, such as
            /// VerifyError, can never be read back from a packet.
            /// </summary>
            VerifyError = 0x40020000,
            #endregion
        };    /*!< Fehler bei Rtc verify (expected != actual)*/

        // Length from byte: 3 to 3
        //direction | index  | sub index | action | node number | Port nr. | Feedback |
        //??????????|00000000|     0     |   0    |     0       |    0     |  S U T E |
        //   RtcWrite    0x04     0x05     0x09       0x0B        0x0D       0x0F
        //   RtcVerify   0x08     0x06     0x0A       0x0C        0x0E       0x10
        //   RtcRead     0x10     0x07     
        //   RtcBlockIrq 0x20     0x08     
        public byte _CommandOrFeedback
        {
            get { return data[3]; }
            set { data[3] = value; }
        }
        public CommandEnum Command
        {
            get { return (CommandEnum)_CommandOrFeedback; }
            set { _CommandOrFeedback = (byte)value; }
        }
        public FeedbackEnum Feedback
        {
            get { return (FeedbackEnum)_CommandOrFeedback; }
            // Casting to byte keeps only the low 8 bits: VerifyError 0x40020000 is stored as 0x00,
            // the same as CommandSuccess.
            set { _CommandOrFeedback = (byte)value; }
        }
        /// Length from byte: 4 to 6
        //Subindex RtcWrite/Verify/Read = 0x07
        //|Tagging          |Seconds         |
        //|0xFF|0xFF|0xFF  |0xFF|0xFF|0xFF|0xFF|

        /// Length from byte: 7 to 10
        //Subindex RtcWrite/Verify/Read = 0x08
        //|Seconds          |
        //|0xFF|0xFF|0xFF|0xFF|

        static DateTime unixYear0 = new DateTime(1970, 1, 1, 0, 00, 00, 000, System.DateTimeKind.Utc);

        public uint Seconds
        {
            get { return EndianHelpers.GetUInt32LittleEndian(data, 7); }
            set { EndianHelpers.SetUInt32LittleEndian(data, 7, value); }
        }     /*!<  Sekunden for verify/read, Sekunden for write oder BlockIrq */
        //assumtion there is no known need to save data without sub second resolution for this type of packet
        public DateTime Time
        {
            // Converts to local time, so the same packet reads differently on machines in
            // different time zones.
            get { return unixYear0.AddSeconds(Seconds).ToLocalTime(); }
            // The cast drops fractions of a second, and times before 1970 or after 2106 do not fit
            // in a uint.
            set { Seconds = (uint)(value.ToUniversalTime() - unixYear0).TotalSeconds; }
        }  /*!< Threadzeit not to be used anymore */

        // Length from byte: 3 to 3
        //Subindex RtcWrite/Verify = Read Length 5
        //read De-Serialization
        //|Routing Header|Tagging          |Seconds         |CheckSum |
        //|0x01|0x10|0x0c|0xFF|0xFF|0xFF  |0xFF|0xFF|0xFF|0xFF|0xFF|0xFF|
        //write Serialization
        //|Routing Header|Tagging          |Seconds         |Padding       |CheckSum |
        //|0x01|0x10|0x12|0xFF|0xFF|0xFF  |0xFF|0xFF|0xFF|0xFF|0x00|0x00|0xFF|0xFF|

        // Length from byte: 11 to 12
        public ushort CheckSum
        {
            get{ return EndianHelpers.GetUInt16LittleEndian(data, 11); }
            set { EndianHelpers.SetUInt16LittleEndian(data, 11, value); }
        }

        public RealTimeClockPacket()
            : base(PacketType.RealTimeClock)
        {
            //no constructor required
        }
    }
}
