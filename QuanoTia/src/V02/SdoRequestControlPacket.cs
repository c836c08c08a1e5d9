using System;
using System.Linq;
using Tools;

namespace QuanoTia.V02
{
    /// <summary>
    /// Layout: channel at 3, command at 4, a 32-byte argument area at 5 to 36 and the checksum at
    /// 37, giving 39 bytes.
    /// </summary>
    public class SdoRequestControlPacket : ValbeVanPacket, IHaveCheckSum
    {
        public SdoRequestControlPacket()
            : base(PacketType.SdoRequestControl)
        {
        }

        public byte _ID
        {
            get => data[3];
            set => data[3] = value;
        }

        /// <summary>
        /// This field is also identifies the packet and will be sent with the status request packet
        /// </summary>
        public SdoChannelEnum SdoChannel
        {
            get => (SdoChannelEnum)_ID;
            set => _ID = (byte)value;
        }

        public byte _Control
        {
            get => data[4];
            set => data[4] = value;
        }

        /// <summary>
        /// This field contains the command to be executed
        /// </summary>
        public ControlEnum Control
        {
            get => (ControlEnum)_Control;
            set => _Control = (byte)value;
        }

        /// <summary>
        /// The next 32 bytes are used differently depending on the command given
        /// The next packet variables will document the behavior and purpose of
        /// each command.
        /// </summary>
        public byte[] SdoData
        {
            // Always returns a fresh 32-byte copy, so changing the returned array does not change
            // the packet.
            get => data.Skip(5).Take(32).ToArray();
            set
            {
                if (value != null)
                {
                    // Input longer than 32 bytes is cut off. Shorter input leaves the earlier tail
                    // bytes in place rather than zeroing them, so clear first (assign null) when
                    // reusing a packet.
                    Array.Copy(value, 0, data, 5, value.Length > 32 ? 32 : value.Length);
                }
                else
                {
                    //This is the way to clear a block of memory
                    Array.Clear(data, 5, 32);
                }
            }
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 37);
            set => EndianHelpers.SetUInt16LittleEndian(data, 37, value);
        }
        
        //Warning: This has to match the definitions in cynelio.c
        public enum ControlEnum : int
        {
            Invalid = 0,
            SetDriveLabel = 1,
            SetDirectory = 2,
            SetFilename = 3,
            SetDeviceData = 4,

            GetStatus = 0x10,

            StartDownload = 0x50,
            StartUpload = 0x51,

            Abort = 255
        }
    }
}
