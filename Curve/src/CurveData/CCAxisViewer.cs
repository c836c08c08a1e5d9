/*
 * Draws one chart axis (ruler line, major and minor ticks, value labels, unit caption and optional
 * grid lines) through a drawing backend that is generic over its context, font, pen and brush
 * types. The wrapped CCAxis supplies geometry, style and scale, and the CCViewer does all
 * measuring, drawing and resource release. Draw sends horizontal axes to DrawX and other axes to
 * DrawY. Each drawing method returns early if viewer.GetGraphicContext() fails and otherwise ends
 * with viewer.Dispose(). CalcWidth measures the space the labels need and writes it to the axis's
 * AxWidth.
 */
using System;
using System.Linq;
using CurveData.Helper;
using CurveData.Interface;
using System.Windows.Forms;
using Curve;

namespace CurveData
{
    /// <summary>
    /// Holds no state of its own beyond the axis and viewer: every property below reads straight
    /// through to the axis at call time, so style or scale changes take effect on the next draw.
    /// </summary>
    public abstract class CCAxisViewer<DrawingContext, Font, Pen, Brush>
    {
        protected CCAxis axis;
        #region Properties
        protected IPane Pane
        {
            get { return axis.Pane; }
        }
        private bool Pie
        {
            get { return axis.Pie; }
        }
        private bool Horizontal
        {
            get { return axis.Horizontal; }
        }
        private bool ScaleManualUnconfirmed
        {
            // When true, DrawX draws the ruler, ticks and labels in red instead of the style
            // colour and black.
            get { return axis.bScaleManualUnconfirmed; }
        }
        private CColor Colour
        {
            get { return axis.Style.Colour; }
        }
        private CCScaleBase Scale
        {
            get { return axis.Scale; }
        }
        protected int Bottom
        {
            get { return axis.Bottom; }
        }
        protected int Left
        {
            get { return axis.Left; }
        }
        protected int Width
        {
            get { return axis.Width; }
        }
        protected int Height
        {
            get { return axis.Height; }
        }
        private float LabelRotationAngle
        {
            get { return axis.Style.LabelRotationAngle; }
        }
        #endregion Properties

        /// <summary>
        /// Backend used for every measure, draw and dispose call; all coordinates passed to it are
        /// in pixels.
        /// </summary>
        protected CCViewer<DrawingContext, Font, Pen, Brush> viewer;

        public CCAxisViewer(CCAxis a, CCViewer<DrawingContext, Font, Pen, Brush> v)
        {
            axis = a;
            viewer = v;
        }

        /// <summary>
        /// Pie axes draw nothing here; CalcWidth also reports 0 for a horizontal axis in that case.
        /// </summary>
        public virtual void Draw()
        {
            if (Pie) return;


            if (Horizontal) DrawX(); else DrawY();

        }

        /// <summary>
        /// Width of the major-tick pen, derived from the small-tick pen in DrawX and DrawY.
        /// </summary>
        private float bigPenWidth = 2f;

        /// <summary>
        /// Lays out the horizontal axis from left to right, keeping prevX as the right edge of the
        /// last placed label and maxWidth as the furthest right a label may reach; a label that
        /// would overlap the previous one or pass that limit is dropped and only its tick is drawn.
        /// </summary>
        private void DrawX()
        {
            Font font = viewer.GetFont(false);
            Pen linePen = viewer.GetPen(ScaleManualUnconfirmed ? CColor.Red : Colour, 1);
            Pen smallPen = viewer.GetPen(ScaleManualUnconfirmed ? CColor.Red : CColor.Black, 1);
            Brush brush = viewer.GetBrush(ScaleManualUnconfirmed ? CColor.Red : CColor.Black);


            if (!viewer.GetGraphicContext()) return;

            // The ruler sits 5 px below the plot bottom, and labels start 7 px below the ruler,
            // which is the 5 + 7 that CalcWidth adds to the label height.
            int y = Bottom + 5;
            viewer.DrawLine(linePen, Left, y, Left + Width, y);

            int textY = y + 5 + 2;
            int value = 0;

            // Starting at 0 lets the first label be drawn when nothing sits to its left; the
            // range-start label below raises it to that label's right edge.
            int prevX = 0;
            // int.MaxValue means no range-end label has been placed, so it does not limit maxWidth
            // at the later Min step.
            int prevWidth = int.MaxValue;
            int maxWidth = Left + Width;

            int endY = textY + 8;
            bool bUseXRangeEndLabel = false;

            // For time or date scales, prints the range start to the left of the axis and the
            // range end to its right, and moves them to fit the pane before the tick labels are
            // placed.
            if ((axis.Style.Mode & (DisplayMode.Time | DisplayMode.Date)) != 0 && axis.Style.ShowBeginAndEnd)
            {
                int y3 = endY;
                String s1 = ((CCScaleTime)Scale).RangeStart;
                String s2 = ((CCScaleTime)Scale).RangeEnd;
                Font f = font;
                Curve.Helper.Size size = viewer.MeasureString(s1, f);
                prevX = size.Width;
                // Right-aligns the start label 5 px left of the axis; when it does not fit, it is
                // pinned to x = 0 and raised to the tick-label row.
                float x = Left - prevX - 5;
                if (x < 0) { x = 0; y3 = textY; }
                int h3 = size.Height;

                // If the label runs past the pane bottom, it is moved further left and up; when
                // that would lift it more than 2 px above the label row, its lines are joined with
                // ", " and it is placed on that row.
                if (y3 + h3 > Pane.Height)
                {
                    x -= prevX;
                    if (x < 0) x = 0;
                    y3 = Pane.Height - h3;
                    if (y3 < textY - 2)
                    {
                        s1 = s1.Replace("\n", ", ");
                        y3 = textY;
                        size = viewer.MeasureString(s1, f);
                        prevX = size.Width;
                    }
                }

                if (endY + h3 > Pane.Height)
                {
                    endY = Pane.Height - h3;
                }

                // prevX becomes the start label's right edge, so tick labels whose left edge lies
                // inside it are dropped.
                prevX += (int)x;

                viewer.DrawString(s1, f, brush, x, y3);

                size = viewer.MeasureString(s2, f);
                h3 = size.Height;
                if (endY + h3 > Pane.Height)
                {
                    endY = Pane.Height - h3;
                }

                // The end label goes 5 px right of the axis end; if it passes viewer.MaxWidth it
                // moves back to the axis end and its font shrinks by 5% per step until it fits.
                prevWidth = Left + Width + 5;
                bool bDraw = true;
                if (prevWidth + size.Width > viewer.MaxWidth)
                {
                    prevWidth -= 5;
                    int count = 0;
                    while (prevWidth + size.Width > viewer.MaxWidth)
                    {
                        f = viewer.ScaleFont(f, 0.95);
                        size = viewer.MeasureString(s2, f);
                        // After about 100 shrink steps the end label is given up and
                        // bUseXRangeEndLabel stays false.
                        if (count++ > 100)
                        {
                            bDraw = false;
                            break;
                        }
                    }
                }
                if (bDraw)
                {
                    viewer.DrawString(s2, f, brush, prevWidth, endY);
                    bUseXRangeEndLabel = true;
                }
            }

            // The unit caption is placed at maxWidth, and that same value then limits the tick
            // labels.
            if (axis.Style.ShowUnit)
            {
                int y3 = endY;
                String s2 = axis.Style.Unit;
                if (s2 != null && s2 != string.Empty)
                {
                    s2 = "[" + s2 + "]";
                    Curve.Helper.Size size = viewer.MeasureString(s2, font);
                    int y2;
                    // With no end label the caption sits on the label row, right-aligned to the
                    // axis end, so tick labels may only reach its left edge.
                    if (!bUseXRangeEndLabel)
                    {
                        Curve.Helper.Size endSize = viewer.MeasureString(s2, font);
                        maxWidth = Left + Width - endSize.Width;
                        y2 = textY;
                    }
                    else
                    {
                        // With an end label the caption goes 25 px past the axis end and 18 px
                        // above the end label's top; it is pulled left if it would touch the
                        // pane's right edge.
                        maxWidth = Left + Width + 25;
                        y2 = y3 - 18;
                    }
                    if (maxWidth + size.Width >= Pane.Width)
                    {
                        maxWidth = Pane.Width - size.Width - 1;
                    }
                    viewer.DrawString(s2, font, brush, maxWidth, y2);
                }
            }

            if (prevWidth < maxWidth) maxWidth = prevWidth;
            //maxWidthか、prevWidthの小さい方(目盛りが並びすぎていたら抑制する)

            int offset = Scale.Offset;
            int bigScale = Scale.ScaleBig;
            int scale = Scale.ScaleSmall;
            bool small = axis.Style.SmallScale;

            int x2 = offset;
            // Minor ticks left of the first major tick: for offset 30, ScaleBig 50 and ScaleSmall
            // 5 the step is 10, giving ticks at Left+20 and Left+10; Left+0 and anything further
            // left are skipped by the x4 > y2 test.
            if (small)
            {
                int y2 = Left;
                int x3 = x2 + Left;
                for (int i = 1; i <= scale; i++)
                {
                    int x4 = x3 - i * bigScale / scale;
                    if (x4 > y2)
                    {
                        viewer.DrawLine(smallPen, x4, y, x4, y + 2);
                    }
                }
            }

            Pen linePen2 = viewer.GetPen(smallPen, bigPenWidth);
            // Major ticks start at Scale.Offset and step by ScaleBig while they stay inside the
            // axis width; value counts them from 0, and FormatBigValue turns that index into label
            // text.
            while (x2 < Width)
            {
                int x5 = Left + x2;
                String s3;
                Curve.Helper.Size size2;

                if (small)
                {
                    // Minor ticks for this interval stop at the axis end; the i = 0 tick falls on
                    // the major tick and is drawn over by it.
                    int maxX = System.Math.Min(Width, x2 + bigScale);
                    for (int i = 0; i < scale; i++)
                    {
                        int x7 = x2 + i * bigScale / scale;
                        if (x7 < maxX)
                        {
                            viewer.DrawLine(smallPen, Left + x7, y, Left + x7, y + 2);
                        }
                    }
                }

                s3 = Scale.FormatBigValue(value++);
                size2 = viewer.MeasureString(s3, font);
                int h2 = Left + x2;
                // A label is considered only if its tick is right of the previous label's reserved
                // edge; an empty label gets no tick at all.
                if (h2 > prevX && !string.IsNullOrEmpty(s3))
                {
                    if (LabelRotationAngle == 0)
                    {
                        // Unrotated labels reserve their width plus 5%, measured from the tick
                        // position.
                        prevX = h2 + (int)(size2.Width * 1.05);
                    }
                    else
                    {
                        // Rotated labels reserve the horizontal run of one text line's height
                        // along the slant, height / |sin(angle)|; at 30° a 14 px line reserves 28
                        // px.
                        prevX = h2 + Math.Abs((int)Math.Round((double)size2.Height / Math.Sin(NumericExtensions.ToRadians(LabelRotationAngle))));
                    }
                    // prevX has already been advanced here, so the next label must also clear the
                    // space this dropped label would have taken.
                    if (prevX > maxWidth)
                    {
                        viewer.DrawLine(linePen2, x5, y, x5, y + 5);
                        x2 += bigScale;
                        continue;
                    }
                    // Positive angles anchor the text start half a line right of the tick;
                    // negative angles move the start back by the width's cos share plus half a
                    // line and down by the width's sin share.
                    if (LabelRotationAngle < 0)
                    {
                        viewer.DrawStringRotated(s3, font, brush, h2 - (float)(size2.Width * Math.Cos(NumericExtensions.ToRadians(LabelRotationAngle)) + size2.Height * 0.5), textY - (float)(size2.Width * Math.Sin(NumericExtensions.ToRadians(LabelRotationAngle))), LabelRotationAngle);
                    }
                    else if (LabelRotationAngle > 0)
                    {
                        viewer.DrawStringRotated(s3, font, brush, h2 + size2.Height / 2, textY, LabelRotationAngle);
                    }
                    else
                    {
                        viewer.DrawString(s3, font, brush, h2 - size2.Width / 2, textY);
                    }
                    // Labelled major ticks are drawn as two 2 px lines one pixel either side of
                    // the tick, so they look bolder than unlabelled ones.
                    viewer.DrawLine(linePen2, x5 - 1, y, x5 - 1, y + 5);
                    viewer.DrawLine(linePen2, x5 + 1, y, x5 + 1, y + 5);
                }
                else if (!string.IsNullOrEmpty(s3))
                {
                    viewer.DrawLine(linePen2, x5, y, x5, y + 5);
                }
                x2 += bigScale;
            }

            viewer.Dispose(smallPen);
            viewer.Dispose(linePen);
            viewer.Dispose(linePen2);
            viewer.Dispose();
        }

        /// <summary>
        /// Draws a vertical axis 5 px left of the plot. Major ticks are placed from the top edge
        /// downward to Scale.Offset and are then walked upward, so label index 0 belongs to the
        /// lowest tick.
        /// </summary>
        private void DrawY()
        {
            if (!axis.Visible) return;
            if (!viewer.GetGraphicContext()) return;

            Font font = viewer.GetFont(false);
            Pen linePen = viewer.GetPen(Colour, 1);
            Pen smallPen = viewer.GetPen(CColor.Black, 1);

            int x = Left - 5;
            int y = Bottom - Height;
            // Despite its name this is an x coordinate: labels are right-aligned to 7 px left of
            // the ruler.
            int prevY = x - 5 - 2;
            Brush brush = viewer.GetBrush(CColor.Black);

            viewer.DrawLine(linePen, x, Bottom, x, y);

            if (!axis.PureBool)
            {
                int value = 0;
                int prevClassRangeEndY = 0;

                int labelY;

                // The unit caption sits above the axis top by 1.2 line heights, clamped to y = 0.
                // Its bottom becomes prevClassRangeEndY, and tick labels whose top is not below it
                // are skipped.
                if (axis.Style.ShowUnit)
                {
                    String str = "[" + axis.Style.Unit + "]";

                    Curve.Helper.Size size = viewer.MeasureString(str, font);
                    labelY = y - (size.Height * 12) / 10;
                    if (labelY < 0)
                    {
                        labelY = 0;
                    }
                    int labelX = prevY - size.Width;
                    if (labelX < 0)
                    {
                        // If the caption overflows the left edge by more than 7 px it is cut to
                        // its first character plus "...]"; either way it is pinned to x = 0.
                        if (-labelX > 7)
                        {
                            str = "[" + axis.Style.Unit.Substring(0, 1) + "...]";
                        }
                        labelX = 0;
                    }
                    viewer.DrawString(str, font, brush, labelX, labelY);
                    prevClassRangeEndY = labelY + size.Height;
                }


                int offset = Scale.Offset;
                int bigScale = Scale.ScaleBig;
                int scale = Scale.ScaleSmall;
                bool small = axis.Style.SmallScale;

                int z = offset;

                // Minor ticks below the lowest major tick, stopping at the axis bottom.
                if (small)
                {
                    int y3 = y + offset;
                    for (int i = 0; i < scale; i++)
                    {
                        int y4 = y3 + i * bigScale / scale;
                        if (y4 < Bottom)
                        {
                            viewer.DrawLine(smallPen, x, y4, x - 2, y4);
                        }
                    }
                }

                Pen linePen2 = viewer.GetPen(smallPen, bigPenWidth);
                // For offset 200 and ScaleBig 50, major ticks fall at 200, 150, 100 and 50 px
                // below the top; z = 0 ends the loop, so the top edge itself gets no tick.
                while (z > 0)
                {
                    int y5 = z + y;
                    viewer.DrawLine(linePen2, x, y5, x - 5, y5);
                    if (small)
                    {
                        int y3 = y5;
                        for (int i = 0; i < scale; i++)
                        {
                            int y7 = y3 - i * bigScale / scale;
                            if (y7 > y)
                            {
                                viewer.DrawLine(smallPen, x, y7, x - 2, y7);
                            }
                        }
                    }
                    String s = Scale.FormatBigValue(value++);
                    Curve.Helper.Size size = viewer.MeasureString(s, font);
                    int y6 = y5 - size.Height / 2;
                    // Each label is centred on its tick, and it is drawn only if it clears the
                    // unit caption and stays above the axis bottom.
                    if (y6 > prevClassRangeEndY && y6 + size.Height <= Bottom)
                    {
                        int x3 = prevY - size.Width;
                        viewer.DrawString(s, font, brush, x3, y6);
                    }
                    z -= bigScale;
                }
                viewer.Dispose(linePen2);
            }
            else if (axis.Style.ShowUnit)
            {
                // Boolean-only axes draw no ticks, only the unit name centred beside the axis and
                // kept inside the pane height.
                String str = axis.Style.Unit;

                Curve.Helper.Size size = viewer.MeasureString(str, font);
                int labelY = y + Height / 2 - size.Height / 2;
                if (labelY + size.Height > Pane.Height)
                {
                    labelY = Pane.Height - size.Height;
                }

                string strEnd = string.Empty;
                // Removes one character at a time until the text ends right of x = 0; the "..."
                // suffix is added when drawing but is not included in the measured width.
                while (true)
                {
                    int labelX = prevY - size.Width;
                    if (labelX > 0)
                    {
                        viewer.DrawString(str + strEnd, font, brush, labelX, labelY);
                        break;
                    }
                    else
                    {
                        strEnd = "...";
                        str = str.Substring(0, str.Length - 1);
                        size = viewer.MeasureString(str, font);
                    }
                }
            }

            viewer.Dispose(linePen);
            viewer.Dispose();
        }

        /// <summary>
        /// Sets g as the viewer's context when it is non-null, then works out the axis's label
        /// band. A vertical axis gets the widest of its minimum, its maximum, its unit caption and
        /// a screen-based minimum, plus 10 px. A horizontal axis gets the rotated height of the
        /// widest range text plus the 12 px label offset. Any other axis gets 50.
        /// </summary>
        public int CalcWidth(DrawingContext g)
        {
            Font font = viewer.GetFont(false);
            if (g != null)
                viewer.SetGraphicContext(g);
            int width;
            if (axis.Vertical)
            {
                if (axis.Visible)
                {
                    // The screen-based minimum uses integer division: a 1920 px wide primary
                    // screen gives 34 px, so a 40 px wide maximum label yields 40 + 10 = 50.
                    width = Screen.PrimaryScreen.Bounds.Width / 56;
                    int valWidth = viewer.MeasureString(Scale.FormatValue(Scale.MaxValue), font).Width + 0;
                    int valWidth2 = viewer.MeasureString(Scale.FormatValue(Scale.MinValue), font).Width + 0;
                    width = valWidth > width ? valWidth : width;
                    width = valWidth2 > width ? valWidth2 : width;
                    int width2 = axis.Style.ShowUnit ? viewer.MeasureString("[" + axis.Style.Unit + "]", font).Width : 0;
                    width = width2 > width ? width2 : width;
                }
                else
                {
                    // An invisible vertical axis still reserves the 10 px margin added below.
                    width = 0;
                }
                width += 10;
            }
            else if (Horizontal)
            {
                width = viewer.MeasureStringRotated(Scale.MaxRangeString, font, LabelRotationAngle).Height + 5 + 7;

                //Orbit, Pie表示で本処理は行わないのでOrbit, Pie表示されているときは0を返す必要がある。
                if (Pie)
                {
                    width = 0;
                }
            }
            else
            {
                width = 50;
            }

            //PieまたはOrbit表示時の軸の表示領域設定
            axis.AxWidth = width;

            return width;
        }

        /// <summary>
        /// Draws one vertical grid line per major tick of the X axis, from the pane's top offset
        /// down to 5 px below the Y axis bottom, which is where DrawX puts its ruler.
        /// </summary>
        public void DrawGridX(CCAxis xAxis, CCAxis yAxis)
        {
            if (xAxis != null && yAxis != null)
            {
                if (xAxis.Style.Grid)
                {
                    if (!viewer.GetGraphicContext()) return;

                    for (int x = xAxis.Scale.Offset; x < xAxis.Width; x += xAxis.Scale.ScaleBig)
                    {
                        viewer.DrawLine(viewer.GetGridPen(), x + Pane.xOff, Pane.yOff, x + Pane.xOff, yAxis.Bottom + 5);
                    }
                    viewer.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws horizontal grid lines for this axis's major ticks, using the same top-down
        /// stepping as DrawY, from 5 px left of the pane's x offset across the X axis width.
        /// </summary>
        public void DrawGridY(CCAxis xAxis, CCAxis yAxis)
        {
            if (axis.Style.Grid)
            {
                if (xAxis != null && axis.Visible)
                {
                    if (!viewer.GetGraphicContext()) return;

                    int y = axis.Scale.Offset; ;
                    while (y > 0)
                    {
                        viewer.DrawLine(viewer.GetGridPen(), Pane.xOff - 5, y + Pane.yOff, Pane.xOff + xAxis.Width, y + Pane.yOff);
                        y -= axis.Scale.ScaleBig;
                    }

                    viewer.Dispose();
                }
            }
        }
    }
}
