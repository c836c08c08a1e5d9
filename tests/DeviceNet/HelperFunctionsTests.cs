using System.Text;
using DeviceNetHelper;
using DeviceNetProtocol.Communication;
using Xunit;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// The functions a send-action script calls (013), on the program's active interface.
    /// </summary>
    public class HelperFunctionsTests
    {
        [Fact]
        public void ScriptFunctions_InvokeServicesAndPollTheSlave()
        {
            CanInterfaceManager manager = SlaveBus.FreshManager();
            // the main window sets the decoder when DeviceNet is on
            manager.GetActiveCanInterface().DeviceNet = new DeviceNetProtocol.DeviceNetProtocol();
            using (new SlaveBus(manager.GetActiveCanInterface()))
            {
                var functions = new Functions(SlaveBus.Tool, SlaveBus.Mac);
                // Get_Attribute_Single of the identity's product name (a fragmented reply)
                byte[] name = functions.InvokeService(1, 1, 0x0E, new byte[] { 7 });
                Assert.Equal("Stand-in DIO 4/4", Encoding.ASCII.GetString(name, 1, name[0]));
                // the explicit connection is released after each call
                Assert.Equal(new byte[] { 0xA2, 0x03 }, functions.InvokeService(1, 1, 0x0E, new byte[] { 1 }));

                // a poll by hand: the script allocates the poll connection and sets its packet rate
                using (new AllocateMscs(new Config(manager.GetActiveCanInterface(), SlaveBus.Tool, SlaveBus.Mac), AllocateMscs.AllocationChoice.Polled))
                {
                    functions.InvokeService(5, 2, 0x10, new byte[] { 9, 100, 0 });
                    functions.TxIOMessage("poll", 0x405 | SlaveBus.Mac << 3, new byte[] { 1, 2, 3, 4 });
                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, functions.RxIOMessage("poll response", 0x3C0 | SlaveBus.Mac, 4));
                }
            }
            manager.GetActiveCanInterface().DeviceNet = null;
        }
    }
}
