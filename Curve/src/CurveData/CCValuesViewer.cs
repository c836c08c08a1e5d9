using System;
using System.Collections.Generic;
using Curve;
using Curve.Helper;
using CurveData.Helper;
using CurveData.Interface;

namespace CurveData
{
    /// <summary>
    /// Draws one value series (line, steps, bars, dots and value texts) through a viewer. A viewer
    /// made from a CCViewer starts a drawing pass of one pane; the per-series viewers made from it
    /// share its viewer, the stacked-bar totals per axis and the list of placed value texts.
    /// Points are placed at pane.xOff + positions.Scale(i) and pane.yOff + values.Scale(i), the
    /// same plot coordinates the hit tests use.
    /// </summary>
    public class CCValuesViewer<DrawingContext, Font, Pen, Brush>
    {
        protected readonly CCViewer<DrawingContext, Font, Pen, Brush> viewer;
        protected readonly CCValues values;
        /// <summary>
        /// Keyed by axis so that only bar series on the same axis stack within one pass. Series on
        /// another axis start from their own zero line.
        /// </summary>
        private readonly Dictionary<CCAxis, CCValuesBar> bars;

        /// <summary>Dash patterns (on, off, ...) in pixels.</summary>
        private static readonly double[] dashDash = { 6, 3 };
        private static readonly double[] dashDot = { 6, 3, 1, 3 };
        private static readonly double[] dashDotDot = { 6, 3, 1, 3, 1, 3 };

        /// <summary>
        /// Root viewer of a pass: values stays null, so Draw and DrawDots on it return at once.
        /// Series drawing goes through the second constructor.
        /// </summary>
        public CCValuesViewer(CCViewer<DrawingContext, Font, Pen, Brush> v)
        {
            viewer = v;
            bars = new Dictionary<CCAxis, CCValuesBar>();
        }

        /// <summary>
        /// Shares the viewer and the bar totals of other, so the order in which series are drawn
        /// decides which bar sits below in a stack.
        /// </summary>
        public CCValuesViewer(CCValues values, CCValuesViewer<DrawingContext, Font, Pen, Brush> other)
        {
            this.values = values;
            viewer = other.viewer;
            bars = other.bars;
        }

        #region points

        /// <summary>
        /// Null for an index outside positions or an invalid position. Callers treat null as a
        /// break in the line.
        /// </summary>
        private static double? X(IPane pane, CCValues positions, int i)
        {
            if (i < 0 || i >= positions.Length || positions.IsValueInvalid(i))
                return null;
            return pane.xOff + positions.Scale(i);
        }

        private double? Y(IPane pane, int i)
        {
            if (i < 0 || i >= values.Length || values.IsValueInvalid(i))
                return null;
            return pane.yOff + values.Scale(i);
        }

        /// <summary>
        /// Range compares this value converted by the axis scale's GetInternal, not values[i], with
        /// the limits.
        /// </summary>
        private double? Value(int i)
        {
            return values.Axis.Scale.GetInternal(values[i]);
        }

        /// <summary>
        /// A null value compares false with both limits and so counts as Normal.
        /// </summary>
        private BarColourEventArgs.RangeT Range(double? v)
        {
            if (v > values.HiLimit.Value)
                return BarColourEventArgs.RangeT.High;
            if (v < values.LoLimit.Value)
                return BarColourEventArgs.RangeT.Low;
            return BarColourEventArgs.RangeT.Normal;
        }

        /// <summary>
        /// Values above the high or below the low limit take the limit colours.
        /// </summary>
        private CColor Colour(double? v, bool dot = false)
        {
            CCurveProperty style = values.Style;
            switch (Range(v))
            {
                case BarColourEventArgs.RangeT.High: return style.CurrentHiLimitColour;
                case BarColourEventArgs.RangeT.Low: return style.CurrentLoLimitColour;
                // The dot colour only replaces the curve colour in range. Out-of-range dots take
                // the limit colours like lines.
                default: return dot ? style.CurrentDotColour : style.CurrentColour;
            }
        }

        #endregion

        /// <summary>
        /// Draws the line or bars of the series and reports the curve as painted to the pane.
        /// </summary>
        public void Draw(IPane pane, CCValues positions)
        {
            try
            {
                // Even on this early return the finally block disposes the viewer and calls
                // CurvePainted, so the pane hears of the paint on every path.
                if (values == null || positions == null || !values.Visible || !values.Valid || !positions.Valid)
                    return;
                if (!viewer.GetGraphicContext())
                    return;

                Curve.Helper.Rectangle bounds = viewer.GetCurvePane();
                LineStyle line = values.Style.Line;
                bool isBar = false;
                switch (line)
                {
                    // No line is drawn, but value texts can still be written when ShowValues is
                    // set.
                    case LineStyle.None:
                        break;
                    case LineStyle.FilledBar:
                    case LineStyle.FilledBar3D:
                        isBar = true;
                        DrawBars(pane, positions, bounds, line == LineStyle.FilledBar3D);
                        break;
                    case LineStyle.Bar:
                    case LineStyle.BarRight:
                    // Bool is drawn as held steps but is not a bar, so ShowBarText adds no value
                    // texts to it.
                    case LineStyle.Bool:
                        isBar = line != LineStyle.Bool;
                        DrawSteps(pane, positions, bounds, false);
                        break;
                    case LineStyle.BarLeft:
                        isBar = true;
                        DrawSteps(pane, positions, bounds, true);
                        break;
                    case LineStyle.DashDash:
                        DrawLines(pane, positions, bounds, dashDash);
                        break;
                    case LineStyle.DashDot:
                        DrawLines(pane, positions, bounds, dashDot);
                        break;
                    case LineStyle.DashDotDot:
                        DrawLines(pane, positions, bounds, dashDotDot);
                        break;
                    // Solid line for every other style.
                    default:
                        DrawLines(pane, positions, bounds, null);
                        break;
                }

                // Value texts come after the line or bars, so they are drawn over them.
                if (values.Style.ShowValues || (isBar && values.Style.ShowBarText))
                    DrawValueTexts(pane, positions, bounds);
            }
            finally
            {
                viewer.Dispose();
                pane.CurvePainted();
            }
        }

        #region lines

        /// <summary>
        /// One pen per colour for a single drawing call, at the series' current line width.
        /// </summary>
        private Pen GetPen(Dictionary<CColor, Pen> pens, CColor c)
        {
            Pen p;
            if (!pens.TryGetValue(c, out p))
            {
                p = viewer.GetPen(c, values.Style.CurrentLineWidth);
                pens[c] = p;
            }
            return p;
        }

        /// <summary>
        /// Straight segments between neighbouring valid points; a gap in the positions (see
        /// CVisible) or a missing value breaks the line.
        /// </summary>
        private void DrawLines(IPane pane, CCValues positions, Curve.Helper.Rectangle bounds, double[] dash)
        {
            var pens = new Dictionary<CColor, Pen>();
            CVisible viz = CVisible.Make(positions);
            // Points beyond the shorter of the two series are ignored.
            int n = Math.Min(values.Length, positions.Length);
            double? px = null, py = null, pv = null;
            for (int i = 0; i < n; i++)
            {
                double? x = X(pane, positions, i);
                if (x == null)
                {
                    // An unplaceable position or a missing value ends the line. The next valid
                    // point starts a new one.
                    px = null;
                    continue;
                }
                // A gap only suppresses the segment leading into this point. The point still
                // becomes the start of the next segment.
                bool gap = viz.Invisible(i);
                double? y = Y(pane, i);
                if (y == null)
                {
                    px = null;
                    continue;
                }
                double? v = Value(i);
                if (px != null && !gap)
                {
                    // A segment leaving the normal range takes the colour of its outer end.
                    CColor c = Range(v) != BarColourEventArgs.RangeT.Normal ? Colour(v) : Colour(pv);
                    DrawClipped(GetPen(pens, c), px.Value, py.Value, x.Value, y.Value, bounds, dash);
                }
                px = x; py = y; pv = v;
            }
        }

        /// <summary>
        /// Held values: the level is kept until the next position, then the line jumps
        /// (left = false). With left = true the jump comes first at the earlier position.
        /// </summary>
        private void DrawSteps(IPane pane, CCValues positions, Curve.Helper.Rectangle bounds, bool left)
        {
            var pens = new Dictionary<CColor, Pen>();
            CVisible viz = CVisible.Make(positions);
            int n = Math.Min(values.Length, positions.Length);
            double? px = null, py = null, pv = null;
            for (int i = 0; i < n; i++)
            {
                double? x = X(pane, positions, i);
                if (x == null)
                {
                    px = null;
                    continue;
                }
                bool gap = viz.Invisible(i);
                double? y = Y(pane, i);
                if (y == null)
                {
                    px = null;
                    continue;
                }
                double? v = Value(i);
                if (px != null && !gap)
                {
                    if (left)
                    {
                        // Jump at the earlier x: points (0,10) then (5,20) give (0,10)-(0,20) and
                        // (0,20)-(5,20), both in the colour of the new value.
                        DrawClipped(GetPen(pens, Colour(v)), px.Value, py.Value, px.Value, y.Value, bounds, null);
                        DrawClipped(GetPen(pens, Colour(v)), px.Value, y.Value, x.Value, y.Value, bounds, null);
                    }
                    else
                    {
                        // Hold, then jump: the same points give (0,10)-(5,10) in the old value's
                        // colour and (5,10)-(5,20) in the new one's.
                        DrawClipped(GetPen(pens, Colour(pv)), px.Value, py.Value, x.Value, py.Value, bounds, null);
                        DrawClipped(GetPen(pens, Colour(v)), x.Value, py.Value, x.Value, y.Value, bounds, null);
                    }
                }
                px = x; py = y; pv = v;
            }
        }

        /// <summary>
        /// Cuts the segment to the plot area: the ends are moved along the line to the left and
        /// right edges, and heights beyond the top or bottom are held at the edge.
        /// </summary>
        private void DrawClipped(Pen pen, double x0, double y0, double x1, double y1, Curve.Helper.Rectangle b, double[] dash)
        {
            // Ordering the ends by x lets the edge tests below assume x0 <= x1.
            if (x1 < x0)
            {
                double t = x0; x0 = x1; x1 = t;
                t = y0; y0 = y1; y1 = t;
            }
            if (x1 < b.Left || x0 > b.Right)
                return;
            if (x0 < b.Left)
            {
                // Example: Left = 0 and segment (-10,0)-(10,20) give y0 = 0 + 20 * 10 / 20 = 10.
                // Here x1 - x0 cannot be zero, since x0 < Left <= x1.
                y0 = y0 + (y1 - y0) * (b.Left - x0) / (x1 - x0);
                x0 = b.Left;
            }
            if (x1 > b.Right)
            {
                // Uses the already clipped x0 and y0. They lie on the same line, so the result is
                // unchanged.
                y1 = y0 + (y1 - y0) * (b.Right - x0) / (x1 - x0);
                x1 = b.Right;
            }
            // Heights are clamped, not interpolated, so a segment leaving through the top or
            // bottom bends along the edge.
            CViewHelper.CheckVerticalBounds(ref y0, b);
            CViewHelper.CheckVerticalBounds(ref y1, b);

            if (dash == null)
            {
                viewer.DrawLine(pen, x0, y0, x1, y1);
                return;
            }
            double len = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
            // A zero-length segment has no direction, and dashed drawing skips it.
            if (len <= 0)
                return;
            double dx = (x1 - x0) / len, dy = (y1 - y0) / len;
            // The pattern restarts with every segment. dashDot draws 6 on, 3 off, 1 on, 3 off,
            // repeating every 13 px.
            double pos = 0;
            // Ends because every pattern entry is positive, so pos grows on each step.
            for (int k = 0; pos < len; k = (k + 1) % dash.Length)
            {
                double end = Math.Min(len, pos + dash[k]);
                // Even entries of the pattern are drawn, odd ones are gaps.
                if (k % 2 == 0)
                    viewer.DrawLine(pen, x0 + dx * pos, y0 + dy * pos, x0 + dx * end, y0 + dy * end);
                pos = end;
            }
        }

        #endregion

        #region bars

        /// <summary>
        /// Filled bars from the zero line (or the top of the bar stacked below) to the value. A bar
        /// is 90% of the distance to the next position (to the previous one at the last point)
        /// wide; side-by-side bars share that width in slots given by Order.
        /// </summary>
        private void DrawBars(IPane pane, CCValues positions, Curve.Helper.Rectangle bounds, bool threeD)
        {
            CCurveProperty style = values.Style;
            CCScaleBase scale = values.Axis.Scale;
            CCValuesBar cumulated;
            // The first bar series on an axis in this pass creates the totals that later ones use.
            if (!bars.TryGetValue(values.Axis, out cumulated))
            {
                cumulated = new CCValuesBar();
                bars[values.Axis] = cumulated;
            }

            double? zero = scale.DoScaleVal(0.0);
            // Zero line of the axis, at yOff + scale.Length when DoScaleVal gives null. The clamp
            // makes bars start at the edge when zero is outside the visible range.
            double y0 = pane.yOff + scale.Length - (zero ?? 0.0);
            CViewHelper.CheckVerticalBounds(ref y0, bounds);

            Pen outline = threeD ? viewer.GetPen(CColor.Black, 1) : default(Pen);
            // With track 1 the last bar takes its width from the previous position. With track 0
            // (BarGraphMode) it reaches to the axis width.
            int track = positions.BarGraphMode ? 0 : 1;
            int n = Math.Min(values.Length, positions.Length);
            for (int i = 0; i < n; i++)
            {
                double? xLeft = positions.Scale(i);
                double? top = Y(pane, i);
                if (xLeft == null || top == null)
                    continue;

                // With 3 positions, track 1 gives take 1, 1, -1. Track 0 gives take 1 for all, and
                // i + 1 = 3 lies past the end, so the last right side is positions.Axis.Width.
                int take = (positions.Length - track) > i ? 1 : -1;
                // Only a single position with track 1 gets here. take 0 gives width 0, which is
                // widened to 1 px below.
                if (i + take < 0) take = 0;
                double? xRight = i + take < positions.Length ? positions.Scale(i + take) : (double)positions.Axis.Width;
                // Example: positions 100 px apart give width 90. With BarSideBySide and OrderMax 3
                // each bar is 30 wide, offset 0, 30 or 60 by Order.
                double width = Math.Abs((xRight - xLeft) ?? 0.0) * 9 / 10;
                double left = pane.xOff + xLeft.Value;
                if (style.BarSideBySide)
                {
                    // Max keeps an OrderMax of 0 from dividing by zero.
                    width /= Math.Max(1, values.OrderMax);
                    left += values.Order * width;
                }

                double? yNull = y0;
                double? y1 = top;
                // The totals may move the base and top or set them to null. A null skips the bar.
                cumulated.CheckCumulativeValues(values, i, y0, ref yNull, ref y1);
                if (yNull == null || y1 == null)
                    continue;

                // Ordering base and top keeps the height positive for bars below zero.
                double a = Math.Min(yNull.Value, y1.Value), b = Math.Max(yNull.Value, y1.Value);
                CViewHelper.CheckVerticalBounds(ref a, bounds);
                CViewHelper.CheckVerticalBounds(ref b, bounds);
                double l = left, r = left + Math.Max(1, width);
                if (r < bounds.Left || l > bounds.Right)
                    continue;
                CViewHelper.CheckHorizontalBounds(ref l, bounds);
                CViewHelper.CheckHorizontalBounds(ref r, bounds);
                // A bar of zero height still shows as a 1 px line.
                double h = Math.Max(1, b - a);

                double? v = Value(i);
                BarColourEventArgs.RangeT range = Range(v);
                Brush defBrush = viewer.GetBrush(style.Transparent, Colour(v));
                BarColourEventArgs args = new BarColourEventArgs(i, range, defBrush);
                // A handler may supply its own brush. Only one of the Brush type is used; anything
                // else keeps the default.
                values.OnGetBarColour(args);
                Brush brush = args.Brush is Brush ? (Brush)args.Brush : defBrush;

                if (threeD)
                {
                    // A darker face shifted up and right gives the bar its depth.
                    double depth = Math.Min(4, (r - l) / 4);
                    // Depth is a quarter of the width, at most 4 (40 px wide gives 4, 8 px gives
                    // 2). The shade is filled first so the face covers all but its shifted edge.
                    Brush shade = viewer.GetBrush(style.Transparent, CColor.Black);
                    viewer.FillRectangle(shade, l + depth, a - depth, r - l, h);
                    viewer.Dispose(shade);
                }
                viewer.FillRectangle(brush, l, a, r - l, h);
                if (threeD)
                    viewer.DrawRectangle(outline, l, a, r - l, h);

                // The handler's brush is disposed only when it asks for it. The default brush is
                // always disposed.
                if (args.DoDispose && !ReferenceEquals(brush, defBrush))
                    viewer.Dispose(brush);
                viewer.Dispose(defBrush);
            }
        }

        #endregion

        #region texts and dots

        /// <summary>
        /// Writes each value beside its point on the side DrawOrient gives; texts that would
        /// overlap one placed before are moved or left out (CCViewer.EnsureVisible).
        /// </summary>
        private void DrawValueTexts(IPane pane, CCValues positions, Curve.Helper.Rectangle bounds)
        {
            CCurveProperty style = values.Style;
            Font font = viewer.GetFont(true);
            Brush brush = viewer.GetBrush(style.UseCurveColorForValues ? style.CurrentColour : CColor.Black);
            int n = Math.Min(values.Length, positions.Length);
            for (int i = 0; i < n; i++)
            {
                double? x = X(pane, positions, i);
                double? y = Y(pane, i);
                // Points outside the plot area get no text.
                if (x == null || y == null || !bounds.Contains(x.Value, y.Value))
                    continue;
                string text = values.Format(i, style.ShowUnits);
                if (string.IsNullOrEmpty(text))
                    continue;
                Curve.Helper.Size size = viewer.MeasureString(text, font);
                double tx, ty;
                // Above and Below centre the text on the point with a 2 px gap. Left and Right
                // centre it vertically, 3 px away. Default covers Below and any other value.
                switch (style.DrawOrient)
                {
                    case TOrientation.Above: tx = x.Value - size.Width / 2; ty = y.Value - size.Height - 2; break;
                    case TOrientation.Right: tx = x.Value + 3; ty = y.Value - size.Height / 2; break;
                    case TOrientation.Left: tx = x.Value - size.Width - 3; ty = y.Value - size.Height / 2; break;
                    default: tx = x.Value - size.Width / 2; ty = y.Value + 2; break;
                }
                var rect = new Curve.Helper.Rectangle(tx, ty, size);
                if (viewer.EnsureVisible(values, bounds, rect))
                    viewer.DrawString(text, font, brush, rect.Left, rect.Top);
            }
            viewer.Dispose(brush);
            viewer.Dispose(font);
        }

        /// <summary>
        /// Marks every visible point with the dot style (Icon draws the picture from the icon list)
        /// and rings the selected point.
        /// </summary>
        public void DrawDots(IPane pane, CCValues positions)
        {
            try
            {
                if (values == null || positions == null || !values.Visible || !values.Valid || !positions.Valid)
                    return;
                CCurveProperty style = values.Style;
                // A selected point is still ringed when the dot style is None.
                if (style.Dot == DotStyle.None && values.SelectedIndex < 0)
                    return;
                if (!viewer.GetGraphicContext())
                    return;

                Curve.Helper.Rectangle bounds = viewer.GetCurvePane();
                // A Diameter below 1 is drawn as 1 px.
                double d = Math.Max(1, style.Diameter);
                double r = d / 2;
                double? boolMid = null;
                if (values.IsBoolIcon)
                    boolMid = pane.yOff + (values.Axis.Scale.DoScale(false) + values.Axis.Scale.DoScale(true)) / 2;

                var pens = new Dictionary<CColor, Pen>();
                int n = Math.Min(values.Length, positions.Length);
                for (int i = 0; i < n; i++)
                {
                    double? x = X(pane, positions, i);
                    double? y = boolMid ?? Y(pane, i);
                    if (x == null || y == null || !bounds.Contains(x.Value, y.Value))
                        continue;
                    double? v = Value(i);
                    CColor c = Colour(v, true);
                    Pen pen;
                    // Width-1 pens, one per colour, shared by the outlines of all dot shapes.
                    if (!pens.TryGetValue(c, out pen))
                    {
                        pen = viewer.GetPen(c, 1);
                        pens[c] = pen;
                    }
                    double cx = x.Value, cy = y.Value;
                    switch (style.Dot)
                    {
                        case DotStyle.Dot:
                            {
                                Brush b = viewer.GetBrush(c);
                                viewer.FillEllipse(b, cx - r, cy - r, d, d);
                                viewer.Dispose(b);
                                break;
                            }
                        case DotStyle.Circle:
                            viewer.DrawEllipse(pen, cx - r, cy - r, d, d);
                            break;
                        case DotStyle.Square:
                            viewer.DrawRectangle(pen, cx - r, cy - r, d, d);
                            break;
                        case DotStyle.Triangle:
                            viewer.DrawLine(pen, cx, cy - r, cx + r, cy + r);
                            viewer.DrawLine(pen, cx + r, cy + r, cx - r, cy + r);
                            viewer.DrawLine(pen, cx - r, cy + r, cx, cy - r);
                            break;
                        case DotStyle.Plus:
                            viewer.DrawLine(pen, cx - r, cy, cx + r, cy);
                            viewer.DrawLine(pen, cx, cy - r, cx, cy + r);
                            break;
                        case DotStyle.X:
                            viewer.DrawLine(pen, cx - r, cy - r, cx + r, cy + r);
                            viewer.DrawLine(pen, cx - r, cy + r, cx + r, cy - r);
                            break;
                        case DotStyle.Star:
                            viewer.DrawLine(pen, cx - r, cy, cx + r, cy);
                            viewer.DrawLine(pen, cx, cy - r, cx, cy + r);
                            viewer.DrawLine(pen, cx - r, cy - r, cx + r, cy + r);
                            viewer.DrawLine(pen, cx - r, cy + r, cx + r, cy - r);
                            break;
                        case DotStyle.Icon:
                            {
                                // A bool series picks its picture by value (0 = false, 1 = true).
                                int k = values.IsBool && v > 0.5 ? 1 : 0;
                                // Icons are at least 16 px, larger only when Diameter is.
                                double s = Math.Max(d, 16);
                                viewer.DrawImage(values.GetIconList(i), k, cx - s / 2, cy - s / 2, s, s);
                                break;
                            }
                    }
                    if (i == values.SelectedIndex)
                    {
                        Pen sel = viewer.GetPen(values.Style.CurrentColour, 2);
                        // The ring lies 3 px outside the dot, in the series colour at width 2, and
                        // is drawn over the dot.
                        viewer.DrawEllipse(sel, cx - r - 3, cy - r - 3, d + 6, d + 6);
                        viewer.Dispose(sel);
                    }
                }
            }
            finally
            {
                // Unlike Draw, this does not call CurvePainted.
                viewer.Dispose();
            }
        }

        #endregion
    }
}
