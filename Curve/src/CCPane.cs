/*
 * Hosts one plot area of a CCurve chart as a PictureBox. Curves and grids are painted into an
 * off-screen bitmap, a caller's bitmap or a device context, and once both grids and the expected
 * number of curves report done, a bitmap buffer becomes the shown Image. A left press inside the
 * curve area starts a rubber-band zoom through the ZoomNet child, and the rectangle is reported
 * through the Zoom callback on release. A press near a curve starts a timer that highlights that
 * curve until release. Clicks and double-clicks are converted to curve-area coordinates and passed
 * to the data of the enclosing CCurve, found by walking up the parent chain.
 */
using CurveData;
using CurveData.Interface;
using Curve.Helper;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Rectangle = System.Drawing.Rectangle;

namespace Curve
{
    class CCPane : PictureBox, IPane
    {
        internal CCPane(int w, int h)
        {
            Width = w;
            Height = h;
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            oldCursor = Cursor;
            if (!DesignMode)
            {
                // The zoom cursor is loaded from a file beside the executable; without that file
                // the resize cursor is used instead.
                string path = Application.StartupPath + @"\magnify.cur";
                zoomCursor = File.Exists(path) ? new Cursor(path) : Cursors.SizeNWSE;

                // ZoomNet is the rubber-band child control, and its Location also serves as the
                // stored mouse-down point (see MouseLocation).
                ZoomNet = new CCFangNetz();
                Controls.Add(ZoomNet);
            }
        }

        #region IPane

        ICurve IPane.Curve
        {
            get { return Curve; }
        }

        internal CCurve Curve
        {
            get
            {
                // The pane may sit inside intermediate containers, so ancestors are searched until
                // a CCurve is found; the result is null when there is none.
                Control parent = Parent;
                while (parent != null && !(parent is CCurve))
                    parent = parent.Parent;
                return parent as CCurve;
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            CCurve curve = Curve;
            if (curve != null)
            {
                // The tooltip is rebuilt whenever the pane is re-parented under a curve, and the
                // previous one is disposed so only one stays attached.
                if (toolTip != null)
                    toolTip.Dispose();
                toolTip = new CCToolTip(curve, this);
            }
            base.OnParentChanged(e);
        }

        public bool AllowZoom
        {
            get { return allowZoom; }
            set
            {
                allowZoom = value;
                // Turning zoom off during a drag also hides the net and restores the cursor.
                if (!value)
                    Zooming = false;
            }
        }
        bool allowZoom;

        internal bool Zooming
        {
            get { return zooming; }
            set
            {
                zooming = value;
                if (ZoomNet != null)
                    ZoomNet.Visible = value;
                // oldCursor is the cursor captured in the constructor.
                Cursor = value ? zoomCursor : oldCursor;
            }
        }
        bool zooming;

        internal Point MouseLocation
        {
            // The last mouse-down point is kept as the net's Location, so the net grows from the
            // press point, and CheckClickPosition later reads the same point for clicks.
            get { return ZoomNet.Location; }
            private set { ZoomNet.Location = value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseDownTime = DateTime.Now;
            MouseLocation = e.Location;
            if(e.Button == MouseButtons.Left)
            {
                if (AllowZoom)
                {
                    // The curve area is widened by wd pixels on every side: with CurveLeft 40 and
                    // CurveWidth 200, a press counts for X from 36 to 244.
                    int wd = 5;
                    if (e.X > CurveLeft - wd && e.X  < CurveLeft + CurveWidth + wd &&
                        e.Y > CurveTop - wd && e.Y  < CurveTop + CurveHeight + wd)
                    {
                        Zooming = true;
                        // The net starts at zero size so that a rectangle from an earlier drag is
                        // not shown.
                        ZoomNet.Width = 0;
                        ZoomNet.Height = 0;
                    }
                }

                // An empty name means no curve is close enough to highlight.
                closestCurve = CCToolTip.GetClosestCurve();
                if (!string.IsNullOrEmpty(closestCurve))
                    t_Start();
            }
            base.OnMouseDown(e);
        }
        void t_Stop()
        {
            if (t != null)
            {
                t.Stop();
                t.Dispose();
            }
            t = null;
        }
        void t_Start()
        {
            // Any running timer is disposed first, so at most one highlight timer exists.
            t_Stop();
            t = new System.Windows.Forms.Timer();
            t.Interval = 300;
            t.Tick += t_Tick;
            t.Start();
        }
        void t_Tick(object sender, EventArgs e)
        {
            try
            {
                // The first highlight comes 300 ms after the press; a quick click releases the
                // button and stops the timer before the first tick.
                Curve.HighLight(closestCurve, true);
            }
            catch 
            {
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Zooming)
                ZoomNet.Resize(e.Location);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if(Zooming)
            {
                Zooming = false;
                if(ZoomNet.Valid)
                {
                    int xStart = ZoomNet.Left;
                    int xRange = ZoomNet.Width;
                    // Pixel Y is flipped to count from the pane bottom: with Height 300, net Top
                    // 50 and Height 100, Bottom is 150, so yStart is 150 and yRange is 100.
                    int yStart = Height - ZoomNet.Bottom;
                    int yRange = ZoomNet.Height;
                    OnZoom(xStart, xRange, yStart, yRange);
                }
            }
            // The timer is stopped before un-highlighting, so a late tick cannot highlight the
            // curve again after release.
            t_Stop();
            Curve.HighLight(closestCurve, false);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Handlers receive pane pixel coordinates widened from int, not data values.
        /// </summary>
        public delegate void ZoomEventHandler(double xStart, double xRange, double yStart, double yRange);
        public ZoomEventHandler Zoom;

        protected virtual void OnZoom(int xStart, int xRange, int yStart, int yRange)
        {
            if (Zoom != null) Zoom(xStart, xRange, yStart, yRange);
        }
        
        bool IPane.ImageStillOk
        {
            get { return ImageStillOk; }
        }

        CCToolTip toolTip;
        /// <summary>
        /// Completion state: which grids are drawn and how many of the nAllCurves expected curves
        /// have been painted.
        /// </summary>
        bool bGridX, bGridY;
        int nCurves, nAllCurves;
        CCAxis xAxis, yAxis;

        public int xOff
        {
            get { return xAxis == null ? 0 : xAxis.Left; }
        }
        public int yOff
        {
            // This equals the y axis's Top and is used as CurveTop.
            get { return yAxis == null ? 0 : yAxis.Bottom - yAxis.Height; }
        }

        internal bool ImageStillOk 
        { 
            get 
            {
                // With nAllCurves at 0, only the two grids are needed for the image to count as
                // complete.
                if (bGridX && bGridY && nCurves >= nAllCurves) return true;
                return false;
            }
        }
        internal void SetImageOk()
        {
            // Forcing completion pushes the current buffer into Image and drops the drawing
            // fields.
            bGridX = bGridY = true;
            nCurves = nAllCurves;

            CheckIfImageIsComplete();
        }
        internal int Curves { set { nAllCurves = value; } }
        void IPane.CurvePainted()
        {
            // Each painted curve reports once, and the report that reaches nAllCurves completes
            // the image.
            ++nCurves;
            CheckIfImageIsComplete();
        }
        internal void InvalidateImage()
        {
            bGridX = bGridY = false;
            nCurves = 0;

            // The old buffer is dropped so that the next GraphicContext call starts a new bitmap.
            ClearGraphics();
            Invalidate();
        }

        internal Graphics GraphicContext
        {
            get
            {
                // A null result tells callers to skip drawing for hidden or zero-sized panes.
                if(!Visible || Height <= 0 || Width <= 0)
                    return null;

                if (image == null)
                {
                    // The bitmap matches the current size, and OnSizeChanged drops it when the
                    // size changes.
                    image = new Bitmap(Width, Height);
                    g = Graphics.FromImage(image);
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                }
                return g;
            }
        }
        internal void SetGraphics(IntPtr hdc, int x, int y)
        {
            InvalidateImage();
            // The 1x1 placeholder keeps image non-null, so GraphicContext returns the
            // device-context graphics instead of creating a bitmap; drawsToHdc keeps the
            // placeholder from becoming Image.
            image = new Bitmap(1, 1);
            drawsToHdc = true;
            g = Graphics.FromHdcInternal(hdc);
            // The offset adds the pane's position in its parent and the parent's Top, so the pane
            // lands at its own place on a larger target shifted by x, y.
            g.TranslateTransform(x + Left, y + Top + Parent.Top);
        }
        internal void SetGraphics(Bitmap bmp, int x, int y)
        {
            InvalidateImage();
            // The caller's bitmap becomes Image when the image completes, because drawsToHdc is
            // false here.
            image = bmp;
            g = Graphics.FromImage(image);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.TranslateTransform(x + Left, y + Top + Parent.Top);
        }
        internal void ClearGraphics()
        {
            drawsToHdc = false;
            image = null;
            g = null;
        }

        internal void DrawGridX(CCAxis axis)
        {
            // A finished image is not drawn again until InvalidateImage resets the state.
            if (ImageStillOk)
                return;
            // Both axes are needed before this grid can be drawn.
            if (xAxis == null || yAxis == null)
                return;
            CCAxisViewer av = new CCAxisViewer(yAxis);
            av.DrawGridX(xAxis, yAxis);
            bGridX = true;
            CheckIfImageIsComplete();
        }
        internal void DrawGridY(CCAxis axis)
        {
            if(ImageStillOk)
                return;
            if (xAxis == null)
                return;
            CCAxisViewer av = new CCAxisViewer(axis);
            av.DrawGridY(xAxis, axis);
            bGridY = true;
            CheckIfImageIsComplete();
        }

        void CheckIfImageIsComplete()
        {
            // Once complete, a bitmap buffer becomes the displayed Image and the drawing fields are
            // dropped, so the next GraphicContext call starts a fresh bitmap instead of drawing
            // over the shown one.
            if(ImageStillOk)
            {
                if (!drawsToHdc)
                    Image = image;
                ClearGraphics();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            InvalidateImage();
            base.OnSizeChanged(e);
        }
        void IPane.SetOffsets(CCAxis xAxis, CCAxis yAxis, int nCurves)
        {
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            // Only the expected total is set here; painted counts are reset by InvalidateImage.
            Curves = nCurves;
        }
        internal int CurveTop
        {
            get { return yOff; }
        }
        internal int CurveHeight
        {
            get { return yAxis == null ? Height : yAxis.Height; }
        }
        internal int CurveLeft
        {
            get { return xAxis == null ? Left : xAxis.Left; }
        }
        internal int CurveWidth
        {
            get { return xAxis == null ? Width : xAxis.Width; }
        }
        internal bool isTopMost
        {
            get { return Top == 0 && Parent.Top == 0; }
        }
        internal bool HasVisibleCurves(CCValues.Collection values)
        {
            // Visible is set as a side effect, which also makes GraphicContext return null for
            // panes without visible curves.
            Visible = values.HasVisibleCurves(this);
            return Visible;
        }
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(toolTip != null)
                {
                    toolTip.Dispose();
                    toolTip = null;
                }
                if (image != null)
                    image.Dispose();
            }
            base.Dispose(disposing);
        }
        internal CCToolTip ToolTip
        {
            get { return toolTip; }
        }

        CCValues CheckClickPosition(out int xn)
        {
            xn = 0;
            // The highlight timer is stopped so that a click does not keep highlighting the curve.
            t_Stop();
            if (Curve == null)
                return null;
            
            Point pt = MouseLocation;
            // Coordinates become relative to the curve area: a press at (120, 80) with CurveLeft
            // 40 and CurveTop 20 becomes (80, 60).
            pt.Y -= CurveTop;
            pt.X -= CurveLeft;
            return Curve.Data.CheckClickPosition(this, pt.X, pt.Y, out xn);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            int xn;
            var values = CheckClickPosition(out xn);
            if(values != null)
                values.OnDoubleClick(PointToScreen(MouseLocation), xn);
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            int xn;
            var values = CheckClickPosition(out xn);
            if (values != null)
            {
                // A click counts only if the button was held under one second, so a press-and-hold
                // used for highlighting does not act as a click.
                if((DateTime.Now - mouseDownTime).TotalMilliseconds < 1000)
                {
                    if (values.OnClick(xn))
                        Curve.InvalidRegion |= Invalid.Axis;
                }
            }
        }
        internal Rectangle GetCurvePane()
        {
           return new Rectangle(CurveLeft, CurveTop, CurveWidth, CurveHeight);
        }
        bool IPane.IsUsed { get; set; }
        int IPane.Height
        {
            get { return Height; }
        }
        int IPane.Width
        {
            get { return Width; }
        }
        bool IPane.Visible
        {
            get { return Visible; }
        }
        #endregion

        private string closestCurve;
        private System.Windows.Forms.Timer t;

        DateTime mouseDownTime;
        Cursor oldCursor;
        Cursor zoomCursor;
        Bitmap image;
        bool drawsToHdc;
        Graphics g;
        Helper.CCFangNetz ZoomNet;
    }
}
