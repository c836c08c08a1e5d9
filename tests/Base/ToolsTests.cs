using System.Text;
using Tools;
using Xunit;

namespace SysaTix.Tests.Base
{
    public class ToolsTests
    {
        [Fact]
        public void Crc16_IsTheSdoBlockTransferCrc()
        {
            // CANopen SDO block CRC (CRC-16/XMODEM): check value of "123456789" is 0x31C3.
            Assert.Equal(0x31C3, Crc.CalcCrc16(Encoding.ASCII.GetBytes("123456789"), 0, 0x1021));
        }

        [Fact]
        public void EndianHelpers_ReadAndWriteInTheirByteOrder()
        {
            var data = new byte[] { 0x00, 0x78, 0x56, 0x34, 0x12 };
            Assert.Equal(0x12345678u, EndianHelpers.GetUInt32LittleEndian(data, 1));
            Assert.Equal((short)0x7856, EndianHelpers.GetInt16(EndianHelpers.Endian.Big, data, 1));

            EndianHelpers.SetUInt16LittleEndian(data, 0, 0xBEEF);
            Assert.Equal(new byte[] { 0xEF, 0xBE }, new[] { data[0], data[1] });
            EndianHelpers.SetInt32LittleEndian(data, 1, -2);
            Assert.Equal(-2, EndianHelpers.GetInt32(EndianHelpers.Endian.LittleEndian, data, 1));
        }
    }
}
