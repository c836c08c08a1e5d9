/*
 * Models one chart axis: it picks a scale type from the first value set registered on it, keeps
 * its screen placement, and passes zoom, scroll, reset and pixel mapping on to that scale. Curves
 * reach the scale through SetMinMax, which creates the scale via SelectScale on the first call and
 * then feeds it either the manual limits from Style or the data range. Width and Height forward
 * their value to Scale.Length only along the axis direction. Style changes are re-raised as a
 * "Style" PropertyChanged on the axis. The nested Collection gathers the distinct axes of a curve
 * collection and gives their scales a common clip range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Drawing;

using CurveData.Interface;

namespace Curve {

    public class CCAxis : INotifyPropertyChanged {
        /// <summary>
        /// Counter shared by every instance; each constructor bumps it, so the first axis gets ID
        /// 1, the next 2.
        /// </summary>
        private static int nextID;
        internal readonly int ID;

        public string Name {
            get { return Style.Name; }
            set { Style.Name = value; }
        }

        private ICCAxValues values;
        public CAxisProperty Style { get; private set; }
        public const int LenBigScale = 5;
        internal const int LenSmallScale = 2;

        public bool ShowProperties = true;

        public CCAxis() {
            ID = nextID = nextID + 1;

            Style = new CAxisProperty(this);
            // Any change on the style is re-raised from the axis as a "Style" PropertyChanged.
            Style.PropertyChanged += Style_PropertyChanged;
        }

        public CCAxis(string name)
            : this() {

            Name = name;
        }

        public CCAxis(string name, string unit)
            : this(name) {

            Style.Unit = unit;
        }

        private CCValues lastRegValue;
        public CCValues LastRegisteredCurve {
            get { return lastRegValue; }
            set { lastRegValue = value; }
        }

        public bool PureBool { get; internal set; }

        public bool Horizontal {
            get {
                // Reports false while no scale has been selected, so Vertical is true until then.
                return Scale != null && Scale.Horizontal;
            }
            set {
                Scale.Horizontal = value;
            }
        }

        public bool Vertical {
            get { return !Horizontal; }
        }

        public int Left { get; set; }
        public int Bottom { get; set; }

        public int Width {
            get {
                return width;
            }
            set {
                width = value;
                // A horizontal axis measures its length by width, so only then is the width passed
                // to the scale.
                if (Horizontal) {
                    Scale.Length = value;
                }
            }
        }

        public int AxWidth { get; internal set; }

        public int Height {
            get {
                return height;
            }
            set {
                // Negative heights are stored as 0, but the unclamped value still goes to
                // Scale.Length: -5 stores 0 and passes -5.
                height = value > 0 ? value : 0;
                if (Vertical) {
                    Scale.Length = value;
                }
            }
        }

        public CCScaleBase Scale { get; private set; }

        /// <summary>
        /// The order of the checks matters: a value set that is a string, int, DateTime or TimeSpan
        /// type gets that scale before IsBool is tested. DateTime and TimeSpan scales also OR unit,
        /// date or time and range flags into Style.Mode; any other type leaves Scale null.
        /// </summary>
        private void SelectScale() {
            if (values is CCAxValueString) {
                Scale = new CCScaleString(Name, values as CCAxValueString);
            } else
                if (values is CCAxValueInt || values is CCAxValueNullableInt) {
                Scale = new CCScaleInt(Name);
            } else
                if (values is CCAxValueDateTime || values is CCAxValueNullableDateTime) {
                Scale = new CCScaleDateTime(Name);
                Style.Mode |= DisplayMode.Unit | DisplayMode.Date | DisplayMode.Range;
            } else
                if (values is CCAxValueTimeSpan || values is CCAxValueNullableTimeSpan) {
                Scale = new CCScaleTimeSpan(Name);
                Style.Mode |= DisplayMode.Unit | DisplayMode.Time | DisplayMode.Range;
            } else
                if (values != null && values.IsBool) {
                Scale = new CCScaleBool(Name);
            } else if (values is CCAxValueDouble || values is CCAxValueNullableDouble) {
                Scale = new CCScaleDouble(Name);
            } else {
                Scale = null;
            }
        }

        public void SetMinMax(CCValues values) {
            // Hidden curves do not widen or narrow the axis range.
            if (!values.Visible)
                return;
            SetMinMax(values.Values);
        }

        internal void SetMinMax(ICCAxValues values) {
            this.values = values;
            // The scale type is fixed by the first value set; later sets of another type reuse the
            // existing scale.
            if (Scale == null) {
                SelectScale();
            }

            // Manual limits from Style take precedence over the data range.
            if (Style.ScaleManual) {
                Scale.SetMinMax(Style.MinValueManual, Style.MaxValueManual);
            } else {
                Scale.SetMinMax(values);
            }
        }

        public void Init() {
            Scale.ReScale();
        }

        public bool Zoom(double start, double end) {
            return Scale.Zoom(start, end);
        }

        public void Scroll(int start) {
            Scale.Scroll(start);
        }

        public bool Pie {
            get { return false; }
        }

        public void Reset() {
            Scale.Reset();
        }

        public void ResetScale() {
            // The casts select the string overload of Scale.SetMinMax, called with both limits
            // null.
            Scale.SetMinMax((string)null, (string)null);
        }

        internal bool Contains(Point location) {
            // In screen coordinates a horizontal axis is a band of height AxWidth below Bottom; a
            // vertical one is a band of width AxWidth left of Left, reaching Height up from
            // Bottom. With Left 50, Bottom 300, Height 200 and AxWidth 30 it covers x 20..50 and y
            // 100..300.
            Rectangle rect;
            if (Horizontal) {
                rect = new Rectangle(Left, Bottom, Width, AxWidth);
            } else {
                rect = new Rectangle(Left - AxWidth, Bottom - Height, AxWidth, Height);
            }
            return rect.Contains(location);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnChanged([CallerMemberName]string propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Style_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnChanged("Style");
        }

        public void ScaleManualConfirm() {
            bScaleManualUnconfirmed = false;
        }

        internal bool bScaleManualUnconfirmed;

        #region IPane

        private IPane pane;
        public IPane Pane {
            get { return pane; }
            set { pane = value; }
        }

        #endregion // IPane

        public CCAxis Clone() {
            // The clone gets a new ID and a fresh Style from the constructor, which
            // UpdateInternalData then replaces.
            CCAxis axis = new CCAxis(Name);
            axis.UpdateInternalData(this);
            return axis;
        }

        private void UpdateInternalData(CCAxis other) {
            Left = other.Left;
            Bottom = other.Bottom;
            height = other.height;
            width = other.width;
            // The copied style is bound to the new axis and needs its own subscription, since it
            // is a separate object.
            Style = other.Style.Clone(this);
            Style.PropertyChanged += Style_PropertyChanged;
            AxWidth = other.AxWidth;
            PureBool = other.PureBool;
            Visible = other.Visible;
            values = other.values;
            // The scale is rebuilt rather than shared; because SelectScale may OR flags into Mode,
            // Mode is copied afterwards to match the source exactly.
            SelectScale();
            Style.Mode = other.Style.Mode;

            // The Horizontal setter writes through Scale, so it is only used once a scale exists.
            if (Scale != null) {
                Horizontal = other.Horizontal;
            }
        }

        public void Update(CCAxis other) {
            other.Style.UpdateOther(Style);
        }
        /// <summary>
        /// Both sizes start at int.MaxValue until a layout sets them.
        /// </summary>
        private int width = int.MaxValue;
        private int height = int.MaxValue;

        public bool Visible {
            get;
            internal set;
        }

        public string Mode {
            get {
                // Maps the scale mode to a display label; modes without a case give an empty
                // string.
                switch (Scale.Mode) {
                    case ScaleMode.Numeric:
                        return "Numerisch";
                    case ScaleMode.DateTime:
                        return "Zeit";
                    case ScaleMode.TimeSpan:
                        return "Datum/Zeit";
                    default:
                        return String.Empty;
                }
            }
        }

        /// <summary>
        /// Turns a value into a pixel span on the pane: from is the selected value's scaled offset
        /// from the axis start, to is the full scaled length, both shifted by Pane.xOff. With
        /// scaled start 0, end 400, selected 150 and xOff 40 it returns from 190, to 440. It
        /// returns false with both at 0 for null input, values the scale cannot convert, or a
        /// selection at or before the start.
        /// </summary>
        public bool DoShowFrom(object showFrom, out int from, out int to) {
            if (showFrom == null) {
                from = to = 0;
                return false;
            }
            double? selected = Scale.GetInternal(showFrom);
            // axDiff and selDiff serve only as checks that the conversions produced values.
            double? axDiff = Scale.MaxValue - Scale.MinValue;
            double? selDiff = selected - Scale.MinValue;
            if (!axDiff.HasValue || !selDiff.HasValue) {
                from = to = 0;
                return false;
            }

            double? start = Scale.DoScaleVal(Scale.MinValue);
            double? selDoScale = Scale.DoScaleVal(selected);
            double? end = Scale.DoScaleVal(Scale.MaxValue);
            double? GesamtSelDiff = end - start;
            double? selEndDiff = selDoScale - start;

            if (GesamtSelDiff == null || selEndDiff == null || selEndDiff <= 0.0) {
                from = to = 0;
                return false;
            }

            if (selEndDiff > GesamtSelDiff) {
                // A selection past the end is clamped one unit short of it: with length 400 it
                // becomes 399.
                selEndDiff = GesamtSelDiff - (int)1;
            }

            from = (int)selEndDiff + Pane.xOff;
            to = (int)GesamtSelDiff + Pane.xOff;
            return true;
        }

        public class Collection : List<CCAxis> {
            public Collection(CCValues.Collection vals) {
                // Axes are kept in order of first appearance; curves of one axis must follow each
                // other.
                AddRange(CheckSorting(vals));
            }

            public Collection(CCValues values) {

                Add(values.Axis);
            }

            public int Length { get { return Count; } }

            public CCAxis this[string name] {
                get { return this.FirstOrDefault(a => a.Name == name); }
            }

            /// <summary>
            /// A run change back to an axis already listed throws: axes A, A, B, A fail on the last
            /// A.
            /// </summary>
            private static List<CCAxis> CheckSorting(CCValues.Collection values) {
                int count = values.Length;
                List<CCAxis> axisList = new List<CCAxis>();

                CCAxis curr = null;
                foreach (CCValues val in values) {
                    if (val.Axis != curr) {
                        curr = val.Axis;

                        if (axisList.IndexOf(curr) >= 0)
                            throw new CCInvalidArgumentException("Achsen-Sortierung ist fehlerhaft");
                        axisList.Add(curr);
                    }
                }
                return axisList;
            }

            /// <summary>
            /// Ignores PureBool axes and returns null if only those exist. The largest ClipRange
            /// among visible non-bool axes is written to every non-bool axis, hidden ones included;
            /// with none visible, Int32.MinValue is written. It returns the first non-bool axis,
            /// or, if that one is vertical, the first visible one whose pane is defaultPane when
            /// there is one.
            /// </summary>
            public CCAxis SetAxisRange(IPane defaultPane) {
                List<CCAxis> calcAxis = this.Where(a => !a.PureBool).ToList();
                CCAxis calc;
                if (calcAxis.Any()) {
                    int range = Int32.MinValue;
                    foreach (CCAxis ax in calcAxis.Where(a => a.Visible)) {
                        if (range < ax.Scale.ClipRange) {
                            range = ax.Scale.ClipRange;
                        }
                    }

                    foreach (CCAxis ax in calcAxis) {
                        ax.Scale.ClipRange = range;
                    }

                    calc = calcAxis[0];
                    if (calc.Vertical) {
                        foreach (CCAxis axis in calcAxis.Where(x => x.Visible)) {
                            if (axis.Pane == defaultPane) {
                                calc = axis;
                                break;
                            }
                        }
                    }
                    return calc;
                }
                return null;
            }
        }
    }
}
