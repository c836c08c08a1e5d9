using CurveData.Helper;

namespace CurveData.Forms.Converter
{
    /// <summary>
    /// Conversion between System.Drawing colours and the model colour CColor.
    /// </summary>
    public static class Color
    {
        public static CColor Convert(System.Drawing.Color c)
        {
            return new Curve.CColorForm(c);
        }

        public static System.Drawing.Color Convert(CColor c)
        {
            return c == null ? System.Drawing.Color.Black : System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
