using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Curve.Helper
{
    /// <summary>
    /// The zoom rectangle ("Fangnetz") drawn while the mouse is dragged over a pane. Setting
    /// Location fixes the corner where the drag starts; Resize spans the rectangle from there to
    /// the mouse, in any direction.
    /// </summary>
    internal class CCFangNetz : Control
    {
        /// <summary>Smallest size, in pixels, that counts as a zoom request.</summary>
        const int MinSize = 3;

        Point anchor;

        public CCFangNetz()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.Transparent;
            Visible = false;
            Size = System.Drawing.Size.Empty;
        }

        public new Point Location
        {
            get { return base.Location; }
            set
            {
                anchor = value;
                base.Location = value;
            }
        }

        /// <summary>
        /// True when the rectangle is large enough to zoom to.
        /// </summary>
        public bool Valid
        {
            get { return Width >= MinSize && Height >= MinSize; }
        }

        public new void Resize(Point p)
        {
            SetBounds(Math.Min(anchor.X, p.X), Math.Min(anchor.Y, p.Y), Math.Abs(p.X - anchor.X), Math.Abs(p.Y - anchor.Y));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.Black))
            {
                pen.DashStyle = DashStyle.Dash;
                e.Graphics.DrawRectangle(pen, 0, 0, Math.Max(0, Width - 1), Math.Max(0, Height - 1));
            }
            base.OnPaint(e);
        }
    }
}
