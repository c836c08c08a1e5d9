using System;
using System.Linq;
using Curve;
using Xunit;

namespace SysaTix.Tests.CurveLibrary
{
    // The scale rules the curve plot rests on: tick steps, value-to-pixel mapping and zoom.
    public class ScaleTests
    {
        static CCAxis VerticalAxis(out CCValues values)
        {
            CCAxis axis = new CCAxis("y");
            values = new CCValues(new double[] { 3, 37, 12, -4 }, axis);
            axis.Height = 400;
            axis.Init();
            return axis;
        }

        // Ticks are 1-2-5 steps, the scale covers all data and the ticks fill the axis length.
        [Fact]
        public void TicksAreRoundStepsCoveringTheData()
        {
            CCValues values;
            CCScaleBase scale = VerticalAxis(out values).Scale;

            double step = scale.UnScale(scale.ScaleBig).Value - scale.MinValueScaled.Value;
            double mantissa = step / Math.Pow(10, Math.Floor(Math.Log10(step)));
            Assert.Contains(new[] { 1.0, 2.0, 5.0 }, m => Math.Abs(m - mantissa) < 1e-9);

            Assert.True(scale.MinValueScaled <= -4 && scale.MaxValueScaled >= 37);
            double ticks = (scale.MaxValueScaled.Value - scale.MinValueScaled.Value) / step;
            Assert.InRange(ticks * scale.ScaleBig, scale.Length - scale.ScaleBig, scale.Length + scale.ScaleBig);
        }

        // Pixels are linear in the value; a vertical axis counts from the top, so larger values lie higher.
        [Fact]
        public void ValuesMapLinearlyToPixelsCountedFromTheTop()
        {
            CCValues values;
            CCScaleBase scale = VerticalAxis(out values).Scale;

            Assert.Equal(12.0, scale.UnScale(scale.DoScaleVal(12).Value).Value, 9);
            Assert.Equal(400 - scale.DoScaleVal(37).Value, values.Scale(1).Value, 9);
            Assert.True(values.Scale(1) < values.Scale(0) && values.Scale(0) < values.Scale(3));
            Assert.All(Enumerable.Range(0, 4), i => Assert.InRange(values.Scale(i).Value, 0, 400));

            CCAxis x = new CCAxis("x");
            CCValues positions = new CCValues(new[] { 0, 10, 20, 35 }, x);
            x.Horizontal = true;
            x.Width = 500;
            x.Init();
            double perUnit = (positions.Scale(1) - positions.Scale(0)).Value / 10;
            Assert.Equal(positions.Scale(0).Value + 35 * perUnit, positions.Scale(3).Value, 9);
        }

        // A bool track is one tick of 95% of the height, with true above false.
        [Fact]
        public void BoolTrackPutsTrueAboveFalse()
        {
            CCAxis axis = new CCAxis("b");
            CCValues values = new CCValues(new[] { false, true }, axis);
            axis.Height = 100;
            axis.Init();

            Assert.Equal(95, axis.Scale.ScaleBig);
            Assert.True(values.Scale(1) < values.Scale(0));
        }

        // Zooming to a pixel range shows at least that range, much narrower and scrollable; Reset restores the full range.
        [Fact]
        public void ZoomShowsTheDraggedRangeAndResetRestoresIt()
        {
            CCValues values;
            CCAxis axis = VerticalAxis(out values);
            CCScaleBase scale = axis.Scale;
            double? min = scale.MinValueScaled, max = scale.MaxValueScaled;
            double from = scale.UnScale(100).Value, to = scale.UnScale(200).Value;

            axis.Zoom(100, 200);

            Assert.True(scale.MinValueScaled <= from && scale.MaxValueScaled >= to);
            Assert.True(scale.MaxValueScaled - scale.MinValueScaled < (max - min) / 2);
            Assert.True(scale.Scrollable);

            axis.Reset();
            Assert.Equal(min, scale.MinValueScaled);
            Assert.Equal(max, scale.MaxValueScaled);
            Assert.False(scale.Scrollable);
        }
    }
}
