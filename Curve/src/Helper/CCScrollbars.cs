/*
 * Owns one horizontal and one vertical scroll bar placed on the curve control, and resizes the
 * plot axes to make room for them. CheckScrollable asks the curve's data which bars are needed and
 * stores the answer; SetScrollVisible then applies it, shifting the X and Y axes by a fixed offset
 * whenever a bar's visibility actually changes. A drag on either bar sets a flag in its Scroll
 * handler, so only the ValueChanged that follows is passed on to the axes. Code that sets a bar's
 * value itself must call ValueChanged(bool) to get the same effect.
 */
using System;
using System.Windows.Forms;
using CurveData.Helper;

namespace Curve.Helper
{
    internal class CCScrollbars : IDisposable
    {
        #region Member variables

        private Curve.CCurve curve;
        /// <summary>
        /// Required visibility as last reported by CheckScrollable; compared with each bar's real
        /// Visible to detect a change.
        /// </summary>
        private bool bhScroll;
        private bool bvScroll;
        private HScrollBar hScroll;
        private VScrollBar vScroll;

        /// <summary>
        /// Passed through to the data's CheckScrollable when deciding which bars are required.
        /// </summary>
        internal bool bHideAll;

        /// <summary>
        /// Set by the Scroll event and cleared by the next ValueChanged, so value changes made in
        /// code do not move the axes.
        /// </summary>
        private bool bhScrolling;
        private bool bvScrolling;

        #endregion

        public CCScrollbars(Curve.CCurve c)
        {
            curve = c;

            hScroll = new HScrollBar();
            hScroll.Maximum = 1000000;
            hScroll.Minimum = 0;
            hScroll.ValueChanged += hScrolled;
            hScroll.Scroll += (object sender, ScrollEventArgs e) => { bhScrolling = true; };
            hScroll.Left = 0;
            hScroll.Width = curve.Width;
            hScroll.Height = 15;
            hScroll.Top = curve.Height - 5 - hScroll.Height - curve.Title.Bottom;
            hScroll.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

            vScroll = new VScrollBar();
            vScroll.Maximum = 1000000;
            vScroll.Minimum = 0;
            vScroll.ValueChanged += vScrolled;
            vScroll.Scroll += (object sender, ScrollEventArgs e) => { bvScrolling = true; };
            vScroll.Top = 0;
            vScroll.Width = 15;
            vScroll.Height = curve.Height;
            vScroll.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;

            curve.Controls.Add(hScroll);
            curve.Controls.Add(vScroll);

            // Both bars start hidden, so the first SetScrollVisible sees a change for any bar that
            // is required.
            this.Visible = false;
        }

        public void CheckScrollable()
        {
            // Only records the required state; nothing moves on screen until SetScrollVisible
            // runs.
            curve.Data.CheckScrollable(bHideAll, out bhScroll, out bvScroll);
        }

        /// <summary>
        /// VScroll の 表示非表示を設定しプロット領域の大きさを調整する
        /// </summary>
        private bool SetVScrollVisible()
        {
            // Returns true only when the bar's visibility changed, after the layout has been
            // adjusted for it.
            bool bRet = false;

            if (bvScroll != vScroll.Visible)
            {
                const Int32 margin = 5;

                // 移動量
                Int32 diff = (vScroll.Width * 12 / 10) + margin;

                if (bvScroll == false)
                {
                    diff *= -1;
                }

                // 領域移動
                foreach (CCAxis a in curve.AxisY)
                {
                    // Each Y axis moves right and narrows by the same amount, keeping its right
                    // edge in place.
                    a.Left += diff;
                    a.Width -= diff;
                }

                var xaxis = curve.AxisX;
                if (xaxis != null)
                {
                    xaxis.Width -= diff;
                    xaxis.Left += diff;
                    xaxis.Init();
                }

                // The bar is sized to the Y axis in the lowest pane. Its top is converted to curve
                // coordinates by adding the tops of the pane's parent and grandparent.
                if (bvScroll == true)
                {
                    // 一番下のペインにあるY軸を探す
                    CCAxis lowerAxis = null;
                    foreach (CCAxis a in curve.AxisY)
                    {
                        if (a.Pane == curve.LowestPane)
                        {
                            lowerAxis = a;
                        }
                    }

                    vScroll.Left = curve.Title.Left + margin;
                    vScroll.Height = lowerAxis.Height;
                    int bottom = lowerAxis.Bottom;
                    CCPane pane = lowerAxis.Pane as CCPane;
                    vScroll.Top = bottom - lowerAxis.Height + pane.Parent.Parent.Top + pane.Parent.Top;
                    // Links the lowest pane's Y-axis scale to the bar.
                    curve.SetChange(lowerAxis.Scale, vScroll);
                }

                // The X axis has just moved, so a visible horizontal bar is realigned with it.
                if (hScroll.Visible == true)
                {
                    CCAxis xAxis = curve.AxisX;
                    hScroll.Width = xAxis.Width;
                    CCPane xAxisPane = xAxis.Pane as CCPane;
                    hScroll.Left = xAxis.Left + xAxisPane.Left + curve.Title.Left;
                }

                bRet = true;

                // Visibility is applied only after the layout is done; BringToFront keeps the bar
                // above the panes.
                vScroll.Visible = bvScroll;
                if (bvScroll == true)
                {
                    vScroll.BringToFront();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Hscroll の 表示非表示を設定しプロット領域の大きさを調整する
        /// </summary>
        private bool SetHScrollVisible()
        {
            bool bRet = false;

            if (bhScroll != hScroll.Visible)
            {
                // With the bar height of 15 this is 225/10 = 22 pixels in integer arithmetic;
                // negated when hiding.
                Int32 diff = (hScroll.Height * 15) / 10;

                if (bhScroll == false)
                {
                    diff *= -1;
                }

                CCAxis xAxis = curve.AxisX;
                // 領域移動
                if (xAxis != null)
                {
                    // An axis whose Height is int.MaxValue is not resized.
                    if (xAxis.Height != int.MaxValue)
                    {
                        xAxis.Bottom -= diff;
                        xAxis.Height -= diff;
                    }
                }

                // 一番下のペインにあるY軸を探す
                var lowerPane = curve.LowestPane;
                foreach (CCAxis a in curve.AxisY)
                {
                    if (a.Pane == lowerPane)
                    {
                        if (a.Height != int.MaxValue)
                        {
                            a.Height -= diff;
                            a.Bottom -= diff;
                        }
                        // Init runs for every Y axis in the lowest pane, even when its height was
                        // left unchanged.
                        a.Init();
                    }
                }

                if (bhScroll == true)
                {
                    var axisx = curve.AxisX;
                    hScroll.Left = axisx.Left;
                    hScroll.Width = axisx.Width;
                    hScroll.Top = curve.Height - hScroll.Height - 5 - curve.Title.Bottom;
                    curve.SetChange(axisx.Scale, hScroll);
                }

                // A visible vertical bar takes the height of the first Y axis again after the
                // heights changed.
                if (vScroll.Visible == true)
                {
                    CCAxis ax = curve.AxisY[0];
                    if (ax != null)
                    {
                        vScroll.Height = ax.Height;
                    }
                }

                hScroll.Visible = bhScroll;
                bRet = true;

                if (bhScroll == true)
                {
                    hScroll.BringToFront();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Applies the current bar value to the axes directly, without checking the scrolling
        /// flags.
        /// </summary>
        internal void ValueChanged(bool bHorizontal)
        {
            if (bHorizontal == true)
            {
                hValueChanged();
            }
            else
            {
                vValueChanged();
            }
        }

        private void vScrolled(object sender, EventArgs e)
        {
            if (bvScrolling == true)
            {
                this.bvScrolling = false;
                this.vValueChanged();
            }
        }

        private void vValueChanged()
        {
            // Inverts the value because the top of a vertical bar is its minimum: with LargeChange
            // 100,000, Value 0 gives 900,000 and Value 900,000 gives 0. Only Y axes in the X
            // axis's pane are scrolled.
            int value = vScroll.Maximum - vScroll.Value - vScroll.LargeChange;
            foreach (CCAxis a in curve.AxisY)
            {
                if (a.Pane == this.curve.AxisX.Pane)
                {
                    a.Scroll(value);
                }
            }
            curve.InvalidRegion |= Invalid.Curve | Invalid.Axis;
        }

        private void hScrolled(object sender, EventArgs e)
        {
            if (bhScrolling == true)
            {
                this.bhScrolling = false;
                this.hValueChanged();
            }
        }

        private void hValueChanged()
        {
            // The horizontal value is passed on unchanged; the curve then updates its partial
            // data.
            curve.AxisX.Scroll(hScroll.Value);
            curve.UpdatePartialData();
        }

        public bool SetScrollVisible()
        {
            // HScroll と VScroll はおたがい依存関係にあるので、同時に設定を行わなければならないことに注意
            bool bAssigned = SetHScrollVisible();
            // Both setters run on every call, and the result is true if either bar changed.
            bool bRet = SetVScrollVisible();
            return bAssigned | bRet;
        }

        public bool Visible
        {
            set
            {
                // Hides or shows both bars together; there is no getter.
                hScroll.Visible = vScroll.Visible = value;
            }
        }

        public ScrollBar GetBar(CCAxis axis)
        {
            // Any non-horizontal axis gets the vertical bar.
            if (axis.Horizontal == false)
            {
                return vScroll;
            }
            return hScroll;
        }

        #region IDisposable メンバ

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the two bars are disposed; the event handlers attached in the constructor stay
        /// attached.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (hScroll != null)
                {
                    hScroll.Dispose();
                }
                if (vScroll != null)
                {
                    vScroll.Dispose();
                }
            }
        }

        #endregion
    }
}
