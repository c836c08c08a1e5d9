/*
 * Shows a hover tooltip for one pane of a curve control. Each mouse move to a new position over
 * the pane stores that position in a static ToolTipInfo and restarts a one-second timer. When the
 * timer fires, the closest curve or axis is looked up and its name is shown for five seconds.
 * Leaving the control or any of its panes stops the timer. Handle destruction, parent, visibility
 * or dispose events tear the ToolTip down, and it is created again on next use. The static
 * GetClosestCurve, GetClosestAxis and IsOnxAxis answer for the last recorded position, whichever
 * instance recorded it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CurveData.Helper;

namespace Curve.Helper
{
    class CCToolTip : CCToolTipBase, IDisposable
    {
        #region Member variables

        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread.
        /// </summary>
        private Timer toolTipTimer;

        /// <summary>
        /// Shared by every instance: holds the last hover position and pane recorded by any of
        /// them.
        /// </summary>
        protected static ToolTipInfo currentTooltip;
        private ToolTip toolTip;
        /// <summary>
        /// Makes teardown run only once; it is reset when a new ToolTip is created.
        /// </summary>
        private bool bDestructed;
        private Curve.CCurve curve;
        private Curve.CCPane pane;

        /// <summary>
        /// The mouse-leave and lifetime handlers attach to the whole curve, while MouseMove
        /// attaches only to the pane.
        /// </summary>
        private Control control
        {
            get
            {
                return curve;
            }
        }

        /// <summary>
        /// 指定されたコントロールと子コントロールの、マウスリーブイベントハンドラを登録する
        /// </summary>
        /// <param name="control"></param>
        private void AddMouseLeave(Control control)
        {
            // Recurses only through CCPane children and both panels of a SplitContainer; other
            // child controls get no handler.
            control.MouseLeave += new EventHandler(control_MouseLeave);

            foreach (Control c in control.Controls)
            {
                if (c is CCPane)
                {
                    AddMouseLeave(c);
                }
                else if (c is SplitContainer)
                {
                    SplitContainer svc = (SplitContainer)c;
                    AddMouseLeave(svc.Panel1);
                    AddMouseLeave(svc.Panel2);
                }
            }
        }

        private void RemoveMouseLeave(Control control)
        {
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal.
            control.MouseLeave -= new EventHandler(control_MouseLeave);

            foreach (Control c in control.Controls)
            {
                if (c is CCPane)
                {
                    RemoveMouseLeave(c);
                }
                else if (c is SplitContainer)
                {
                    SplitContainer svc = (SplitContainer)c;
                    RemoveMouseLeave(svc.Panel1);
                    RemoveMouseLeave(svc.Panel2);
                }
            }
        }

        #endregion

        /// <summary>
        /// Pane is set to null during teardown, so the static queries then return empty results.
        /// </summary>
        protected class ToolTipInfo
        {
            public Point Location;
            public CCPane Pane;

            public ToolTipInfo(Point l, CCPane p)
            {
                this.Location = l;
                this.Pane = p;
            }
        }

        public CCToolTip(Curve.CCurve c, CCPane p)
        {
            this.curve = c;
            this.pane = p;

            toolTipTimer = new Timer();
            // One second of hovering at one position before the tooltip appears.
            toolTipTimer.Interval = 1000;
            toolTipTimer.Tick += new System.EventHandler(OnTimerTick);

            pane.MouseMove += new System.Windows.Forms.MouseEventHandler(curve_MouseMove);

            AddMouseLeave(control);

            control.HandleDestroyed += new System.EventHandler(control_HandleDestroyed);
            control.ParentChanged += new System.EventHandler(control_ParentChanged);
            control.Disposed += new System.EventHandler(control_Disposed);
            control.VisibleChanged += new EventHandler(control_VisibleChanged);
        }

        #region Event ハンドリング

        /// <summary>
        /// Parent, visibility and dispose changes all lead to the same one-time teardown.
        /// </summary>
        private void control_ParentChanged(object sender, EventArgs e)
        {
            control_HandleDestroyed(sender, e);
        }

        private void control_Disposed(object sender, EventArgs e)
        {
            control_HandleDestroyed(sender, e);
        }

        private void control_VisibleChanged(object sender, EventArgs e)
        {
            control_HandleDestroyed(sender, e);
        }

        /// <summary>
        /// Static, so the lock is shared across all instances, as currentTooltip is.
        /// </summary>
        private static object toolTipTimerLock = new object();

        private void control_HandleDestroyed(object sender, System.EventArgs e)
        {
            lock (toolTipTimerLock)
            {
                if (this.bDestructed == true)
                {
                    return;
                }
                this.bDestructed = true;
                TimerStop();
                if (toolTip != null)
                {
                    // The Tag may be the same object as currentTooltip, so clearing its Pane also
                    // ends the static queries for it.
                    ToolTipInfo t = toolTip.Tag as ToolTipInfo;
                    if (t != null)
                    {
                        t.Pane = null;
                    }
                    toolTip.Active = false;
                    toolTip.Hide(control);
                    // The field is nulled before Dispose, so the next use creates a fresh ToolTip.
                    ToolTip tp = toolTip;
                    toolTip.Tag = null;
                    toolTip = null;
                    tp.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true if the pointer is still at the stored location. Otherwise it stores a new
        /// ToolTipInfo for this location and pane and returns false. Only the location is compared,
        /// not the pane.
        /// </summary>
        private bool CheckTooltipPosition(Point location, CCPane pane)
        {
            EnsureToolTipCreated();

            if (toolTip.Tag is ToolTipInfo)
            {
                ToolTipInfo info = (ToolTipInfo)toolTip.Tag;
                if (info.Location == location)
                {
                    return true;
                }
            }
            toolTip.Tag = new ToolTipInfo(location, pane);
            return false;
        }

        private void EnsureToolTipCreated()
        {
            if (toolTip == null)
            {
                toolTip = new ToolTip();
                // Binds the curve to the new ToolTip with empty text; the text actually shown
                // comes from Show.
                toolTip.SetToolTip(this.control, string.Empty);
                this.bDestructed = false;
            }
        }

        private void curve_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The handler is attached to the pane, so sender is that CCPane.
            if (CheckTooltipPosition(e.Location, (CCPane)sender) == true)
            {
                return;
            }

            lock (toolTipTimerLock)
            {
                TimerStop();

                // Hidden relative to the parent, the same control that Show uses.
                toolTip.Hide(control.Parent);

                // Publishes the new position to the static queries and to OnTimerTick.
                currentTooltip = toolTip.Tag as ToolTipInfo;

                toolTipTimer.Enabled = true;
                // Disabling and then enabling the timer restarts the full one-second wait.
                toolTipTimer.Interval = 1000;
            }
        }

        protected void Show(string text, Point pos)
        {
            EnsureToolTipCreated();

            // Offsets the tip 5 pixels right of and below the given point.
            pos.X += 5;
            pos.Y += 5;

            toolTip.Show(text, control.Parent, pos, 5000/* 5sec */ );
        }

        private void control_MouseLeave(object sender, System.EventArgs e)
        {
            TimerStop();
        }

        #endregion

        #region Private メソッド

        private void TimerStop()
        {
            toolTipTimer.Enabled = false;
        }
        #endregion

        #region Internal メソッド
        public static string GetClosestCurve()
        {
            object rName;
            System.Drawing.Point rPos;

            ToolTipInfo t = currentTooltip;

            if ((null == t) || (null == t.Pane))
            {
                return string.Empty;
            }

            // A pie chart returns the last registered curve on the first Y axis instead of a hit
            // test.
            if (t.Pane.Curve.AxisX.Pie == true)
            {
                return t.Pane.Curve.AxisY[0].LastRegisteredCurve.Name;
            }


            // Any positive result returns rName; if rName is not a string, the result is null.
            if ((null != t.Pane.ToolTip) && (t.Pane.ToolTip.GetClosestCurve(t.Location, false, out rName, out rPos) > 0))
            {
                return rName as string;
            }
            return string.Empty;
        }

        public static string GetClosestAxis()
        {
            string rName;
            System.Drawing.Point rPos;

            ToolTipInfo t = currentTooltip;

            if ((null != t) && (null != t.Pane) && (null != t.Pane.ToolTip) && (t.Pane.ToolTip.GetClosestAxis(t.Location, out rName, out rPos) == true))
            {
                return rName;
            }
            return string.Empty;
        }

        public static bool IsOnxAxis(Curve.CCurve curve)
        {
            ToolTipInfo t = currentTooltip;

            if ((null != t) && (null != t.Pane) && (null != t.Pane.ToolTip) && (t.Pane.ToolTip.IsOnxAxis(t.Location) == true))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                pane.MouseMove -= new System.Windows.Forms.MouseEventHandler(curve_MouseMove);
                RemoveMouseLeave(control);

                control.HandleDestroyed -= new EventHandler(control_HandleDestroyed);
                control.ParentChanged -= new EventHandler(control_ParentChanged);
                control.Disposed -= new EventHandler(control_Disposed);
                control.VisibleChanged -= new EventHandler(control_VisibleChanged);

                if (toolTipTimer != null)
                {
                    toolTipTimer.Tick -= new EventHandler(OnTimerTick);
                    TimerStop();
                    toolTipTimer.Dispose();
                    this.toolTipTimer = null;
                }

                if (this.toolTip != null)
                {
                    this.toolTip.Tag = null;
                    this.toolTip.Dispose();
                }
            }
        }

        #endregion

        #region Timer のイベントハンドラ

        /// <summary>
        /// The timer is stopped first, so each hover produces at most one tip.
        /// </summary>
        private void OnTimerTick(object sender, System.EventArgs e)
        {
            try
            {
                lock (toolTipTimerLock)
                {
                    TimerStop();
                }

                if (this.curve.Data.Filled == false)
                {
                    // No Tooltip information available
                    return;
                }

                if (sender is Timer == false)
                {
                    return;
                }

                var t = currentTooltip;
                // Each instance has its own timer but shares currentTooltip, so only the instance
                // whose pane was hovered last shows anything.
                if (t == null || t.Pane != this.pane)
                {
                    return;
                }

                object rName;
                Point rPos;
                int i = GetClosestCurve(t.Location, true, out rName, out rPos);
                // A result of 1 falls back to the axis name, 2 shows the found curve name, and any
                // other value shows nothing.
                switch (i)
                {
                    case 1:
                    {
                        string text;
                        if (GetClosestAxis(t.Location, out text, out rPos))
                        {
                            Show(text, rPos);
                        }
                        break;
                    }
                    case 2:
                    {
                        Show(rName as string, rPos);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        private int GetClosestCurve(Point location, bool format, out object rName, out Point rPos)
        {
            rName = String.Empty;
            // The display position is computed in parent coordinates from the original location:
            // curve offset, title top, the pane parent's top and the pane's own Y. The base call
            // may replace it through the ref.
            rPos = new Point(location.X + this.curve.Location.X, this.curve.Title.Top + location.Y + this.curve.Location.Y + this.pane.Parent.Top + this.pane.Location.Y);

            // The location is then made relative to the plotting area before the hit test.
            location.Y -= this.pane.CurveTop;
            location.X -= this.pane.CurveLeft;

            return CCToolTipBase.GetClosestCurve(this.pane, format, location, ref rName, ref rPos);
        }

        private bool GetClosestAxis(Point location, out string rName, out Point rPos)
        {
            rPos = Point.Empty;
            rName = string.Empty;

            // Points above the pane's plotting area never match an axis.
            if (location.Y < this.pane.CurveTop)
            {
                return false;
            }

            if (CCToolTipBase.GetClosestAxis(this.pane, location, ref rName) == false)
            {
                return false;
            }

            // Converted to parent coordinates with the curve's CurveTop, unlike the curve lookup,
            // which uses the title top.
            rPos = new Point(location.X + this.curve.Location.X, location.Y + this.curve.Location.Y + this.curve.CurveTop + this.pane.Location.Y + this.pane.Parent.Top);
            return true;
        }

        private bool IsOnxAxis(Point location)
        {
            // True only in the pane that holds the X axis, and only below that axis's bottom edge.
            if ((this.curve.AxisX.Pane == this.pane) && (this.curve.AxisX.Bottom < location.Y))
            {
                return true;
            }
            return false;
        }
    }
}
