/*
 * Clamps a coordinate passed by reference into a rectangle's vertical or horizontal range,
 * returning true when it already lay inside and false when it was moved to the nearest edge.
 */
namespace Curve.Helper
{
    public class CViewHelper
    {
        public static bool CheckVerticalBounds(ref double y1, Rectangle bounds)
        {
            var result = true;

            if (y1 < bounds.Top)
            {
                y1 = bounds.Top;
            }
            else if (y1 > bounds.Bottom)
            {
                y1 = bounds.Bottom;
            }
            else
            {
                result = false;
            }

            // The flag is set when no clamping happened, so the negation turns it back into "was
            // inside".
            return !result;
        }

        public static bool CheckHorizontalBounds(ref double x1, Rectangle bounds)
        {
            var result = false;
            // Edge values count as inside: x1 equal to bounds.Right stays unchanged and returns
            // true.
            if (x1 < bounds.Left)
            {
                x1 = bounds.Left;
            }
            else if (x1 > bounds.Right)
            {
                x1 = bounds.Right;
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
