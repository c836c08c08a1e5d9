/*
 * Integer rectangle built from a corner and a Size, with point and overlap tests that include
 * edges.
 */
namespace Curve.Helper
{
    public class Rectangle
    {
        public int Left;
        public int Top;
        public Size S;

        public int Height
        {
            get { return S.Height; }
        }

        public int Width
        {
            get { return S.Width; }
        }

        public int Right
        {
            get { return Left + Width; }
        }

        public int Bottom
        {
            get { return Top + Height; }           
        }

        public Rectangle(double x, double y, Size s)
        {
            // Casting truncates toward zero, so 3.9 becomes 3 and -1.7 becomes -1.
            Left = (int) x;
            Top = (int) y;
            S = s;
        }

        public bool Contains(double x, double y)
        {
            // All four edges count as inside, so the point (Right, Bottom) is contained.
            return x >= Left && x <= Right && y >= Top && y <= Bottom;
        }

        public bool IntersectsWith(Rectangle other)
        {
            // Because the comparisons are inclusive, rectangles that only share an edge still
            // intersect.
            return other.Left <= Right && other.Right >= Left && other.Top <= Bottom && other.Bottom >= Top;
        }
    }
}
