/*
 * Integer width and height made from doubles, with Swap exchanging them.
 */
using System;

namespace Curve.Helper
{
    public class Size
    {
        public int Width;
        public int Height;

        public Size(double w, double h)
        {
            // Width adds 0.5 and height subtracts 0.5 before Math.Round, which rounds halves to
            // even: w = 2.3 gives 3, while w = 2.0 gives 2.
            Width = (int)Math.Round(w + 0.5);
            Height = (int)Math.Round(h - 0.5);
        }

        public void Swap()
        {
            int buffer = Width;
            Width = Height;
            Height = buffer;
        }
    }
}
