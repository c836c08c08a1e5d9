// Stand-in for the DockPanelSuite theme packages (not served here): the drag outline and the drag-to-dock
// indicators that PlainTheme's factories create.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockTheme
{
    /// <summary>Half-transparent rectangle where the dragged window would go.</summary>
    class PlainOutline : DockOutlineBase
    {
        readonly DragForm form = new DragForm();

        public PlainOutline()
        {
            form.StartPosition = FormStartPosition.Manual;
            form.BackColor = SystemColors.Highlight;
            form.Opacity = 0.5;
        }

        static Rectangle Part(Rectangle r, DockStyle dock, int divisor)
        {
            switch (dock)
            {
                case DockStyle.Left: return new Rectangle(r.X, r.Y, r.Width / divisor, r.Height);
                case DockStyle.Right: return new Rectangle(r.Right - r.Width / divisor, r.Y, r.Width / divisor, r.Height);
                case DockStyle.Top: return new Rectangle(r.X, r.Y, r.Width, r.Height / divisor);
                case DockStyle.Bottom: return new Rectangle(r.X, r.Bottom - r.Height / divisor, r.Width, r.Height / divisor);
                default: return r;
            }
        }

        protected override void OnShow()
        {
            Rectangle bounds;
            // Docking into a pane's centre (Fill) outlines the whole pane here, through Part's
            // default branch. The library's own dock outline instead joins the pane area with the
            // shape of the tab the window would take, which it gets from the tab strip's
            // GetOutline.
            if (DockTo is DockPane pane)
                bounds = Part(pane.RectangleToScreen(pane.ClientRectangle), Dock, 2);
            else if (DockTo is DockPanel panel)
                bounds = Part(panel.RectangleToScreen(FlagFullEdge ? panel.ClientRectangle : panel.DocumentWindowBounds), Dock, 4);
            else
                bounds = FloatWindowBounds;
            form.Bounds = bounds;
            if (!form.Visible)
                form.Show(false);
        }

        protected override void OnClose()
        {
            form.Dispose();
        }
    }

    /// <summary>Target at a panel edge (or its centre): a box with the docking side filled.</summary>
    class PlainPanelIndicator : Control, DockPanel.IPanelIndicator
    {
        readonly DockStyle style;
        readonly Image image;
        DockStyle status = DockStyle.None;

        public PlainPanelIndicator(DockStyle style, ThemeBase theme)
        {
            this.style = style;
            var images = theme.ImageService;
            switch (style)
            {
                case DockStyle.Left: image = images.DockIndicator_PanelLeft; break;
                case DockStyle.Right: image = images.DockIndicator_PanelRight; break;
                case DockStyle.Top: image = images.DockIndicator_PanelTop; break;
                case DockStyle.Bottom: image = images.DockIndicator_PanelBottom; break;
                default: image = images.DockIndicator_PanelFill; break;
            }
            Size = image.Size;
        }

        public DockStyle Status
        {
            get { return status; }
            set { if (status != value) { status = value; Invalidate(); } }
        }

        public DockStyle HitTest(Point pt)
            => Visible && ClientRectangle.Contains(PointToClient(pt)) ? style : DockStyle.None;

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            if (status == style)
                using (var pen = new Pen(SystemColors.Highlight, 3))
                    e.Graphics.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);
        }
    }

    /// <summary>Cross of five targets over a pane: its four sides and the centre (fill).</summary>
    class PlainPaneIndicator : Control, DockPanel.IPaneIndicator
    {
        const int S = PlainImageService.Target;
        internal static readonly KeyValuePair<DockStyle, Rectangle>[] Parts =
        {
            new KeyValuePair<DockStyle, Rectangle>(DockStyle.Top, new Rectangle(S, 0, S, S)),
            new KeyValuePair<DockStyle, Rectangle>(DockStyle.Left, new Rectangle(0, S, S, S)),
            new KeyValuePair<DockStyle, Rectangle>(DockStyle.Fill, new Rectangle(S, S, S, S)),
            new KeyValuePair<DockStyle, Rectangle>(DockStyle.Right, new Rectangle(2 * S, S, S, S)),
            new KeyValuePair<DockStyle, Rectangle>(DockStyle.Bottom, new Rectangle(S, 2 * S, S, S)),
        };
        readonly Bitmap image;
        DockStyle status = DockStyle.None;

        public PlainPaneIndicator(ThemeBase theme)
        {
            image = theme.ImageService.Dockindicator_PaneDiamond;
            Size = new Size(3 * S, 3 * S);
            Region = new Region(DisplayingGraphicsPath);
        }

        public GraphicsPath DisplayingGraphicsPath
        {
            get
            {
                var path = new GraphicsPath();
                foreach (var part in Parts)
                    path.AddRectangle(part.Value);
                return path;
            }
        }

        public DockStyle Status
        {
            get { return status; }
            set { if (status != value) { status = value; Invalidate(); } }
        }

        public DockStyle HitTest(Point pt)
        {
            if (!Visible) return DockStyle.None;
            var p = PointToClient(pt);
            foreach (var part in Parts)
                if (part.Value.Contains(p))
                    return part.Key;
            return DockStyle.None;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            foreach (var part in Parts)
                if (part.Key == status)
                    using (var pen = new Pen(SystemColors.Highlight, 3))
                        e.Graphics.DrawRectangle(pen, part.Value.X + 1, part.Value.Y + 1, S - 3, S - 3);
        }
    }
}
