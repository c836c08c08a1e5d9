/*
 * Extension methods that draw text at an angle and measure the box the rotated text occupies.
 * DrawStringRotated moves the origin to the point, rotates, draws at the new origin, then undoes
 * the rotation and the move in reverse order.
 */
using System;
using System.Drawing;

namespace Curve
{
    public static class GraphicsExtension
    {
        #region DrawStringRotated
        public static void DrawStringRotated(this System.Drawing.Graphics g, string text, System.Drawing.Font font, System.Drawing.Brush brush, float x, float y, float angle)
        {
            g.TranslateTransform(x, y);
            g.RotateTransform(angle);
            g.DrawString(text, font, brush, new PointF(0,0));
            g.RotateTransform(-angle);
            g.TranslateTransform(-x, -y);
        }

        #endregion //DrawStringRotated
        public static System.Drawing.SizeF MeasureStringRotated(this System.Drawing.Graphics g, string text, System.Drawing.Font font, float angle)
        {
            var size = g.MeasureString(text, font);
            // These lines work out the bounding box of a w×h rectangle rotated by angle degrees,
            // with cos(90−angle) standing for sin. The width is |w cos| + |h sin| and the height
            // is |w sin| + |h cos|. For example, a 50×10 string at 90 degrees measures 10×50.
            double a = Math.Abs(Math.Cos(NumericExtensions.ToRadians(90 - angle)) * size.Width);
            double b = Math.Abs(Math.Cos(NumericExtensions.ToRadians(angle)) * size.Height);
            double d = Math.Abs(Math.Cos(NumericExtensions.ToRadians(angle)) * size.Width);
            double c = Math.Abs(Math.Cos(NumericExtensions.ToRadians(90 - angle)) * size.Height);
            return new SizeF((float)(d + c), (float)(a + b));
        }
    }
}
