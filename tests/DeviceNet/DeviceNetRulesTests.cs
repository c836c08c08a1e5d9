/*
 * Feeds single CAN frames to a DeviceNetProtocol decoder. It checks that error responses name
 * their general and additional codes, and that the same bytes on an I/O id decode to no service.
 */
using System;
using System.Linq;
using CanComm;
using CommBase.Protocol;
using DeviceNetProtocol;
using Xunit;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// Decoding rules beside tests/Can/DeviceNetDecodingTests.cs: error responses. Slave MAC 10.
    /// </summary>
    public class DeviceNetRulesTests
    {
        private readonly IProtocol protocol = new DeviceNetProtocol.DeviceNetProtocol();

        /// <summary>
        /// Data is hex bytes split on single spaces; decode errors are discarded.
        /// </summary>
        private IDeviceNetPackage Frame(int cobId, string data)
        {
            IError[] errors;
            return (IDeviceNetPackage)protocol.Analyze(new CanIncoming(cobId, data.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray(), DateTime.Now), out errors);
        }

        [Theory]
        [InlineData("3F 94 14 FF", "Attribute not supported, additional code FF", "14: Attribute not supported")]
        [InlineData("3F 94 0C 01", "Object state conflict, additional code 01", "C: Object state conflict")]   // allocation refused
        public void ErrorResponse_NamesGeneralAndAdditionalCode(string data, string description, string general)
        {
            // For "3F 94 14 FF", general code 0x14 gives the third field "14: Attribute not
            // supported", and FF becomes the additional code.
            var package = Frame(0x453, data);
            Assert.IsType<ErrorResponse>(package.Service);
            Assert.Equal(description, package.Description);
            Assert.Equal(general, package.Service.GetFields()[2].Value);
        }

        [Fact]
        public void IoData_IsNeverAnErrorResponse()
        {
            // These bytes would read as an error response, but 0x3CA is 0x3C0 | 10, the poll
            // response id form.
            Assert.Null(Frame(0x3CA, "94 14 FF").Service);   // poll response of 10
        }
    }
}
