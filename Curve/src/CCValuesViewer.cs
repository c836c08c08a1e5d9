/*
 * Adapts the shared values viewer to System.Drawing types. ResetBars makes a fresh viewer for a
 * pane. Draw and DrawDots each build a short-lived viewer that pairs the given values with this
 * instance, then draw into the values' axis pane at the given positions.
 */
using System.Drawing;
using Curve.Helper;

namespace Curve
{
	class CCValuesViewer : CurveData.CCValuesViewer<Graphics, Font, Pen, Brush>
	{
        public static CCValuesViewer ResetBars(CCPane pane)
        {
            return new CCValuesViewer(new CFormsViewer(pane));
        }

        private CCValuesViewer(CFormsViewer viewer): base(viewer){            
        }

        /// <summary>
        /// Used only by Draw and DrawDots to combine new values with an existing instance.
        /// </summary>
        private CCValuesViewer(CCValues values, CCValuesViewer other) : base(values, other) { }

        internal void Draw(CCValues positions, CCValues values)
        {
            new CCValuesViewer(values, this).Draw(values.Axis.Pane as CCPane, positions);
        }

        internal void DrawDots(CCValues positions, CCValues values)
        {
            new CCValuesViewer(values, this).DrawDots(values.Axis.Pane as CCPane, positions);
        }
    }
}
