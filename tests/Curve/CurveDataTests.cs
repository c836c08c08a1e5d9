using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Curve;
using Curve.Export;
using Curve.Helper;
using CurveData.Helper;
using Xunit;

namespace SysaTix.Tests.Curve
{
    // CSV export and the settings buffer of a curve control.
    public class CurveDataTests
    {
        // The test host has no entry assembly, which CCurveData's run-time check reads; in the
        // designer context the control is made without that check.
        static CCurve NewCurve()
        {
            LicenseContext old = LicenseManager.CurrentContext;
            LicenseManager.CurrentContext = new System.ComponentModel.Design.DesigntimeLicenseContext();
            try
            {
                return new CCurve { Name = "TestCurve" };
            }
            finally
            {
                LicenseManager.CurrentContext = old;
            }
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
            CCValues pressure;
            string file = Path.GetTempFileName();
            using (CCurve curve = CurveWithData(out pressure))
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                ExportVisitor visitor = new ExportVisitor(file, ";");
                visitor.ExportFinished += (s, e) => done.Set();
                visitor.Visit(curve);
                Assert.True(done.WaitOne(10000));
            }

            Assert.Equal(new[]
            {
                "\"Zeit\";\"Druck A\";\"Temperatur\";",
                "\"1\";\"2\";\"7\"",
                "\"2\";\"-3\";\"8\"",
                "\"3\";\"10\";\"9\"",
            }, File.ReadAllLines(file));
            File.Delete(file);
        }

        // Settings written to the buffer (as the curve window stores them) bring back a changed style.
        [Fact]
        public void StyleComesBackFromThePersistenceBuffer()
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

                Assert.True(pressure.Style.Colour == CColor.Orange);
                Assert.Equal(3, pressure.Style.LineWidth);
            }
        }
    }
}
