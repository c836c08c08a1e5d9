/*
 * Provides an abstract drawing surface over the back end's context, font, pen and brush types,
 * with subclasses supplying every primitive, plus a shared helper that shifts rectangles so they
 * do not overlap those already placed. Placement state lives in a rectangle list that starts null
 * and only grows. A second class wraps an ICurve and turns commands into changes on it: switching
 * the grid on every axis together, zoom, real-time mode, resetting settings after confirmation,
 * refreshing data, showing or hiding values, and raising an export event through the curve's
 * BeginInvoke.
 */
using Curve;
using Curve.Helper;
using CurveData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CurveData.Helper
{
    /// <summary>
    /// bridge-class, to provide different graphic-environments
    /// representation for screen and printer
    /// </summary>
    public abstract class CCViewer<DrawingContext, Font, Pen, Brush>
    {
        /// <summary>
        /// Assigned through SetGraphicContext; subclasses draw through it, so it must be set before
        /// any drawing call.
        /// </summary>
        protected DrawingContext g; // graphic context
        /// <summary>
        /// Rectangles accepted by EnsureVisible. It stays null until the first call, and
        /// IsIntersecting relies on that to return false before anything is placed.
        /// </summary>
        private List<Rectangle> r = null;

        public abstract Font GetFont(bool small = false);
        public abstract bool GetGraphicContext();
        public abstract Pen GetPen(CColor c, double thick = 1.0);
        public abstract Pen GetPen(Pen pen, double thick = 1.0);
        public abstract Pen GetGridPen();
        public abstract Brush GetBrush(CColor c = null);
        public abstract Brush GetBrush(int alpha, CColor c);
        public abstract Font ScaleFont(Font f, double scale);

        public abstract Size MeasureString(String text, Font font);
        public abstract Size MeasureStringRotated(String text, Font font, double angle);
        public abstract void DrawString(String text, Font font, Brush brush, double x, double y);
        public abstract void DrawString(String text, Font font, Brush brush, Rectangle r, bool vertical);
        public abstract void DrawStringRotated(String text, Font font, Brush brush, double x, double y, double angle);
        public void SetGraphicContext(DrawingContext value) { g = value; }

        public abstract void DrawLine(Pen pen, double x1, double y1, double x2, double y2);
        public abstract void DrawRectangle(Pen pen, double x1, double y1, double w, double h);
        public abstract void FillRectangle(Brush brush, double x1, double y1, double w, double h);
        public abstract void DrawEllipse(Pen pen, double x1, double y1, double w, double h);
        public abstract void FillEllipse(Brush brush, double x1, double y1, double w, double h);
        public abstract void DrawImage(object imageList, int n, double x, double y, double width, double height);
        public abstract double MaxWidth { get; }

        public abstract void Dispose(Pen pen);
        public abstract void Dispose();
        public abstract void Dispose(Brush brush);
        public abstract void Dispose(Font font);

        public abstract Rectangle GetCurvePane();

        /// <summary>
        /// True only once placement has started and some accepted rectangle contains the point.
        /// </summary>
        public virtual bool IsIntersecting(double x1, double y1)
        {
            return r != null && IsVisible(x1, y1);
        }

        private bool IsVisible(Rectangle rf)
        {
            return r.Any(rr => rr.IntersectsWith(rf));
        }

        private bool IsVisible(double x1, double y1)
        {
            return r.Any(rr => rr.Contains(x1, y1));
        }

        /// <summary>
        /// The first call always accepts rf. Later calls shift rf by one unit per step while it
        /// intersects an accepted rectangle, taking at most Height + 1 steps per pass. Cumulative
        /// bars try moving up first; the downward pass follows for other bars, or when the upward
        /// pass ends above bounds or stays overlapping. Example: Height 3 with overlap on the first
        /// two downward checks gives iy 3→2→1 and two shifts, and rf is accepted if its bottom
        /// stays within bounds.
        /// </summary>
        public bool EnsureVisible(CCValues values, Rectangle bounds, Rectangle rf)
        {
            bool visible = true;
            if (r == null)
            {
                r = new List<Rectangle>();
                r.Add(rf);
            }
            else
            {
                // iy counts down the remaining shifts. It ends below zero only when rf still
                // overlaps after Height + 1 shifts, because the overlap test is evaluated before
                // the count.
                int iy = rf.Height;
                if (values.Style.BarCumulative)
                {
                    for (; IsVisible(rf) && iy >= 0; iy--)
                        rf.Top -= 1;
                    if (iy < 0)
                        rf.Top += iy;
                }
                // The downward pass starts from wherever the upward pass left rf, not from its
                // original position.
                if (!values.Style.BarCumulative || (rf.Top < bounds.Top) || iy < 0)
                {
                    iy = rf.Height;
                    for (; IsVisible(rf) && iy >= 0; iy--)
                        rf.Top += 1;
                    // Rejected rectangles are not recorded, so later calls can still use that
                    // space.
                    if (rf.Bottom > bounds.Bottom || iy < 0)
                        visible = false;
                }
            }
            if (visible)
                r.Add(rf);
            return visible;
        }

    }
}

namespace CurveData.Helper
{
    using global::Curve;
    using CurveData.Interface;

    /// <summary>
    /// Holds one curve and exposes grid state queries plus command actions that modify that curve.
    /// </summary>
    public class CurveContextData // : ICurveContext
    {
        public readonly ICurve Curve;

        /// <summary>
        /// False when the curve has no X axis.
        /// </summary>
        public bool Pie { get { return Curve.AxisX?.Pie ?? false; } }

        public CurveContextData(ICurve curve)
        {
            Curve = curve;
        }

        /// <summary>
        /// GetGridSet ORs one of these bits per axis, so 1 means every grid is on, 2 means every
        /// grid is off, and 3 means the axes are mixed.
        /// </summary>
        private const int GridVisible = 0x01;
        private const int GridInvisible = 0x02;

        private int GetGridSet() // mix all axis
        {
            int i = Curve.AxisX.Style.Grid ? GridVisible : GridInvisible;
            foreach (CCAxis a in Curve.Data.AxisY)
                i |= a.Style.Grid ? GridVisible : GridInvisible;
            return i;
        }
        
        /// <summary>
        /// True when at least one axis shows its grid, that is, for the set values 1 or 3.
        /// </summary>
        public bool GridChecked
        {
            get { return GetGridSet() != GridInvisible; }
        }

        /// <summary>
        /// True only when all axes agree, whether all on or all off; false for the mixed value 3.
        /// </summary>
        public bool GridShowImage
        {
            get { int i = GetGridSet(); return i == GridVisible || i == GridInvisible; }
        }

        public void GridClicked()
        {
            // When every grid is on, all are switched off; when all are off or mixed, all are
            // switched on. The curve area is then invalidated.
            Grid = GetGridSet() != GridVisible;
            Curve.InvalidateCurveRegion(Invalid.Curve);
        }

        /// <summary>
        /// Write-only; it applies the value to the X axis and to each axis in Data.AxisY.
        /// </summary>
        private bool Grid
        {
            set
            {
                Curve.AxisX.Style.Grid = value;
                foreach (CCAxis a in Curve.Data.AxisY)
                    a.Style.Grid = value;
            }
        }

        public void ZoomClicked()
        {
            Curve.Data.ToggleZoom();
        }

        public void RealTimeClicked()
        {
            Curve.RealTimeEnabled = !Curve.RealTimeEnabled;
        }

        public void Reset()
        {
            // Shows a confirmation that the curve must be rebuilt for the defaults to apply. Only
            // on OK are stored settings cleared, and they are cleared before the curve is reset.
            if (MessageBox.Show("Die Kurve muss neu erstellt werden, damit die Grundeinstellungen übernommen werden.\n"
                + "Ggf. muss die Applikation neu gestartet werden!", "Hinweis", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
            {
                Curve.Data.ClearSettings();
                Curve.Reset();
            }
        }

        public void RefreshClicked()
        {
            // Ends the pending update before requesting fresh data.
            Curve.Data.EndUpdate();
            Curve.Data.RefreshData(0u);
        }

        /// <summary>
        /// With null, every value becomes visible. Otherwise only values matched with == in items
        /// are shown, and the rest keep their current visibility.
        /// </summary>
        public void ShowAllItems(List<CCValues> items = null)
        {
            foreach (CCValues v in Curve.Values)
            {
                if (items == null || items.Any(i => v == i))
                    v.Visible = true;
            }
        }

        public void HideAllItems(List<CCValues> items)
        {
            // When items has as many entries as there are values, the first value is skipped,
            // because hideAll is reset after the first iteration. For example, with 3 values and
            // all 3 listed, the first stays visible and the other two are hidden.
            bool hideAll = items.Count == Curve.Values.Count;  // avoid to hide all items
            foreach (CCValues v in Curve.Values)
            {
                if (!hideAll && items.Any(i => i == v))
                    v.Visible = false;
                hideAll = false;
            }
        }

        public event EventHandler<EventArgs> ExportData;
        /// <summary>
        /// Raises the event only if it has subscribers, dispatching it through the curve's
        /// BeginInvoke with the curve as sender.
        /// </summary>
        public void DoExportData()
        {
            if (ExportData != null)
                Curve.BeginInvoke(() => ExportData(Curve, EventArgs.Empty));
        }
    }

}
