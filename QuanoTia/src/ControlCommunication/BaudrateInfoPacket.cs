/*
 * Maps the BaudrateInfo telegram onto the inherited data buffer, each property reading or writing
 * fixed offsets. Part number sits at 3–4 and part count at 5–6 as little-endian 16-bit values, and
 * the baud rate at 7–10 as little-endian 32-bit. Scan order is at 11, a 20-byte ASCII name at
 * 12–31, and the checksum at 32–33.
 */
using System;
using System.Linq;
using System.Text;
using Tools;
using System.Globalization;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// This packet is send from device to computer in idle mode
    /// </summary>
    public class BaudrateInfoPacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public BaudrateInfoPacket() : base(PacketType.BaudrateInfo)
        {
        }

        public ushort PartNo
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 3);
            set => EndianHelpers.SetUInt16LittleEndian(data, 3, value);
        }

        public ushort Parts
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 5);
            set => EndianHelpers.SetUInt16LittleEndian(data, 5, value);
        }

        public uint Baudrate
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 7);
            set => EndianHelpers.SetUInt32LittleEndian(data, 7, value);
        }

        public byte ScanOrder
        {
            get => data[11];
            set => data[11] = value;
        }

        private const int NameLength = 20;
        public string Name
        {
            get
            {
                // Finds the name's length by stopping at the first zero byte; a name that fills
                // all 20 bytes has no terminator, so the scan ends at NameLength.
                var c = 0;
                for (; c < NameLength; c++)
                {
                    if (data[12 + c] == 0)
                    {
                        break;
                    }
                }
                // Example: bytes 'C','A','N',0,… give c = 3 and the name "CAN"; the ASCII decoder
                // turns any byte above 0x7F into '?'.
                return new string(Encoding.ASCII.GetString(data.Skip(12).Take(c).ToArray()).ToCharArray());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    //This is the way to clear a block of memory
                    Array.Clear(data, 12, NameLength);
                }
                else
                {
                    var c = 0;
                    // Writes at most NameLength characters, so a 25-character name keeps only its
                    // first 20; each char is narrowed to its low byte with no encoding step.
                    while (c < (value.Length > NameLength ? NameLength : value.Length))
                    {
                        data[12 + c] = (byte)value[c];
                        c++;
                    }
                }
            }
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 32);
            set => EndianHelpers.SetUInt16LittleEndian(data, 32, value);
        }

        public override string ToString()
        {
            return "BaudrateInfoPacket " + Name + " (" + Baudrate.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
