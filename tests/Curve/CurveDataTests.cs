using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Curve;
using Curve.Export;
using Curve.Helper;
using CurveData.Helper;
using Xunit;

namespace SysaTix.Tests.CurveLibrary
{
    // CSV export and the settings buffer of a curve control.
    public class CurveDataTests
    {
        // CCurveData accepts only an entry assembly of its own company: the curves are made inside
        // the running program (ProgramDomain).
        static CCurve NewCurve()
        {
            return new CCurve { Name = "TestCurve" };
        }

        static CCurve CurveWithData(out CCValues pressure)
        {
            CCurve curve = NewCurve();
            curve.AddX(new CCValues(new[] { 1, 2, 3 }, new CCAxis("Zeit")));
            pressure = new CCValues(new double[] { 2, -3, 10 }, new CCAxis("Druck", "bar")) { DisplayName = "Druck A" };
            curve.AddY(pressure);
            curve.AddY(new CCValues(new double[] { 7, 8, 9 }, new CCAxis("Temperatur")));
            return curve;
        }

        // One quoted column per series (x first, display names as header), one row per point.
        [Fact]
        public void CsvExportWritesOneColumnPerSeries()
        {
            string[] lines;
            using (var program = new ProgramDomain())
                lines = (string[])program.Call(typeof(CurveDataTests), nameof(ExportCsv));
            Assert.Equal(new[]
            {
                "\"Zeit\";\"Druck A\";\"Temperatur\";",
                "\"1\";\"2\";\"7\"",
                "\"2\";\"-3\";\"8\"",
                "\"3\";\"10\";\"9\"",
            }, lines);
        }

        static string[] ExportCsv()
        {
            CCValues pressure;
            string file = Path.GetTempFileName();
            using (CCurve curve = CurveWithData(out pressure))
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                ExportVisitor visitor = new ExportVisitor(file, ";");
                visitor.ExportFinished += (s, e) => done.Set();
                visitor.Visit(curve);
                // The export runs on its own thread; the UI thread keeps pumping meanwhile.
                for (int i = 0; i < 100 && !done.WaitOne(100); i++)
                    System.Windows.Forms.Application.DoEvents();
            }
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            return lines;
        }

        // Cumulated bars sum the curves of an axis into a copy; the stacked curves keep their own values.
        [Fact]
        public void CumulatedBarsLeaveTheStackedCurvesUnchanged()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("1,2,3 10,20,30", program.Call(typeof(CurveDataTests), nameof(StackBars)));
        }

        static string StackBars()
        {
            using (CCurve curve = NewCurve())
            {
                curve.AddX(new CCValues(new[] { 1, 2, 3 }, new CCAxis("Zeit")));
                CCAxis count = new CCAxis("Anzahl"), level = new CCAxis("Pegel");
                CCValues a = new CCValues(new int?[] { 1, 2, 3 }, count), c = new CCValues(new double?[] { 10, 20, 30 }, level);
                foreach (CCValues v in new[] { a, new CCValues(new int?[] { 4, 5, 6 }, count), c, new CCValues(new double?[] { 2, 2, 2 }, level) })
                {
                    v.Style.BarCumulative = true;
                    curve.AddY(v);
                }
                curve.BeginUpdate();
                curve.EndUpdate();
                return a[0] + "," + a[1] + "," + a[2] + " " + c[0] + "," + c[1] + "," + c[2];
            }
        }

        // Undo of a zoom level leaves a y axis added after it as it is.
        [Fact]
        public void ZoomUndoKeepsAnAxisAddedAfterThePush()
        {
            using (var program = new ProgramDomain())
                Assert.Equal(true, program.Call(typeof(CurveDataTests), nameof(PushAddAxisPop)));
        }

        static bool PushAddAxisPop()
        {
            CCValues pressure;
            using (CCurve curve = CurveWithData(out pressure))
            {
                StackInfo stack = new StackInfo(curve);
                stack.Push();
                curve.AddY(new CCValues(new double[] { 4, 5, 6 }, new CCAxis("Strom")));
                return stack.Pop();
            }
        }

        // Settings written to the buffer (as the curve window stores them) bring back a changed style.
        [Fact]
        public void StyleComesBackFromThePersistenceBuffer()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("True 3", program.Call(typeof(CurveDataTests), nameof(StyleRoundTrip)));
        }

        static string StyleRoundTrip()
        {
            CCValues pressure;
            using (CCurve curve = CurveWithData(out pressure))
            {
                pressure.Style.Colour = CColor.Orange;
                pressure.Style.LineWidth = 3;
                using (var cache = new CCurvePropertyCacheT(curve.Data))
                    cache.Write();

                pressure.Style.Colour = CColor.Black;
                pressure.Style.LineWidth = 1;
                using (var cache = new CCurvePropertyCacheT(curve.Data))
                    cache.Read(false);

                return (pressure.Style.Colour == CColor.Orange) + " " + pressure.Style.LineWidth;
            }
        }
    }
}
