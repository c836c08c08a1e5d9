using System;
using System.Drawing;
using System.Linq;

namespace Curve.Helper
{
    /// <summary>
    /// Hit tests behind the pane tooltips and the context menu: which curve runs near a point of
    /// the plot area, and which axis lies under a point of the pane.
    /// </summary>
    internal abstract class CCToolTipBase
    {
        /// <summary>Largest distance in pixels at which a curve still counts as hit.</summary>
        protected const int MaxDistance = 5;

        /// <summary>
        /// location is relative to the plot origin of pane (CurveLeft, CurveTop). Returns 2 when a
        /// curve runs within MaxDistance pixels: rName is then its display name, or with format the
        /// tooltip text (the series' own tooltip handler may supply it). Returns 1 when no curve
        /// is near, so the caller may look for an axis, and 0 when the curve has no data.
        /// </summary>
        internal static int GetClosestCurve(CCPane pane, bool format, Point location, ref object rName, ref Point rPos)
        {
            CCurve curve = pane?.Curve;
            if (curve == null || !curve.Data.Filled)
                return 0;

            CCValues positions = curve.Positions;
            int xn = curve.Data.FindPosition(location.X);
            if (xn < 0 || xn >= positions.Length)
                return 1;

            CCValues closest = null;
            int closestN = xn;
            int best = int.MaxValue;
            foreach (CCValues v in curve.Values.Where(v => v.Visible && v.Valid && !v.Cumulation && v.Axis.Pane == pane))
            {
                int n = xn;
                int diff = v.CurveIntersectsWith(ref n, location, positions, MaxDistance);
                if (diff < best)
                {
                    best = diff;
                    closest = v;
                    closestN = n;
                }
            }
            if (closest == null)
                return 1;

            if (!format)
            {
                rName = closest.DisplayName;
                return 2;
            }

            double position = curve.Data.ScalePos(location.X);
            string[] names;
            double?[] vals;
            CurveData.Helper.CColor[] colours;
            string[] formatted = null;
            if (curve.Data.GetValuesAtPosition(position, out names, out vals, out colours))
                curve.Data.FormatValues(vals, ref names, out formatted, false);

            object tip = closest.OnGetTooltipEvent(new TooltipEventArgs(position, xn, names, vals, formatted, closestN));
            rName = tip ?? closest.DisplayName + ": " + closest.Format(closestN)
                + "\n" + curve.AxisX.Name + ": " + positions.Format(closestN);
            return 2;
        }

        /// <summary>
        /// location is relative to the pane. A bool axis answers with its unit (the name of its
        /// curve), any other axis with its name.
        /// </summary>
        internal static bool GetClosestAxis(CCPane pane, Point location, ref string rName)
        {
            CCurve curve = pane?.Curve;
            if (curve == null || curve.AxisX == null)
                return false;

            foreach (CCAxis a in curve.AxisY)
            {
                if (a.Pane == pane && a.Visible && a.Scale != null && a.Contains(location))
                {
                    rName = a.PureBool ? a.Style.Unit : a.Name;
                    return true;
                }
            }
            if (curve.AxisX.Pane == pane && curve.AxisX.Contains(location))
            {
                rName = curve.AxisX.Name;
                return true;
            }
            return false;
        }
    }
}
