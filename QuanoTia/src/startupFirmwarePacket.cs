/*
 * Exposes a startup firmware packet's fields as read-only properties, each decoding the inherited
 * data buffer at a fixed offset: node number at 3, serial number at 4 to 7, then little-endian
 * 16-bit hardware id, variant, three firmware versions and CRC at 8 to 19.
 */
using System;
using Tools;

namespace QuanoTia
{
    public class StartupFirmwarePacket : ValbeVanPacket, INeedAcknowledge
    {
        public byte NodeNo
        {
            get
            {
                // One byte, so byte order does not apply.
                return data[3];
            }
        }

        public UInt32 SerialNo
        {
            get
            {
                // Bytes 4 to 7, least significant first: 0x01 0x00 0x00 0x00 reads as 1.
                return EndianHelpers.GetUInt32LittleEndian(data, 4);
            }
        }

        public UInt16 HwId
        {
            get
            {
                return EndianHelpers.GetUInt16LittleEndian(data, 8);
            }
        }

        public UInt16 HwVariant
        {
            get
            {
                return EndianHelpers.GetUInt16LittleEndian(data, 10);
            }
        }

        public UInt16 FwVersionBootLoader
        {
            get
            {
                return EndianHelpers.GetUInt16LittleEndian(data, 12);
            }
        }

        public UInt16 FwVersionSystem
        {
            get
            {
                return EndianHelpers.GetUInt16LittleEndian(data, 14);
            }
        }

        public UInt16 FwVersionApplication
        {
            get
            {
                return EndianHelpers.GetUInt16LittleEndian(data, 16);
            }
        }

        public UInt16 Crc
        {
            get
            {
                // Bytes 18 and 19; the getter returns the stored value without computing it.
                return EndianHelpers.GetUInt16LittleEndian(data, 18);
            }
        }

        public StartupFirmwarePacket()
            : base(PacketType.StartupFirmware)   // default payload length is ok
        {
            //no constructor required
        }

    }
}
