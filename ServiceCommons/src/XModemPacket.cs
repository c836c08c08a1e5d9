#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion

namespace ServiceCommons
{
    /// <summary>
    /// Represents an XModemPacket that can be used by the service and created from a file.
    /// </summary>
    public class XModemPacket
    {
        /// <summary>
        /// Control character lookup.
        /// </summary>
        public const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06,
            NAK = 0x15, CAN = 0x18, CTRLZ = 0x1A, ESC = 0x1B, FILL = 0xFF;

        /// <summary>
        /// A production XModem packet is 1024 bytes headed by a STX (thus comprising 1029 bytes)
        /// since we support both 1024 and 128 X-ModemPackets.
        /// </summary>
        private const int PacketSize = 1024;
        /// <summary>
        /// The actual Packet.
        /// </summary>
        private byte[] packet;
        /// <summary>
        /// Need a special TELNET packet. This is a copy of the packet but each 255 value
        /// needs to have an extra 255 added in the array.
        /// </summary>
        private byte[] packet_Telnet;

        /// <summary>
        /// Length of the actual Packet.
        /// </summary>
        private int packetLen, packetLen_Telnet;

        /// <summary>
        /// The formatted packet data.
        /// </summary>
        public byte[] Data { get { return packet; } }

        /// <summary>
        /// The private constructor generating an XModemPacket. It will create a packet containing a header indicating
        /// if the packet is an STX packet or SOH packet, the correct sequence value, a CRC of the packet.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataLen"></param>
        /// <param name="xmodemSize"></param>
        /// <param name="sequenceNo"></param>
        /// <returns></returns>
        private XModemPacket(byte[] data, int dataLen, int xmodemSize, int sequenceNo)
        {
            /**
             * We need to append the various info onto the Packet.
             * There will be a two byte header indictaing STX, then the Sequence,
             * then the CRC. The PacketLength is either 1029 or 133, in association
             * witht the actual XmodemPackekt
             */

            // Determine Packet Size
            if (xmodemSize == PacketSize)
            {
                // 1024 size, 2 header, 1024 packet size, 2 bytes for CRC
                packetLen = 1029;
            }
            else
            {
                // 128 size, 2 header, 128 packet size, 2 bytes for CRC
                packetLen = 133;
            }

            // Every byte starts as FILL, so any tail that dataLen does not cover stays 0xFF.
            packet = new byte[packetLen];

            int i, j;

            for (i = 0; i < packetLen; i++)
            {
                packet[i] = 0xFF;
            }

            // Insert header
            if (dataLen == PacketSize)
            {
                // The header byte follows dataLen rather than xmodemSize; in this file both are
                // always 1024, so STX is always written.
                packet[0] = STX;
            }
            else
            {
                packet[0] = SOH;
            }

            // Sequence numbers wrap at 256, and the next byte holds the one's complement; for
            // sequence 1 the pair is 0x01, 0xFE.
            packet[1] = (byte)sequenceNo;
            packet[2] = (byte)~sequenceNo;


            // THIS COPIES DATA IN AT LOCATION 3!
            Array.Copy(data, 0, packet, 3, dataLen);

            /**
             * CRC and Checksum placed in last two indexes.
             */

            // Check sum for first version        
            i = 0;
            // This sums exactly xmodemSize data bytes, so a shorter data array still counts the
            // FILL padding.
            for (j = 0; j < xmodemSize; j++)
            {
                i = i + packet[j + 3];
            }
            // The checksum byte is overwritten by the CRC low byte two lines later, so only the
            // CRC reaches the sent packet.
            packet[packetLen - 1] = (byte)(i & 0xFF);

            // Insert CRC
            uint crc = CalcCrc(packet.Skip(3).ToArray(), xmodemSize);
            // The CRC goes in high byte first, ahead of the low byte.
            packet[packetLen - 2] = (byte)((crc >> 8) & 0xFF);
            packet[packetLen - 1] = (byte)(crc & 0xFF);

            // Generate a TELNET version of the packet -- requires FF to be inceased
            // even if a data byte.
            CreateTelnetData();
        }

        /// <summary>
        /// Calculates the CRC value.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private uint CalcCrc(byte[] data, int count)
        {
            uint crc = 0;
            uint index = 0;

            // The count is decremented before the test, so exactly count bytes are processed and a
            // count of zero leaves the CRC at zero.
            while ((--count) >= 0)
            {
                // Each byte is xored into the top of a 16-bit register, and 4129 is polynomial
                // 0x1021. Bits shifted past bit 15 are kept in the uint and are dropped only when
                // the caller masks the result.
                crc = crc ^ (uint)data[index++] << 8;

                int cycle = 8;
                // The do/while decrements before testing, so it runs exactly eight times, one
                // shift per bit.
                do
                {
                    if ((crc & 0x8000) > 0)
                    {
                        crc = crc << 1 ^ 4129;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                } while (--cycle > 0);
            }
            return crc;
        }

        /// <summary>
        /// Generates the required data to 'bump' the FF in a telnet resistant manner.
        /// </summary>
        private void CreateTelnetData()
        {
            packetLen_Telnet = 0;
            List<byte> telBytes  = new List<byte>();

            // Every 0xFF in the packet, header and CRC included, is written twice. A packet with k
            // such bytes grows to packetLen + k.
            for (int i=0; i < packetLen; i++)
            {
                if (packet[i] == XModemPacket.FILL)
                {
                    // need to add in a second 255, ONLY for FF being in the packet itself. Telnet related.
                    telBytes.Add(XModemPacket.FILL);
                    packetLen_Telnet++;
                }
                telBytes.Add(packet[i]);
                packetLen_Telnet++;
            }
            // create it
            packet_Telnet = new byte[packetLen_Telnet];
            // The ToArray result replaces the array allocated on the previous line.
            packet_Telnet = telBytes.ToArray();
        }

        /// <summary>
        /// Creates a list of 1024 byte XModemPackets. The last packet is padded with FILL bytes.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static IEnumerable<XModemPacket> CreatePackets(string file)
        {
            List<XModemPacket> packets = new List<XModemPacket>();
            // A missing file gives an empty list and no exception.
            if (!File.Exists(file))
            {
                return packets;
            }

            byte[] fileData = File.ReadAllBytes(file);

            // Get the number of packets required.
            int numPackets = (fileData.Count() / 1024) + 1;
            int seqNo = 1;
            for (int i = 0; i < numPackets; i++)
            {
                // Only the final, short remainder is padded to 1024 with FILL.
                if(fileData.Count() < PacketSize)
                {
                    // PAD IT!                
                    int n = fileData.Count();
                
                    // get actual data 
                    byte[] tempData = new byte[n];        
                    Array.Copy(fileData, tempData, n);

                    // Make up an XModemPacket
                    fileData = new byte[1024];

                    for(int j=0; j < 1024; j++) 
                    {
                        fileData[j] = XModemPacket.FILL;
                    }
                    // now add in actual file data
                    Array.Copy(tempData, fileData, n);
                }

                int packetLength = 1024;
                // Every packet is built as a full 1024-byte STX packet, 1029 bytes in total.
                XModemPacket xModemPacket = new XModemPacket(fileData, packetLength, PacketSize, seqNo);
                // The consumed 1024 bytes are dropped, so the next packet starts at the front
                // again.
                fileData = fileData.Skip(PacketSize).ToArray<byte>();

                packets.Add(xModemPacket);
                seqNo++;
                // Sequence starts at 1 and wraps 255 to 0, not back to 1.
                seqNo = seqNo & 0xFF;
            }

            return packets;
        }
    }
}
