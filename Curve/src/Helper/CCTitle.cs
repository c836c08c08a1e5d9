using System;
using CurveData;

namespace Curve.Helper
{
    /// <summary>
    /// The titles of the curve
    /// </summary>
    public class CCTitle
    {
        //The bounding boxes for titles
        private int top;
        private int left;
        private int right;
        private int bottom;
        public CLegend Legend;

        private bool visible = true;
        private bool enabled = true;

        /// <summary>
        /// The title of the graph.
        /// </summary>
        /// <param name="top">The height of the title at the top of the graph</param>
        /// <param name="bottom">The height of the title at the bottom of the graph</param>
        /// <param name="left">The width of the title to the left of the graph</param>
        /// <param name="right">The width of the title to the right of the graph</param>
        public CCTitle(int top, int bottom, int left, int right)
        {
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }


        /// <summary>
        /// Occurs when the enabled state of the items in the titles changes
        /// </summary>
        public event EventHandler EnabledChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the titles are enabled
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enable
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged();
                }
            }
        }

        private void OnEnabledChanged()
        {
            if (EnabledChanged != null)
            {
                // Handlers receive null instead of EventArgs and must not read it.
                EnabledChanged(this, null);
            }

            // The legend is only rebuilt while enabled, so changes made while disabled are picked
            // up on the next enable.
            if (Legend != null && enabled)
            {
                RefreshLegend(Legend.Curve);
            }

           
        }

        public bool Visible
        {
            // A title counts as visible only while it is also enabled, so disabling hides every
            // size.
            get { return Enable && visible; }
            set
            {
                    if (visible != value)
                    {
                        visible = value;
                        // Visibility changes raise EnabledChanged too, so listeners re-layout for
                        // either one.
                        OnEnabledChanged();
                    }
            }
        }


        /// <summary>
        /// True if at least one title has a nonzero height.
        /// </summary>
        internal bool Valid
        {
            get
            {
                // A single negative size makes the titles invalid, even when another side is
                // positive.
                if (top < 0 || bottom < 0 || left < 0 || right < 0)
                {
                    return false;
                }
                return ((top > 0) || (bottom > 0) || (left > 0) || (right > 0));
            }
        }

        internal void ShowLegend(CCurve curve, bool append)
        {
            if (append)
            {
                // Enabling may already rebuild an existing legend through OnEnabledChanged before
                // it is appended again.
                Enable = true;
                AppendLegend(curve);
            }
            else
            {
                // This must run before Legend is cleared, because RemoveLegend only unsubscribes
                // while a legend exists.
                RemoveLegend(curve);
                Legend = null;
            }
        }

        internal void LegendChanged(object sender, EventArgs e)
        {
            if (Legend != null)
            {
                // If Parent is not a CCurve, AppendLegend receives null and does nothing.
                AppendLegend(Legend.Parent as CCurve);
            }
        }
            
        internal void RemoveLegend(CCurve curve)
        {
            if (curve != null && Legend != null)
            {
                curve.ValuePropertiesChanged -= LegendChanged;
            }
        }

        /// <summary>
        /// The height of the title at the top, if any. Zero if there is no title on the top.
        /// </summary>
        /// <value>
        /// The top.
        /// </value>
        public int Top
        {
            // Returns zero while hidden or disabled, so layout reserves no space for the title.
            get 
            {
                if (Visible)
                {
                    return top;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Only one side can hold a title. A nonzero size clears the other three, but
                // setting zero leaves them as they are.
                if (value != 0)
                {
                    bottom = left = right = 0;
                }
                top = value;
                // The event fires on every set, even when the value is unchanged.
                OnEnabledChanged();
            }
        }

        /// <summary>
        /// The height of the title at the bottom, if any. Zero if there is no title on the bottom.
        /// </summary>
        /// <value>
        /// The bottom.
        /// </value>
        public int Bottom
        {
            get
            {
                if (Visible)
                {
                    return bottom;
                }
                else
                {
                    return 0;
                }
            }
            set 
            {
                if (value != 0)
                {
                    top = left = right = 0;
                }
                bottom = value;
                OnEnabledChanged();
            }
        }

        /// <summary>
        /// The width of the title at the left, if any. Zero if there is no title on the left.
        /// </summary>
        /// <value>
        /// The left.
        /// </value>
        public int Left
        {
            get
            {
                if (Visible)
                {
                    return left;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (value != 0)
                {
                    bottom = top = right = 0;
                }
                left = value;
                OnEnabledChanged();
            }

        }

        /// <summary>
        /// The width of the title at the right, if any. Zero if there is no title on the right.
        /// </summary>
        /// <value>
        /// The right.
        /// </value>
        public int Right
        {
            get
            {
                if (Visible)
                {
                    return right;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (value != 0)
                {
                    bottom = left = top = 0;
                }
                right = value;
                OnEnabledChanged();
            }
        }

        private void AppendLegend(CCurve curve)
        {
            if (curve == null) return;

            // Unsubscribe before subscribing again so that repeated appends leave one handler on
            // the curve, not several.
            RemoveLegend(curve);
            CLegend newLegend = CLegend.Make(curve);
            // When Make returns null, the previous legend is kept and the curve is still
            // subscribed.
            if (newLegend != null)
            {
                Legend = newLegend;
            }

            // From here on, every value-property change on the curve rebuilds the legend through
            // LegendChanged.
            curve.ValuePropertiesChanged += LegendChanged;
        }

        internal void RefreshLegend(CCurve curve)
        {
            // A disabled legend is neither rebuilt nor re-subscribed.
            if (Legend != null && Legend.Enabled)
            {
                AppendLegend(curve);
            }
        }
    }

}
