using System;
using System.Linq;
using Curve;
using SysaTix.LogWindow;
using Xunit;

namespace SysaTix.Tests.CurveWindow
{
    /// <summary>
    /// How a curve channel turns frames into values: its bit field of the data (little endian), then
    /// its value type (evaluation card).
    /// </summary>
    public class ChannelValueTests
    {
        static CurveChannel Channel(int startbit, int length)
        {
            return new CurveChannel("c", 0, new CCAxis("a")) { Startbit = startbit, Length = length };
        }

        static string Plotted(CurveChannel channel, int firstValue)
        {
            Assert.True(channel.Evaluate(firstValue));
            return string.Join(",", Enumerable.Range(0, channel.Values.Length).Select(i => System.Convert.ToString(channel.Values[i])));
        }

        [Fact]
        public void BitFieldIsReadLittleEndianFromTheStartBit()
        {
            byte[] frame = { 0x55, 0x34, 0x12, 0x80, 0, 0, 0, 0x80 };
            Func<int, int, long?> read = (start, length) =>
            {
                CurveChannel channel = Channel(start, length);
                return channel.AssignData(frame) ? channel.Data.Single() : null;
            };
            Assert.Equal(0x1234, read(8, 16));
            Assert.Equal(5, read(4, 4));
            Assert.Equal(1, read(31, 1));
            Assert.Equal(unchecked((long)0x8000000080123455), read(0, 64));
            // Bits beyond the frame's data: no value (the window then drops the channel).
            Assert.Null(read(60, 8));
        }

        [Fact]
        public void EvaluationCardScalesDigitalToPhysicalLikeTheRawValues()
        {
            CurveChannel raw = Channel(0, 16), channel = Channel(0, 16);
            channel.EvalCard = new EvaluationCard("Temp", "UInt16", 210, 1100, -40, 100, "degC");
            foreach (short value in new short[] { 100, 600, 1100 })
            {
                raw.AssignData(BitConverter.GetBytes(value));
                channel.AssignData(BitConverter.GetBytes(value));
            }
            Assert.Equal(",100,600,1100,1100", Plotted(raw, 0));
            Assert.Equal(",-40,85,210,210", Plotted(channel, 0));
            // From a later sample on (older ones left of the shown span) there is no leading gap.
            Assert.Equal("85,210,210", Plotted(channel, 1));
            // Past the last sample (nothing newer to draw) the last value is held, as with a card.
            Assert.Equal("1100", Plotted(raw, 3));
            Assert.Equal("degC", channel.Values.Axis.Style.Unit);
        }

        [Fact]
        public void RawValueTypesReadBoolAndDoubleBits()
        {
            CurveChannel bit = Channel(1, 1);
            bit.EvalCard = EvaluationCard.LoadList().Single(c => c.Identification == EvaluationCard.BoolRawData);
            bit.AssignData(new byte[] { 2 });
            bit.AssignData(new byte[] { 1 });
            Assert.Equal(",True,False,False", Plotted(bit, 0));

            CurveChannel real = Channel(0, 64);
            real.EvalCard = EvaluationCard.LoadList().Single(c => c.Identification == EvaluationCard.DoubleRawData);
            real.AssignData(BitConverter.GetBytes(-2.5));
            Assert.Equal(",-2.5,-2.5", Plotted(real, 0));
        }
    }
}
