using System;
using TimeoutException = DeviceNetProtocol.Communication.TimeoutException;
using System.Linq;
using System.Text;
using DeviceNetProtocol.Communication;
using Xunit;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// Explicit messaging of 016 against the stand-in's slave (MAC 10), tool MAC 63.
    /// </summary>
    public class ExplicitMessagingTests
    {
        [Fact]
        public void SetAndGetAttribute_FragmentedBothWays()
        {
            using (var bus = new SlaveBus())
            {
                IConfig config = new Config(bus.Active, SlaveBus.Tool, SlaveBus.Mac);
                using (new AllocateMscs(config))
                {
                    // 4 header bytes, attribute and 4 output bytes: sent in fragments
                    new SetAttributeSingle(config, 4, 150, 3, new byte[] { 1, 2, 3, 4 });
                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, new GetAttributeSingle(config, 4, 100, 3).Data);
                    // the product name (length byte + 16 characters) comes back in fragments
                    byte[] name = new GetAttributeSingle(config, 1, 1, 7).Data;
                    Assert.Equal("Stand-in DIO 4/4", Encoding.ASCII.GetString(name, 1, name[0]));
                }
            }
        }

        [Fact]
        public void ErrorResponse_AndNoAnswer_Throw()
        {
            using (var bus = new SlaveBus())
            {
                IConfig config = new Config(bus.Active, SlaveBus.Tool, SlaveBus.Mac);
                // no explicit connection yet: the slave ignores the request
                Assert.Throws<TimeoutException>(() => new GetAttributeSingle(config, 1, 1, 1));
                using (new AllocateMscs(config))
                {
                    // attribute 99 of the identity: error response 0x14 (attribute not supported)
                    var error = Assert.Throws<ErrorException>(() => new GetAttributeSingle(config, 1, 1, 99));
                    Assert.Equal("Attribute not supported, additional code FF", error.Message);
                    // a second master can't allocate the slave
                    Assert.Throws<ErrorException>(() => new AllocateMscs(new Config(bus.Active, 5, SlaveBus.Mac)));
                }
                // released: a new allocation succeeds
                new AllocateMscs(config).Dispose();
            }
        }
    }
}
