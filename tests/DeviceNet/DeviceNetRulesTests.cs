using System;
using System.Linq;
using CanComm;
using CommBase.Protocol;
using DeviceNetProtocol;
using Xunit;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// Decoding rules beside tests/Can/DeviceNetDecodingTests.cs: the I/O and connection set ids of
    /// the predefined master/slave set, and error responses. Tool MAC 63, slave MAC 10.
    /// </summary>
    public class DeviceNetRulesTests
    {
        private readonly IProtocol protocol = new DeviceNetProtocol.DeviceNetProtocol();

        private IDeviceNetPackage Frame(int cobId, string data)
        {
            IError[] errors;
            return (IDeviceNetPackage)protocol.Analyze(new CanIncoming(cobId, data.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray(), DateTime.Now), out errors);
        }

        [Theory]
        [InlineData(0x38A, 1, 14, 10, -1, "Slave's I/O bit-strobe response")]
        [InlineData(0x5F8, 2, 0, 63, -1, "Master's I/O bit-strobe command")]        // the master's MAC
        [InlineData(0x455, 2, 5, -1, 10, "Master's I/O poll command or change of state/cyclic message")]
        [InlineData(0x456, 2, 6, -1, 10, "Group 2 only unconnected explicit request")]
        public void IoAndConnectionSetIds_GiveTheMacOfTheirEnd(int cobId, int group, int id, int src, int dst, string text)
        {
            var package = Frame(cobId, "3F 00");
            Assert.Equal(new[] { group, id, src, dst }, new[] { package.Group, package.ID, package.Node, package.DstNode });
            Assert.Equal(text, package.IDText);
        }

        [Theory]
        [InlineData("3F 94 14 FF", "Attribute not supported, additional code FF", "14: Attribute not supported")]
        [InlineData("3F 94 0C 01", "Object state conflict, additional code 01", "C: Object state conflict")]   // allocation refused
        public void ErrorResponse_NamesGeneralAndAdditionalCode(string data, string description, string general)
        {
            var package = Frame(0x453, data);
            Assert.IsType<ErrorResponse>(package.Service);
            Assert.Equal(description, package.Description);
            Assert.Equal(general, package.Service.GetFields()[2].Value);
        }

        [Fact]
        public void IoData_IsNeverAnErrorResponse()
        {
            Assert.Null(Frame(0x3CA, "94 14 FF").Service);   // poll response of 10
        }
    }
}
