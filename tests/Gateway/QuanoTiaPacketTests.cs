/*
 * Checks the framing of the gateway protocol: its CRC-16, two GatewayInfoPacket fields that must
 * not disturb each other, and PacketFactory decoding pushed byte streams. Frame builds bytes as
 * the service sends them. Each factory test attaches handlers, pushes bytes and waits with a
 * timeout on an event the handlers set. It then checks the decoded fields after the factory is
 * disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using QuanoTia;
using QuanoTia.V04;
using Xunit;

namespace SysaTix.Tests.Gateway
{
    public class QuanoTiaPacketTests
    {
        /// <summary>
        /// The CRC field is the last two bytes of RawData, so the sum covers the length minus 2.
        /// The field is set before RawData is copied into the frame.
        /// </summary>
        private static byte[] Frame(ValbeVanPacket packet)
        {
            // As the service sends it: AF FE, the packet, its CRC over all but the CRC field.
            ((IHaveCheckSum)packet).CheckSum = Crc.CalcCrc16(packet.RawData, packet.RawData.Length - 2);
            return new byte[] { 0xAF, 0xFE }.Concat(packet.RawData).ToArray();
        }

        [Fact]
        public void Crc16_IsThePoly755BCrc()
        {
            // CRC-16/OPENSAFETY-B (poly 0x755B, init 0): check value 0x20FE.
            Assert.Equal(0x20FE, Crc.CalcCrc16(Encoding.ASCII.GetBytes("123456789"), 9));
        }

        [Fact]
        public void GatewayInfo_FlagsAndPortNameKeepTheirValues()
        {
            // As the service fills it: the flags, then the serial port's name.
            var info = new QuanoTia.ControlCommunication.GatewayInfoPacket { IsActive = false, HasError = false, ComPortName = "COM3" };
            Assert.False(info.IsActive);
            Assert.False(info.HasError);

            // After the name is set, setting IsActive must leave ComPortName as it was; the next
            // assertion checks the flag doesn't write over the name.
            info.IsActive = true;
            Assert.Equal("COM3", info.ComPortName);
        }

        [Fact]
        public void PacketFactory_DecodesAFramedPacketAndDropsOneWithABadCrc()
        {
            var sent = new ReadWriteValuePacket { Index = 1, SubIndex = 1, Value = 125000, Action = ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten };
            byte[] good = Frame(sent);
            // The copy keeps good's checksum intact. Flipping one bit of byte 9, inside the packet
            // after the two-byte mark, must make the CRC fail.
            byte[] bad = (byte[])good.Clone();
            bad[9] ^= 0x01;

            ReadWriteValuePacket received = null;
            string error = null;
            var got = new AutoResetEvent(false);
            using (var factory = new PacketFactory("test"))
            {
                factory.PacketReceived += (s, e) => { received = e.Packet as ReadWriteValuePacket; got.Set(); };
                factory.ErrorHappened += (s, e) => { error = e.Message; got.Set(); };

                // Two stray bytes precede the broken frame; the factory must report a checksum
                // error and no packet.
                factory.Push(new byte[] { 0x00, 0x13 }.Concat(bad));
                Assert.True(got.WaitOne(2000));
                Assert.Contains("checksum", error);
                Assert.Null(received);

                // The good frame pushed afterwards must still decode, with its fields checked
                // below.
                factory.Push(good);
                Assert.True(got.WaitOne(2000));
            }
            Assert.Equal(125000, received.Value);
            Assert.Equal(1, received.Index);
            Assert.Equal(ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten, received.Action);
        }
    
        // The checksum of a real time clock packet follows its seconds instead of overwriting their top byte.
        [Fact]
        public void PacketFactory_DecodesARealTimeClockPacketWithItsSeconds()
        {
            // The four bytes of Seconds all differ, so a checksum written over any of them would
            // change the value read back.
            var sent = new RealTimeClockPacket { Command = RealTimeClockPacket.CommandEnum.RtcWrite, Seconds = 0x6543210F };
            RealTimeClockPacket received = null;
            var got = new AutoResetEvent(false);
            using (var factory = new PacketFactory("test"))
            {
                factory.PacketReceived += (s, e) => { received = e.Packet as RealTimeClockPacket; got.Set(); };
                factory.Push(Frame(sent));
                Assert.True(got.WaitOne(2000));
            }
            Assert.Equal(0x6543210Fu, received.Seconds);
        }

        [Fact]
        public void PacketFactory_AnnouncesAFileReadStreamBeforeItsData()
        {
            // A file read answer is followed by Size raw bytes, handed on in 512-byte blocks.
            var response = new FileTransferResponsePacket { RequestType = FileTransfer.RequestTypeEnum.FileRead, Size = 1000 };
            // Bytes 0 to 999, wrapping at 256, so both order and content are checked.
            byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

            var events = new List<string>();
            var received = new List<byte>();
            var done = new ManualResetEvent(false);
            using (var factory = new PacketFactory("test"))
            {
                factory.StreamStarting += (s, e) => events.Add("start " + e.Size);
                factory.StreamPacketFinished += (s, e) =>
                {
                    events.Add("data " + e.Data.Length);
                    received.AddRange(e.Data);
                    if (received.Count == 1000) done.Set();
                };
                factory.Push(Frame(response).Concat(data));
                Assert.True(done.WaitOne(3000));
            }
            // 1000 bytes must give one start event with the size, then blocks of 512 and 488.
            Assert.Equal(new[] { "start 1000", "data 512", "data 488" }, events);
            Assert.Equal(data, received);
        }
    }
}
