/*
 * Adapts the Curve viewer's drawing calls to GDI+ for one CCPane: CColor values go through the
 * Converter alias, double coordinates are cast to float, and every measure and draw call goes
 * through g. GetGraphicContext fetches the pane's current Graphics, passes it to SetGraphicContext
 * and reports whether one existed. Pens, brushes and derived fonts are registered through Keep, so
 * a single Dispose overload can free one object early and Dispose() frees the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CurveData.Helper;
using Converter = CurveData.Forms.Converter.Color;

namespace Curve
{
    /// <summary>
    /// GDI+ side of the viewer bridge: draws into the buffer image of one pane. Pens, brushes and
    /// fonts it hands out are kept and freed by Dispose(); the pane's Graphics is never disposed
    /// here, because the pane keeps drawing into it until its image is complete.
    /// </summary>
    internal class CFormsViewer : CCViewer<Graphics, Font, Pen, Brush>
    {
        private readonly CCPane pane;
        /// <summary>
        /// Holds each GDI+ object this viewer built, in creation order. Objects obtained elsewhere,
        /// such as the pane's own font, are never added.
        /// </summary>
        private readonly List<IDisposable> created = new List<IDisposable>();

        public CFormsViewer(CCPane pane)
        {
            this.pane = pane;
        }

        /// <summary>
        /// Returns its argument unchanged, so a constructor call can be wrapped and registered in
        /// one expression.
        /// </summary>
        private T Keep<T>(T o) where T : IDisposable
        {
            created.Add(o);
            return o;
        }

        private Font BaseFont
        {
            // Without a pane, Control.DefaultFont is used, so fonts can still be produced.
            get { return pane != null ? pane.Font : Control.DefaultFont; }
        }

        public override Font GetFont(bool small = false)
        {
            Font f = BaseFont;
            // The small variant is 0.8 of the base size, so 10pt becomes 8pt. Only this new font
            // is kept; the base font is returned as is.
            return small ? Keep(new Font(f.FontFamily, f.Size * 0.8f, f.Style)) : f;
        }

        public override bool GetGraphicContext()
        {
            // A null pane gives a null context, which is still passed on, and the method returns
            // false.
            Graphics ctx = pane?.GraphicContext;
            SetGraphicContext(ctx);
            return ctx != null;
        }

        public override Pen GetPen(CColor c, double thick = 1.0)
        {
            return Keep(new Pen(Converter.Convert(c), (float)thick));
        }

        public override Pen GetPen(Pen pen, double thick = 1.0)
        {
            // Cloning leaves the caller's pen untouched; only the copy gets the new width.
            Pen p = Keep((Pen)pen.Clone());
            p.Width = (float)thick;
            return p;
        }

        public override Pen GetGridPen()
        {
            Pen p = Keep(new Pen(Color.LightGray, 1f));
            p.DashStyle = DashStyle.Dot;
            return p;
        }

        public override Brush GetBrush(CColor c = null)
        {
            return Keep(new SolidBrush(c == null ? Color.Black : Converter.Convert(c)));
        }

        public override Brush GetBrush(int alpha, CColor c)
        {
            // Alpha is clamped to 0..255, so 300 becomes 255 and -5 becomes 0. The alpha of the
            // converted colour is replaced.
            return Keep(new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, alpha)), Converter.Convert(c))));
        }

        public override Font ScaleFont(Font f, double scale)
        {
            return Keep(new Font(f.FontFamily, (float)(f.Size * scale), f.Style));
        }

        public override Curve.Helper.Size MeasureString(string text, Font font)
        {
            // Null text is measured as an empty string rather than passed to GDI+.
            SizeF s = g.MeasureString(text ?? string.Empty, font);
            return new Curve.Helper.Size(s.Width, s.Height);
        }

        public override Curve.Helper.Size MeasureStringRotated(string text, Font font, double angle)
        {
            SizeF s = g.MeasureStringRotated(text ?? string.Empty, font, (float)angle);
            return new Curve.Helper.Size(s.Width, s.Height);
        }

        public override void DrawString(string text, Font font, Brush brush, double x, double y)
        {
            g.DrawString(text, font, brush, (float)x, (float)y);
        }

        public override void DrawString(string text, Font font, Brush brush, Curve.Helper.Rectangle r, bool vertical)
        {
            // The StringFormat exists only for this call and is freed on leaving the block, not
            // kept in the list.
            using (StringFormat sf = new StringFormat())
            {
                if (vertical)
                    sf.FormatFlags |= StringFormatFlags.DirectionVertical;
                g.DrawString(text, font, brush, new RectangleF(r.Left, r.Top, r.Width, r.Height), sf);
            }
        }

        public override void DrawStringRotated(string text, Font font, Brush brush, double x, double y, double angle)
        {
            g.DrawStringRotated(text, font, brush, (float)x, (float)y, (float)angle);
        }

        public override void DrawLine(Pen pen, double x1, double y1, double x2, double y2)
        {
            g.DrawLine(pen, (float)x1, (float)y1, (float)x2, (float)y2);
        }

        public override void DrawRectangle(Pen pen, double x1, double y1, double w, double h)
        {
            g.DrawRectangle(pen, (float)x1, (float)y1, (float)w, (float)h);
        }

        public override void FillRectangle(Brush brush, double x1, double y1, double w, double h)
        {
            g.FillRectangle(brush, (float)x1, (float)y1, (float)w, (float)h);
        }

        public override void DrawEllipse(Pen pen, double x1, double y1, double w, double h)
        {
            g.DrawEllipse(pen, (float)x1, (float)y1, (float)w, (float)h);
        }

        public override void FillEllipse(Brush brush, double x1, double y1, double w, double h)
        {
            g.FillEllipse(brush, (float)x1, (float)y1, (float)w, (float)h);
        }

        /// <summary>
        /// imageList is an ImageList, a list of images or a single image; n picks the image and
        /// wraps around the count.
        /// </summary>
        public override void DrawImage(object imageList, int n, double x, double y, double width, double height)
        {
            Image img = null;
            // n wraps by its absolute value: with 3 images, n = 4 and n = -7 both pick index 1. An
            // empty ImageList or list falls to the last branch.
            if (imageList is ImageList il && il.Images.Count > 0)
                img = il.Images[Math.Abs(n) % il.Images.Count];
            else if (imageList is IList list && list.Count > 0)
                img = list[Math.Abs(n) % list.Count] as Image;
            else
                img = imageList as Image;
            // A list entry that is not an Image, or an argument of any other type, leaves img null
            // and draws nothing.
            if (img != null)
                g.DrawImage(img, (float)x, (float)y, (float)width, (float)height);
        }

        public override double MaxWidth
        {
            // Without a pane, width is unbounded.
            get { return pane != null ? pane.Width : double.MaxValue; }
        }

        public override void Dispose(Pen pen)
        {
            // Removing the pen first keeps Dispose() from reaching it again. A pen not built here
            // is still disposed.
            created.Remove(pen);
            pen?.Dispose();
        }

        public override void Dispose()
        {
            foreach (IDisposable d in created)
                d.Dispose();
            // Clearing the list lets the viewer be reused, and a second call does nothing.
            created.Clear();
        }

        public override void Dispose(Brush brush)
        {
            created.Remove(brush);
            brush?.Dispose();
        }

        public override void Dispose(Font font)
        {
            // The pane's own font is shared and stays alive.
            if (created.Remove(font))
                font.Dispose();
        }

        public override Curve.Helper.Rectangle GetCurvePane()
        {
            System.Drawing.Rectangle r = pane.GetCurvePane();
            // The pane rectangle's width shrinks by 0.5 and its height grows by 0.5, so a 200×100
            // pane gives 199.5×100.5.
            return new Curve.Helper.Rectangle(r.Left, r.Top, new Curve.Helper.Size(r.Width - 0.5, r.Height + 0.5));
        }
    }
}
