using System;
using System.Linq;
using Xunit;
using Curve;
namespace SysaTix.Tests.Curve
{
    public class ProbeTests
    {
        [Fact]
        public void Probe1()
        {
            var a = new CCAxis("y");
            var v = new CCValues(new double[] { 3, 37, 12, -4 }, a);
            a.Height = 400; a.Init();
            var s = a.Scale;
            string r = $"len {s.Length} big {s.ScaleBig} small {s.ScaleSmall} min {s.MinValueScaled} max {s.MaxValueScaled} step {s.UnScale(s.ScaleBig) - s.MinValueScaled} px37 {s.DoScaleVal(37)} pxm4 {s.DoScaleVal(-4)} sc {string.Join(",", Enumerable.Range(0,4).Select(i => v.Scale(i)))} scrollable {s.Scrollable}";
            a.Zoom(100, 200);
            r += $"\nzoom min {s.MinValueScaled} max {s.MaxValueScaled} step {s.UnScale(s.ScaleBig) - s.MinValueScaled} scrollable {s.Scrollable} zooming";
            a.Reset();
            r += $"\nreset min {s.MinValueScaled} max {s.MaxValueScaled} scrollable {s.Scrollable} screen {System.Windows.Forms.Screen.PrimaryScreen.Bounds}";
            var b = new CCAxis("b"); var bv = new CCValues(new bool[] { false, true, true }, b); b.Height = 100; b.Init();
            r += $"\nbool big {b.Scale.ScaleBig} f {bv.Scale(0)} t {bv.Scale(1)}";
            var x = new CCAxis("x"); var xv = new CCValues(new int[] { 0, 10, 20, 35 }, x); x.Horizontal = true; x.Width = 500; x.Init();
            r += $"\nx big {x.Scale.ScaleBig} min {x.Scale.MinValueScaled} max {x.Scale.MaxValueScaled} sc {string.Join(",", Enumerable.Range(0,4).Select(i => xv.Scale(i)))} fmt {x.Scale.FormatValue(x.Scale.MinValueScaled)}";
            Assert.Fail(r);
        }
    }
}
