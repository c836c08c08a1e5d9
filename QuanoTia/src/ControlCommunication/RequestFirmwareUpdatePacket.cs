/*
 * Carries a file location in a 256-byte field starting at offset 3, right after the header,
 * followed by the little-endian checksum at 259.
 */
using System;
using System.Linq;
using System.Text;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class RequestFirmwareUpdatePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public const int MaxFileNameLength = 256;

        public string FileLocation
        {
            get
            {
                // Each byte before the first zero becomes one char directly, so bytes above 127
                // map to the matching Latin-1 code points rather than being decoded.
                var sb = new StringBuilder(MaxFileNameLength); sb.Append(data.Skip(3).TakeWhile(c => c != 0).Select(c => (char)c).ToArray());
                return (sb.ToString());
            }
            set
            {
                // Null zeroes the whole field; otherwise each char is cut to its low byte and at
                // most 256 bytes are copied.
                if (value == null)
                    Array.Clear(data, 3, MaxFileNameLength);
                else
                    Array.Copy(value.Select(c => (byte)c).ToArray(), 0, data, 3, value.Length > MaxFileNameLength ? MaxFileNameLength : value.Length);
            }
        }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 259); } set { EndianHelpers.SetUInt16LittleEndian(data, 259, value); } }

        public RequestFirmwareUpdatePacket() : base(PacketType.RequestFirmwareUpdate) { }
        public override string ToString()
        {
            return "RequestFirmwareUpdatePacket";
        }
    }
}
