/*
 * Draws and manages draggable vertical measuring rulers laid over a CCurve plot. Each CCRuler
 * pairs a small triangular marker with a one-pixel line, and both are added as child controls of
 * the curve. Collection creates the rulers (two when the curve shows rulers) and passes resize,
 * scroll, visibility and repaint requests on to each one. A ruler stores its place as a data
 * position, maps it to pixels through curve.ScaleValue, and maps it back through
 * curve.Data.ScalePos while the user drags the marker. Hidden rulers, and rulers whose position
 * falls outside the plotted range, are parked beside the plot at a distance that grows with their
 * number; repaints wait for Application.Idle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Curve.Helper;
using CurveData.Helper;

namespace Curve
{
    public class CCRuler : IDisposable
    {
        /// <summary>
        /// The triangular handle above the line; it reads its owner's state on every paint to
        /// choose its colour.
        /// </summary>
        private class CCRulerMarker : UserControl
        {
            const int MarkerHeight = 10;
            const int MarkerWidth = 16;

            CCRuler ruler;

            public CCRulerMarker(CCRuler r)
            {
                ruler = r;
                Height = MarkerHeight;
                Width = MarkerWidth;
                Visible = true;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                // Without curve data the ruler hides itself, and the Visible setter then hides
                // both the marker and the line.
                if (ruler.NoData)
                {
                    ruler.Visible = false;
                    return;
                }

                // With Width 16 the points are (0,0), (16,0) and (8,10): a downward triangle whose
                // tip sits over the line, which Left places at marker Left plus 8. The fourth
                // point repeats the first to close the outline.
                Point[] dreieck = new Point[] {
                new Point((Width - MarkerWidth) / 2, 0),
                new Point((Width + MarkerWidth) / 2, 0),
                new Point(Width / 2, MarkerHeight),
                new Point()};

                dreieck[3] = dreieck[0];
                // Red while on the plot, dark red while visible but parked outside it, dark gray
                // while hidden.
                using (Brush b = new SolidBrush(ruler.bOnPane ? Color.Red : (ruler.Visible ? Color.DarkRed : Color.DarkGray)))
                {
                    e.Graphics.FillPolygon(b, dreieck);
                }
            }
        }

        /// <summary>
        /// The one-pixel vertical line; its height is set by CCRuler.Height, which subtracts the
        /// marker height.
        /// </summary>
        class CCRulerLine : UserControl
        {
            public CCRulerLine()
            {
                Width = 1;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.DrawLine(Pens.Black, 0, 0, 0, Height);
            }
            protected override void OnMove(EventArgs e)
            {
                base.OnMove(e);
                // Update makes the parent paint its invalid area at once, so the strip the line
                // leaves behind during a drag is redrawn straight away.
                if (Visible)
                {
                    Parent.Update();
                }
            }

        }

        /// <summary>
        /// The Opaque style and the empty OnPaintBackground stop any background fill, and the
        /// transparent extended window style lets what lies below show through. Derived controls
        /// draw with pen, which is disposed with the control, and the control starts hidden.
        /// </summary>
        internal class ShapeUserControl : UserControl
        {
            protected Pen pen = new Pen(Color.Black);

            public ShapeUserControl()
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                SetStyle(ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.Opaque, true);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                BackColor = Color.Transparent;
                Visible = false;
            }

            protected override void Dispose(bool disposing)
            {
                pen.Dispose();
                base.Dispose(disposing);
            }

            protected override void OnPaintBackground(PaintEventArgs e) { }
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    cp.ExStyle |= 0x20; // transparent
                    return cp;
                }
            }
        }

        /// <summary>
        /// Owns the rulers of one curve and the ToolTip they share; every ruler adds its own Popup
        /// handler to that ToolTip.
        /// </summary>
        public class Collection : IDisposable
        {
            CCRuler[] Rulers = new CCRuler[0];
            internal CCurve curve;
            internal ToolTip rToolTip;

            internal Collection(CCurve c)
            {
                curve = c;
                rToolTip = new ToolTip();

                // The ToolTip is created even when rulers are off, so Count, Width and Height are
                // then 0 and Dispose still has something to release.
                if (!curve.ShowRulers) return;

                CreateRuler(c);
                CreateRuler(c);
            }

            internal uint Count
            {
                get { return (uint)Rulers.Length; }
            }

            /// <summary>
            /// Grows the array by one, so a ruler's number is also its index; that number sets its
            /// park distance and its default Name.
            /// </summary>
            private void CreateRuler(CCurve c)
            {
                CCRuler[] NeueRulers = new CCRuler[Rulers.Length + 1];

                Rulers.CopyTo(NeueRulers, 0);

                Rulers = NeueRulers;
                int number = Rulers.Length - 1;
                CCRuler r = new CCRuler(number, this);
                Rulers[number] = r;
                // The marker and the line become direct children of the curve, not of any
                // container of the ruler.
                c.Controls.AddRange(r.Controls);
            }

            /// <summary>
            /// Only detaches the controls from the curve; the rulers stay in the array and are
            /// disposed only by Dispose.
            /// </summary>
            internal void DestroyRulers()
            {
                for (uint r = 0; r < Count; r++)
                {
                    foreach (Control ctrl in Rulers[r].Controls)
                    {
                        curve.Controls.Remove(ctrl);
                    }
                }
            }

            internal bool Visible
            {
                set
                {
                    foreach (CCRuler r in Rulers)
                    {
                        r.Visible = value;
                    }
                }
            }
            internal void Scroll()
            {
                foreach (CCRuler r in Rulers)
                {
                    r.Scroll();
                }
            }
            internal void Resize(CCurve c)
            {
                int left = c.CurveLeft;
                int top = c.CurveTop;
                int width = c.CurveWidth;
                // The extra 5 lets the line reach 5 pixels below the bottom of the plot.
                int height = c.CurveBottom - top + 5;

                foreach (CCRuler r in Rulers)
                {
                    r.Resize(left, top, width, height);
                }
            }
            [CLSCompliant(false)]
            public CCRuler this[uint nRuler]
            {
                get
                {
                    if (nRuler >= Rulers.Length)
                    {
                        // Indices run from 0 to Count - 1; any other index throws.
                        throw new CCInvalidArgumentException("Ein Lineal mit dieser Nummer gibt es nicht");
                    }

                    return Rulers[nRuler];
                }
            }
            internal CCRuler GetOtherRuler(CCRuler thisRuler)
            {
                // Only a pair of rulers has an "other" ruler; with zero, one or three rulers this
                // throws.
                if (Rulers.Length != 2 || thisRuler == null)
                {
                    throw new CCInvalidArgumentException("Es gibt kein anderes Lineal zu diesem");
                }

                // Any ruler that is not the first one gets the first one back.
                return this[thisRuler == Rulers[0] ? (uint)1 : (uint)0];
            }

            internal int Width
            {
                get
                {
                    if (Rulers.Length == 0)
                    {
                        return 0;
                    }

                    CCRuler r = Rulers[Rulers.Length - 1];
                    // Far edge of the last ruler's park spot. With two 16-pixel markers:
                    // ParkPosition 38 plus Width 16 gives 54.
                    return r.ParkPosition + r.Width;
                }
            }

            internal int Height
            {
                get
                {
                    if (Rulers.Length == 0)
                    {
                        return 0;
                    }

                    return Rulers[0].Marker.Height;
                }
            }

            /// <summary>
            /// Only schedules a repaint of each ruler at the next idle; nothing is painted here.
            /// </summary>
            internal void Invalidate()
            {
                foreach (CCRuler r in Rulers)
                {
                    r.PosChanged();
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Disposes the shared ToolTip and then each ruler with its marker, line and context
            /// menu.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (rToolTip != null)
                    {
                        rToolTip.Dispose();
                    }

                    if (Rulers != null)
                    {
                        foreach (CCRuler r in Rulers)
                        {
                            r.Dispose();
                        }
                    }
                }
            }



            #endregion
        }

        /// <summary>
        /// Pixel limits for the marker's Left while on the plot, set by Resize: the plot's left and
        /// right edges minus half the marker width.
        /// </summary>
        int MinLeft, MaxRight;
        bool rulerVisible;
        /// <summary>
        /// Distance from the plot edge at which a parked ruler waits. For a 16-pixel marker: ruler
        /// 0 gives 16*1*12/10 = 19, ruler 1 gives 16*2*12/10 = 38.
        /// </summary>
        int ParkPosition;
        Cursor oldCursor, moveCursor;
        internal CCurve curve;
        bool moving;

        bool onPane;
        /// <summary>
        /// True while the ruler stands inside the plot. Only a change triggers a repaint, for the
        /// marker colour, but the line visibility and the marker top are applied on every set.
        /// </summary>
        bool bOnPane
        {
            get { return onPane; }
            set
            {
                if (onPane != value)
                {
                    onPane = value;
                    marker.Invalidate();
                }

                line.Visible = value;
                SetMarkerPosition();
            }
        }

        int rulerNumber;
        public bool EnableShowValues;
        double position;
        Collection parent;
        CCRulerMarker marker;
        CCRulerLine line;

        bool bSetToolTip = false;
        public string Name; //default-Name

        /// <summary>
        /// Private: rulers come only from Collection.CreateRuler, which adds the controls to the
        /// curve afterwards.
        /// </summary>
        CCRuler(int number, Collection list)
        {
            parent = list;
            marker = new CCRulerMarker(this);
            line = new CCRulerLine();
            rulerNumber = number;
            ParkPosition = Marker.Width * (1 + number) * 12 / 10;
            oldCursor = Marker.Cursor;
            moveCursor = Cursors.SizeWE;
            curve = parent.curve;
            Marker.ContextMenuStrip = new CCRulerContext(this);
            Name = "Lineal " + (rulerNumber + 1);

            list.rToolTip.ToolTipTitle = "Meßwerte für";
            list.rToolTip.SetToolTip(Marker, Name);
            list.rToolTip.SetToolTip(Line, Name);
            // Each ruler hooks the shared ToolTip, so a popup runs the handlers of all rulers.
            list.rToolTip.Popup += new PopupEventHandler(rToolTip_Popup);
            Marker.MouseMove += new MouseEventHandler(marker_MouseMove);
            Marker.MouseUp += new MouseEventHandler(marker_MouseUp);
            Line.MouseUp += new MouseEventHandler(marker_MouseUp);
            Marker.MouseLeave += new EventHandler(marker_MouseLeave);
            Line.MouseLeave += new EventHandler(marker_MouseLeave);
            Marker.MouseClick += new MouseEventHandler(marker_MouseClick);
            Marker.DoubleClick += new EventHandler(marker_DoubleClick);
            Marker.MouseDown += new MouseEventHandler(marker_MouseDown);

            EnableShowValues = true;
        }

        /// <summary>
        /// Puts the current measured values into the texts of the marker and the line just before
        /// the tip appears. The flag stops the handler from entering itself again while it sets the
        /// texts. It is restored in finally, so every later popup refreshes the texts again.
        /// </summary>
        void rToolTip_Popup(object sender, PopupEventArgs e)
        {
            //adjust Tooltips only once!
            bool bTemp = bSetToolTip;
            try
            {
                if (!bSetToolTip)
                {
                    bSetToolTip = true;
                    ToolTip t = (ToolTip)sender;
                    string ts = ToolTipText;
                    t.SetToolTip(Marker, ts);
                    t.SetToolTip(Line, ts);
                }
            }
            finally
            {
                bSetToolTip = bTemp;
            }
        }

        /// <summary>
        /// Pressing a visible ruler that sits parked outside the scale brings it back into view.
        /// Like any press on a visible ruler, it then starts a drag.
        /// </summary>
        void marker_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Visible)
                {
                    // CheckRulerXPos writes back the marker's own pixel Left, or a park spot;
                    // false means the ruler is parked. EnsureVisible then pulls it 5 pixels inside
                    // the plot and takes its data position from there.
                    if (!CheckRulerXPos(Left))
                    {
                        Invalidate();
                        EnsureVisible();
                        Move(0);
                        Moving = true;
                        return;
                    }
                }

                Moving = true;
            }
        }

        void marker_DoubleClick(object sender, EventArgs e)
        {
            Visible = !Visible;
        }

        /// <summary>
        /// The right button opens the ruler's context menu at the click point.
        /// </summary>
        void marker_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Marker.ContextMenuStrip.Show(Marker, e.Location);
                return;
            }

            // Moving cannot become true on a hidden ruler (see Moving), so a left click shows a
            // hidden ruler, while a click on a visible one does nothing during a drag.
            if (!Moving)
            {
                Visible = !Visible;
            }
        }

        //asynchrones verstecken & anzeigen, um Flackern zu verhindern
        internal void PosChanged()
        {
            // Any number of calls before the next idle lead to a single repaint, because the
            // handler is added only once until it has run.
            if (!idle)
            {
                idle = true;
                Application.Idle += new EventHandler(Application_Idle);
            }
        }
        bool idle = false;

        void Application_Idle(object sender, EventArgs e)
        {
            // Delegate equality on the same target and method removes the handler added in
            // PosChanged, so it runs once per request.
            Application.Idle -= new EventHandler(Application_Idle);
            // A marker hidden earlier is shown again, and the line follows the ruler's own Visible
            // flag.
            if (!Marker.Visible) { Marker.Visible = true; Line.Visible = Visible; }
            Invalidate();
            idle = false;
        }


        internal int Left
        {
            get { return Marker.Left; }
            set
            {
                Marker.Left = value;
                // Centres the line under the marker: with Width 16 and Left 100 the line stands at
                // 108.
                Line.Left = value + Marker.Width / 2;
                PosChanged();
            }
        }

        internal int Width
        {
            get { return Marker.Width; }
            // Recomputes the park distance from the new width and the ruler number.
            private set
            {
                Marker.Width = value;
                ParkPosition = Marker.Width * (1 + rulerNumber) * 11 / 10;
                PosChanged();
            }
        }

        internal int Top
        {
            // Derived from the line, not from Marker.Top; SetMarkerPosition copies this value back
            // into Marker.Top.
            get { return Line.Top - Marker.Height; }
            private set
            {
                Marker.Top = value;
                Line.Top = value + Marker.Height;
                PosChanged();
            }
        }

        internal int Height
        {
            get { return Marker.Height + Line.Height; }
            // Only the line changes; the marker keeps its fixed height.
            private set
            {
                Line.Height = value - Marker.Height;
                PosChanged();
            }
        }

        /// <summary>
        /// Sets Left either to the given pixel or, outside [MinLeft, MaxRight], to a park spot
        /// beyond the exceeded edge, and returns whether the ruler is on the plot. A hidden ruler
        /// keeps the given pixel but reports false.
        /// </summary>
        bool CheckRulerXPos(double left)
        {
            bool backToView = true;
            //if ruler is outside of given scale -- move it back
            if (!Visible)
            {
                //hide ruler if it is hidden
                backToView = false;
            }
            else if (left < MinLeft || left > MaxRight)
            {
                if (left < MinLeft)
                {
                    // Example: MinLeft 32, ParkPosition 19 and left 20 give a park spot at 13.
                    left = MinLeft - ParkPosition;
                }
                if (left > MaxRight)
                {
                    left = MaxRight + ParkPosition;
                }

                backToView = false;
            }
            Left = (int)left;
            return backToView;
        }

        internal void Resize(int left, int top, int width, int height) //Rand des Lineals
        {
            // The marker height is 10, so the marker top sits 15 pixels above the plot top and the
            // total height grows by the same 15.
            int dy = top - (3 * Marker.Height / 2);
            int dh = height + (3 * Marker.Height / 2);
            // Example: CurveLeft 40 and CurveWidth 500 with a 16-pixel marker give MinLeft 32 and
            // MaxRight 532, so the line runs from 40 to 540.
            int newLeft = (left - Width / 2);
            int newWidth = (left + width - Width / 2);

            bool changed = false;
            if (dy != this.Top)
            {
                Top = dy;
                changed = true;
            }

            if (dh != this.Height)
            {
                Height = dh;
                changed = true;
            }

            if (MinLeft != newLeft)
            {
                MinLeft = newLeft;
                changed = true;
            }

            if (MaxRight != newWidth)
            {
                MaxRight = newWidth;
                changed = true;
            }

            // A plot close to the top of the curve control would push the marker above it; the
            // ruler is cut down by the overflow and pinned to 0.
            if (Top < 0) //u. U. zu weit oben?
            {
                Height += Top;
                Top = 0;
            }

            if (changed)
            {
                // Places the ruler again from its data position, only when a limit or a size
                // changed.
                Move(0);
            }

            BringToFront();
        }

        void Invalidate()
        {
            Marker.Invalidate();
            Line.Invalidate();
        }

        Cursor Cursor //Cursor für Verschieben-Marker
        {
            get { return Marker.Cursor; }
            set
            {
                Marker.Cursor = value;
                Line.Cursor = value;
            }
        }

        /// <summary>
        /// A hidden ruler is parked right of the plot. Otherwise the stored position is turned into
        /// pixels, shifted by the drag offset, and the ruler is placed or parked.
        /// </summary>
        void Move(int diff) //diff is only != 0 if it is moved by user
        {
            if (!Visible)
            {
                Left = ParkPosition + MaxRight;
                bOnPane = false;
                return;
            }

            double dPosition = curve.ScaleValue(Position) + diff;

            if (diff != 0)
            {
                // During a drag the data position follows the pixel offset, so Position changes
                // only through dragging or EnsureVisible.
                position = curve.Data.ScalePos(dPosition);
            }

            bOnPane = CheckRulerXPos(MinLeft + dPosition);

            // A drag that leaves the plot ends here, and the ruler stays parked at that edge.
            if (!bOnPane)
            {
                Moving = false;
            }

            // Moved is raised with null event args on every placement, not only on drags.
            if (Moved != null)
            {
                Moved(this, null);
            }
        }

        /// <summary>
        /// Stopping a drag is always allowed; starting one on a hidden ruler only shows the no-move
        /// cursor and leaves moving false.
        /// </summary>
        bool Moving
        {
            get { return moving; }
            set
            {
                if (Visible || !value)
                {
                    moving = value;
                    Cursor = value ? moveCursor : oldCursor;
                }
                else
                {
                    Cursor = Cursors.NoMoveHoriz;
                }
            }
        }

        /// <summary>
        /// Without data both controls are hidden and rulerVisible stays unchanged, so
        /// VisibleChanged is not raised. Otherwise the event fires only on a real change, but the
        /// placement, the cursor and the repaint run on every set.
        /// </summary>
        public bool Visible
        {
            get { return rulerVisible; }
            set
            {
                if (NoData)
                {
                    Marker.Visible = false;
                    Line.Visible = false;
                    return;
                }
                if (rulerVisible != value)
                {
                    rulerVisible = value;

                    if (visibleChanged != null)
                    {
                        visibleChanged(this, null);
                    }
                }

                // Showing pulls a parked ruler 5 pixels inside the plot first, so Move(0) places
                // it on the plot instead of parking it again.
                if (value)
                    EnsureVisible();

                Move(0);
                SetMarkerPosition();

                Cursor = oldCursor;
                Invalidate();
            }
        }

        event EventHandler visibleChanged;
        public event EventHandler VisibleChanged
        {
            add { visibleChanged += value; }
            remove { visibleChanged -= value; }
        }

        /// <summary>
        /// Keeps the marker directly above the line after the line has moved.
        /// </summary>
        void SetMarkerPosition()
        {
            Marker.Top = Top;
        }

        string ToolTipText
        {
            get
            {
                if (!Visible)
                {
                    return Name;
                }
                else
                {
                    // Name followed by the curve data's tooltip text for this position.
                    return Name + curve.Data.GetRulerTooltip(Position, false);
                }
            }
        }

        public double Position
        {
            get { return position; }
        }

        /// <summary>
        /// Recomputes the pixel place from the unchanged data position after the scale has moved;
        /// hidden rulers stay parked.
        /// </summary>
        internal void Scroll()
        {
            double dPosition = curve.ScaleValue(Position);
            if (Visible)
            {
                bOnPane = CheckRulerXPos(MinLeft + dPosition);
            }
        }
        /// <summary>
        /// A hidden ruler reports false with all three outputs null.
        /// </summary>
        internal bool GetValues(out string[] names, out double?[] values, out CColor[] colours)
        {
            if (!Visible)
            {
                names = null;
                values = null;
                colours = null;
                return false;
            }
            return curve.Data.GetValuesAtPosition(Position, out names, out values, out colours, false);
        }
        internal void FormatValues(double?[] values, ref string[] names, out string[] valStrings, bool diff)
        {
            curve.Data.FormatValues(values, ref names, out valStrings, diff);
        }

        public bool GetFormattedValues(out string[] names, out string[] values, out CColor[] colours)
        {
            double?[] v;
            if (!GetValues(out names, out v, out colours))
            {
                values = null;
                return false;
            }
            FormatValues(v, ref names, out values, false);
            return true;
        }
        /// <summary>
        /// Like the single-ruler version, but each value is this ruler's value minus the other
        /// ruler's value, formatted as a difference.
        /// </summary>
        public bool GetFormattedValues(CCRuler other, out string[] names, out string[] values, out CColor[] colours)
        {
            double?[] v;
            if (!GetValues(out names, out v, out colours))
            {
                values = null;
                return false;
            }

            GetDiffValues(v, other, out names, out values);
            return true;
        }

        /// <summary>
        /// Clamps Left to 5 pixels inside the plot edges and takes the data position from that
        /// pixel offset, so a ruler shown again lands near the edge it was parked beside.
        /// </summary>
        private void EnsureVisible()
        {
            if (Left > MaxRight)
            {
                Left = MaxRight - 5;
            }

            if (Left < MinLeft)
            {
                Left = MinLeft + 5;
            }

            position = curve.Data.ScalePos(Left - MinLeft);
        }
        internal Control Marker
        {
            get { return marker; }
        }
        Control Line
        {
            get { return line; }
        }

        /// <summary>
        /// A new array on every call, marker first and line second.
        /// </summary>
        internal Control[] Controls
        {
            get { return new Control[] { Marker, Line }; }
        }

        private void marker_MouseMove(object sender, MouseEventArgs e)
        {
            if (Moving)
            {
                // e.X is relative to the marker, so the offset keeps the triangle's tip under the
                // pointer: with Width 16, a pointer at x = 20 moves the ruler 12 pixels right.
                int diff = e.X - Width / 2;
                Move(diff);
            }
        }

        //http://msdn2.microsoft.com/en-us/library/system.eventargs.aspx - guidelines for EventHandler
        public event EventHandler Moved;

        private void marker_MouseUp(object sender, MouseEventArgs e)
        {
            if (Moving)
            {
                Moving = false;
                Invalidate();
            }
        }

        private void marker_MouseLeave(object sender, EventArgs e)
        {
            Cursor = oldCursor;
        }

        /// <summary>
        /// The line is raised after the marker, so it ends up above it in the curve's z-order.
        /// </summary>
        void BringToFront()
        {
            foreach (Control c in Controls)
            {
                c.BringToFront();
            }
        }

        /// <summary>
        /// names comes from the other ruler; a null diff means the other ruler is hidden or has no
        /// values.
        /// </summary>
        public void GetDiffValues(double?[] values, CCRuler other, out string[] names, out string[] diff)
        {
            double?[] v;
            CColor[] c;
            if (!other.GetValues(out names, out v, out c))
            {
                diff = null;
                return;
            }
            // If the counts differ, every entry gets an empty string and nothing is subtracted.
            if (names.Length != values.Length)
            {
                diff = new string[values.Length];
                for (int i = 0; i < values.Length; i++) diff[i] = string.Empty;
                return;
            }

            for (int i = 0; i < values.Length; i++)
            {
                double? d = values[i];
                double? o = v[i];

                // Where one side has no value, the other side's value is kept as it is: d = 5 and
                // o = 3 give 2, while d = null and o = 3 give 3. The results overwrite the
                // caller's values array.
                if (o == null)
                {
                    values[i] = d;
                    continue;
                }
                if (d == null)
                {
                    values[i] = o;
                    continue;
                }

                values[i] = d - o;
            }

            FormatValues(values, ref names, out diff, true);
        }

        public CCRuler GetOtherRuler()
        {
            return parent.GetOtherRuler(this);
        }

        /// <summary>
        /// Filled on the curve data decides whether rulers may appear at all; the marker's OnPaint
        /// and the Visible setter both check it.
        /// </summary>
        bool NoData
        {
            get { return !curve.Data.Filled; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the context menu created in the constructor, then the marker and the line.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (marker.ContextMenuStrip != null)
                {
                    marker.ContextMenuStrip.Dispose();
                }
                if (marker != null)
                {
                    marker.Dispose();
                }
                if (line != null)
                {
                    line.Dispose();
                }
            }
        }

        #endregion
    }
}
