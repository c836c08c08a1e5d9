/*
 * Adapts the shared axis viewer to System.Drawing types, building its viewer from the axis's pane,
 * and reports the axis area as a rectangle.
 */
using System.Drawing;
using Curve.Helper;
using Rectangle = System.Drawing.Rectangle;

namespace Curve
{
    internal class CCAxisViewer : CurveData.CCAxisViewer<Graphics, Font, Pen, Brush>
    {
        public CCAxisViewer(CCAxis axis)
            : base(axis, new CFormsViewer(axis.Pane as CCPane))
        { }

        internal Rectangle GetRectangle(Graphics g)
        {
            // The height comes from CalcWidth measured with the given Graphics, so the result
            // depends on the drawing surface.
            return new Rectangle(Left, Bottom, Width, CalcWidth(g));
        }
    }
}
