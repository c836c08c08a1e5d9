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
    }
}
