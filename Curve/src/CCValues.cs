/*
 * Holds one data series of a chart, tied to a value axis: a typed value container (int, double,
 * bool, string, date, time span and their nullable forms) built by the constructors or the
 * SetValues overloads, plus selection, formatting, moving-average and hit-testing logic around it.
 * Every public constructor first runs the axis constructor, which numbers the instance, creates
 * its style and subscribes to axis changes. SetAxis then stores the container, registers the curve
 * on its axis and widens the axis range. Style, axis, name and visibility changes are re-raised as
 * PropertyChanged, and drawing code queries scaled positions, formatted values and hit distances,
 * with a second curve supplying pixel x positions. The nested Collection keeps curves of one axis
 * next to each other.
 */
using CurveData.Interface;
using System;
namespace Curve
{
    using Helper;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// Die Klasse CCValues repräsentiert eine Kurvenart
    /// </summary>
    public class CCValues : IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// </summary>
        /// <param name="axe">Achsenobjekt</param>
        private CCValues(object vals, CCAxis axe)
            : this(axe)
        {
            // This check runs only after the chained axis constructor has finished, so the
            // instance is already numbered and subscribed to the axis when a null array is
            // rejected.
            if (vals == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
        }

        /// <summary>
        /// Counter shared by all instances; each new curve increments it, so IDs start at 1 and
        /// grow by one per construction.
        /// </summary>
        static int id;

        public readonly int ID;

        public object Tag;

        public bool Selectable;
        /// <summary>
        /// Static, so it is shared by every curve in every pane; it marks that a selection change
        /// is already being spread to sibling curves, so nested setter calls do not spread it
        /// again.
        /// </summary>
        static bool SelectionChanging;
        /// <summary>
        /// -1 means no point is selected; any other value lies in 0..Length-1.
        /// </summary>
        int selectedIndex = -1;

        /// <summary>
        /// Cache for IsAscending; null means not yet computed, and NewValuesAssigned clears it
        /// whenever the data is replaced.
        /// </summary>
        bool? ascending;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// </summary>
        /// <param name="axe">Achsenobjekt</param>
        public CCValues(CCAxis axe)
        {
            // Assigns the incremented counter to both the static and this instance, e.g. the third
            // curve created gets ID 3.
            ID = id = id + 1;
            if (axis != null)
            {
                axis.PropertyChanged -= new PropertyChangedEventHandler(Axis_Changed);
            }
            axis = axe;
            if (axe == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            // The style is created after the axis is known; its private setter subscribes
            // Style_Changed so style edits surface as PropertyChanged "Style".
            Style = new CCurveProperty(this);
            axis.PropertyChanged += new PropertyChangedEventHandler(Axis_Changed);
        }
        /// <summary>
        /// Moving-average window length in points; averaging is applied only when it is above 1 and
        /// a source curve is set.
        /// </summary>
        int showMovingAverage;

        /// <summary>
        /// Both events use AdditionalInfoEventArgs; SelectionChanged is raised with the new index
        /// and a null value.
        /// </summary>
        public event EventHandler<AdditionalInfoEventArgs> GetAdditionalInfo, SelectionChanged;

        public event EventHandler<TooltipEventArgs> GetTooltipText;

        public event EventHandler<IconEventArgs> GetIcon;

        public event EventHandler<BarColourEventArgs> GetBarColour;

        public event EventHandler<AddLegendEventArgs> GetAddLegendInfo;

        public event EventHandler<AdditionalInfoEventArgs> DoubleClick;

        /// <summary>
        /// Gibt an, ob die Werte dieser Kurve aufsteigend sind
        /// </summary>
        internal bool IsAscending
        {
            get
            {
                // Once computed, the result is kept until new values are assigned. With an empty
                // curve the cache stays null, the getter returns false and the check is repeated
                // on the next call.
                if (!ascending.HasValue)
                {
                    // Compares the exact runtime type, so an instance of CCScaleTime is treated as
                    // ascending without looking at its values.
                    if (GetType() == typeof(CCScaleTime))
                    {
                        ascending = true;
                    }
                    else if (values.Length > 0)
                    {
                        double? v1 = Axis.Scale.GetInternal(Values[0]);
                        bool up = true;
                        for (int i = 1; i < values.Length; i++)
                        {
                            double? v2 = Axis.Scale.GetInternal(Values[i]);
                            // A null v1 takes the next value. Pairs where either internal value
                            // is null are skipped, and v1 otherwise only advances on non-null
                            // pairs. Equal neighbours count as ascending.
                            // Example: 1, null, 3, 2 gives false at 3 > 2.
                            v1 = v1 ?? v2;
                            if (v1 != null && v2 != null)
                            {
                                if (v1 > v2)
                                {
                                    up = false;
                                    break;
                                }
                                v1 = v2;
                            }
                        }
                        ascending = up;
                    }
                }
                // A null cache, which only remains for an empty curve, reads as not ascending.
                return ascending == true;
            }
        }

        /// <summary>
        /// Auf true setzen, wenn an jeder Position ein Balken angezeigt werden soll.
        /// </summary>
        public bool BarGraphMode { get { return values.BarGraphMode; } set { values.BarGraphMode = value; } }

        public bool HasTooltipEvent { get { return GetTooltipText != null; } }

        /// <summary>
        /// Returns null when no handler is attached or when the handler throws; otherwise whatever
        /// the handler left in args.Tooltip.
        /// </summary>
        public object OnGetTooltipEvent(TooltipEventArgs args)
        {
            if (!HasTooltipEvent)
            {
                return null;
            }
			try
			{
				GetTooltipText(this, args);
				return args.Tooltip;
			}
			catch { return null; }
        }

        /// <summary>
        /// Starts from the style's dot icons; if a GetIcon handler exists, whatever it leaves in
        /// args.Icons for point i replaces them. Exceptions from the handler are not caught here.
        /// </summary>
        internal object GetIconList(int i)
        {
            object icons = Style.DotIcons;
            if (GetIcon != null)
            {
                IconEventArgs args = new IconEventArgs(this, i);
                GetIcon(this, args);
                icons = args.Icons;
            }
            return icons;
        }

        /// <summary>
        /// Gibt den aktuell selektierten Kurvenpunkt an, -1 wenn keiner selektiert ist.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Values outside -1..Length-1 are ignored without notice, so an empty curve only
                // accepts -1.
                if (value < -1 || value >= Length)
                {
                    return;
                }
                if (value != selectedIndex)
                {
                    selectedIndex = value;
                    // SelectionChanged fires for this curve before the change is spread to the
                    // others.
                    if (SelectionChanged != null)
                    {
                        AdditionalInfoEventArgs e = new AdditionalInfoEventArgs(SelectedIndex, null);
                        SelectionChanged(this, e);
                    }
                    // Only the outermost setter spreads the selection; the calls it makes on
                    // sibling curves see the flag set and stop after raising their own
                    // SelectionChanged.
                    if (!SelectionChanging)
                    {
                        try
                        {
                            SelectionChanging = true;
                            // Uses this curve's BarCumulative: with curves A and B on axis X and C
                            // on axis Y, selecting point 3 in a cumulative A sets B to 3 and C to
                            // -1; without cumulation every other curve is cleared to -1.
                            var cumulative = Style.BarCumulative;
                            foreach (var v in Axis.Pane.Curve.Values)
                            {
                                if (v != this)
                                {
                                    v.SelectedIndex = cumulative && v.Axis == Axis ? SelectedIndex : -1;
                                }
                            }
                            // The curve region is invalidated once, after all sibling curves have
                            // been updated.
                            Axis.Pane.Curve.InvalidateCurveRegion(Invalid.Curve);
                        }
                        finally
                        {
                            // Reset in finally so a throwing SelectionChanged handler cannot leave
                            // propagation disabled for every curve.
                            SelectionChanging = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Anzahl Punkte der Kurve
        /// </summary>
        public int Length
        {
            get
            {
                // Returns 0 while no value container has been assigned.
                if (values != null)
                {
                    return values.Length;
                }
                return 0;
            }
        }
        /// <summary>
        /// Horizontale Achse, Zuordnung xWerte zu yWerte
        /// </summary>
        public CCAxis AxisX
        {
            get
            {
                // The horizontal axis belongs to the pane's curve object, not to this series.
                return Axis.Pane.Curve.AxisX;
            }
        }
        internal int OrderMax { get; set; }
        internal int Order { get; set; }
        public bool Cumulation { get; internal set; }
        ICCAxValues values;
        internal ICCAxValues Values
        {
            get { return values; }
        }

        public object this[int n] { get { return Values[n]; } }
        CCAxis axis;
        /// <summary>
        /// Achsenobjekt der Kurve
        /// </summary>
        public CCAxis Axis
        {
            get
            {
                // Before a container exists the axis passed to the constructor is used; afterwards
                // the container's axis is authoritative, which can differ after AxisClone or
                // Clone.
                if (values == null)
                {
                    return axis;
                }
                return values.Axis;
            }
        }
        /// <summary>Interne Methode</summary>
        internal void AxisClone()
        {
            // After the container switches its axis, this curve subscribes to the axis it now
            // holds and recomputes that axis's min and max from the values.
            values.AxisClone();
            values.Axis.PropertyChanged += new PropertyChangedEventHandler(Axis_Changed);
            values.Axis.SetMinMax(Values);
        }
        CCurveProperty style;
        public CCurveProperty Style
        {
            get { return style; }
            // Every assignment subscribes Style_Changed on the new style, which is how Clone's
            // replacement style also reports changes.
            private set
            {
                style = value;
                style.Changed += Style_Changed;
            }
        }

        private void Style_Changed(object sender, PropertyChangedEventArgs e)
        {
            OnChanged("Style");
        }
        /// <summary>
        /// Ereignisbehandler des AxisChanged-Events.
        /// </summary>
        private void Axis_Changed(object sender, PropertyChangedEventArgs e)
        {
            OnChanged("Axis");
        }
        private void SetAxis(ICCAxValues values)
        {
            // The container must be stored first, because the Axis getter reads the axis from it
            // on the following lines.
            this.values = values;

            axis = Axis;
            // Registers this curve on its axis and widens the axis range to the new values.
            Axis.LastRegisteredCurve = this;
            Axis.SetMinMax(values);
            // Curves start invisible (field default), so the first SetAxis makes the curve visible
            // and raises VisibleChanged and PropertyChanged.
            Visible = true;
        }

        /// <summary>
        /// Setzt die Werte der Kurve.
        /// </summary>
        /// <param name="vals">Kurvenwerte als Array</param>
        public void SetValues(int[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                // A typed container is created only when none exists; on the first call the array
                // therefore goes both into the new container and into the SetValues call below.
                SetAxis(new CCAxValueInt(axis, vals));
            }
            // An existing container is kept whatever its element type; if its SetValues reports
            // false the curve is emptied rather than left with old data.
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }

        /// <summary>
        /// Must follow every data replacement: it drops the selection, releases the static
        /// propagation flag and invalidates the IsAscending cache.
        /// </summary>
        private void NewValuesAssigned()
        {
            // If a point was selected this raises SelectionChanged and clears the selection on the
            // other curves of the pane as well.
            SelectedIndex = -1;
            SelectionChanging = false;
            ascending = null;
        }

        /// <summary>
        /// Setzt eine String-Reihe an die Kurve.
        /// </summary>
        /// <param name="vals">Werte</param>
        public void SetValues(string[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueString(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }
        /// <summary>
        /// Setzt eine Datumsreihe an die Kurve.
        /// </summary>
        /// <param name="vals">Werte</param>
        public void SetValues(DateTime[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueDateTime(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }
        /// <summary>
        /// Setzt eine Zeitspannenreihe an die Kurve.
        /// </summary>
        /// <param name="vals">Werte</param>
        public void SetValues(TimeSpan[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueTimeSpan(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }
        /// <summary>
        /// Setzt eine Doubletsreihe an die Kurve.
        /// </summary>
        /// <param name="vals">Werte</param>
        public void SetValues(double[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueDouble(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }
        /// <summary>
        /// Setzt eine Bool-Reihe an die Kurve.
        /// </summary>
        /// <param name="vals">Werte</param>
        public void SetValues(bool[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueBool(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            // Boolean data switches the line style to Bool unless the style is already Bar or
            // Bool.
            if (Style.Line != LineStyle.Bar && Style.Line != LineStyle.Bool)
            {
                Style.Line = LineStyle.Bool;
            }
            NewValuesAssigned();
        }


        #region nullable
        public void SetValues(int?[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueNullableInt(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }
        public void SetValues(double?[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueNullableDouble(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            NewValuesAssigned();
        }
        public void SetValues(bool?[] vals)
        {
            if (axis == null)
            {
                throw new CCInvalidArgumentException("CCValues-Konstruktor akzeptiert keine null Argumente");
            }
            if (values == null)
            {
                SetAxis(new CCAxValueNullableBool(axis, vals));
            }
            if (!values.SetValues(vals))
            {
                values.Clear();
            }
            if (Style.Line != LineStyle.Bar && Style.Line != LineStyle.Bool)
            {
                Style.Line = LineStyle.Bool;
            }
            NewValuesAssigned();
        }

        #endregion
        public void ClearValues()
        {
            // Without a container a one-element double container (a single 0.0) is created so
            // there is something to clear; the curve then holds double data.
            if (values == null)
            {
                //convert to double
                SetAxis(new CCAxValueDouble(axis, new double[1]));
            }
            values.Clear();
            NewValuesAssigned();
        }
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// Initialisiert die Gerade mit Ganzzahlenwerten
        /// </summary>
        /// <param name="vals">Kurvenwerte als Array</param>
        /// <param name="axe">Achsenobjekt</param>
        public CCValues(int[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            // The private constructor has already rejected a null array; SetAxis wraps the values
            // in a typed container and updates the axis range.
            SetAxis(new CCAxValueInt(axe, vals));
        }

        public CCValues(int?[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueNullableInt(axe, vals));
        }
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// Initialisiert die Gerade mit Datumswerten
        /// </summary>
        /// <param name="vals">Kurvenwerte als Array</param>
        /// <param name="axe">Achsenobjekt</param>
        public CCValues(DateTime[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueDateTime(axe, vals));
        }

        public CCValues(DateTime?[] vals, CCAxis axe)
             : this((object)vals, axe)
        {
            SetAxis(new CCAxValueNullableDateTime(axe, vals));
        }
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// Initialisiert die Gerade mit Zeitspannenwerten
        /// </summary>
        /// <param name="vals">Kurvenwerte als Array</param>
        /// <param name="axe">Achsenobjekt</param>
        public CCValues(TimeSpan[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueTimeSpan(axe, vals));
        }

        public CCValues(TimeSpan?[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueNullableTimeSpan(axe, vals));
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// Initialisiert die Gerade mit Werten vom Typ double.
        /// </summary>
        /// <param name="vals">Kurvenwerte als Array</param>
        /// <param name="axe">Achsenobjekt</param>
        public CCValues(double[] vals, CCAxis axe, bool isBool = false)
            : this((object)vals, axe)
        {
            // The container is assigned before IsBool because the IsBool setter writes to it and
            // would fail on a null container; SetAxis then registers it.
            values = new CCAxValueDouble(axe, vals);
            IsBool = isBool;
            SetAxis(values);
        }

        public CCValues(double?[] vals, CCAxis axe, bool isBool = false)
            : this((object)vals, axe)
        {
            values = new CCAxValueNullableDouble(axe, vals);
            IsBool = isBool;
            SetAxis(values);
        }


        public CCValues(bool[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueBool(axe, vals));
            // Same style rule as the bool SetValues overload: anything but Bar or Bool becomes
            // Bool.
            if (Style.Line != LineStyle.Bar && Style.Line != LineStyle.Bool)
            {
                Style.Line = LineStyle.Bool;
            }
        }

        public CCValues(bool?[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueNullableBool(axe, vals));
            if (Style.Line != LineStyle.Bar && Style.Line != LineStyle.Bool)
            {
                Style.Line = LineStyle.Bool;
            }
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CCValues"/>-Klasse.
        /// Initialisiert die Gerade mit String-Werten.
        /// </summary>
        /// <param name="vals">Kurvenwerte als Array</param>
        /// <param name="axe">Achsenobjekt</param>
        public CCValues(string[] vals, CCAxis axe)
            : this((object)vals, axe)
        {
            SetAxis(new CCAxValueString(axe, vals));
        }
        /// <summary>
        /// Erstellt eine Kopie der Instanz.
        /// Bei Aufruf dieser Methode wird eine neu Achse für die Kurve erstellt.
        /// </summary>
        /// <returns>Neue Instanz der Kurve.</returns>
        public CCValues Clone()
        {
            // Clones the axis first, so the copy gets its own axis and does not alter the
            // original's range.
            return Clone(Axis.Clone());
        }
        /// <summary>
        /// Erstellt eine Kopie der Instanz.
        /// <param name="ax">Zu verwendende Achse.</param>
        /// </summary>
        /// <returns>Neue Instanz der Kurve.</returns>
        public CCValues Clone(CCAxis ax)
        {
            // The container is cloned onto the given axis; the object overload of the constructor
            // is used, so the new curve has no container until SetAxis below.
            var v = values.Clone(ax);
            CCValues nv = new CCValues(v, v.Axis);
            nv.name = name;
            nv.DisplayName = DisplayName;
            nv.SetAxis(v);
            nv.ShowMovingAverage = ShowMovingAverage;
            // Replaces the default style the constructor created with a copy tied to the new
            // curve.
            nv.Style = Style.Clone(nv);
            // Delegate fields are copied, so both curves call the same handlers; later
            // subscriptions on one do not reach the other. GetIcon, SelectionChanged and
            // DoubleClick are not copied, nor are Selectable and Tag.
            nv.GetAdditionalInfo = GetAdditionalInfo;
            nv.GetBarColour = GetBarColour;
            nv.GetAddLegendInfo = GetAddLegendInfo;
            nv.GetTooltipText = GetTooltipText;
            nv.Visible = Visible;
            nv.Cumulation = Cumulation;
            // The window is assigned a second time after the source is copied; the first
            // assignment had no source, while this one makes the setter recompute the average from
            // the source's data.
            nv.movingAverageSource = movingAverageSource;
            nv.ShowMovingAverage = ShowMovingAverage;
            return nv;
        }

        /// <summary>
        /// Takes over axis, style, display name, visibility and window length from the other curve;
        /// the values themselves are not touched.
        /// </summary>
        public void Update(CCValues other)
        {
            Axis.Update(other.Axis);
            Style.Update(other.Style, true);
            DisplayName = other.DisplayName;
            Visible = other.Visible;
            ShowMovingAverage = other.ShowMovingAverage;
        }
        internal CCValues Copy(string postfix)
        {
            // The copy shares this curve's axis; its name gets the given postfix while its display
            // name gets the fixed moving-average postfix, and it keeps a fresh default style.
            var v = values.Clone(Axis);
            CCValues nv =
                new CCValues(v, v.Axis)
                { name = name + postfix, DisplayName = DisplayName + CCurveData.sMavPostfix };
            nv.SetAxis(v);
            nv.GetAddLegendInfo = GetAddLegendInfo;
            return nv;
        }
        public CCValues Copy(string postfix, int winLen)
        {
            var nv = Copy(postfix);
            // Setting the source before the window lets the ShowMovingAverage setter fill the copy
            // with averaged source data, e.g. winLen 5 smooths over five points.
            nv.movingAverageSource = this;
            nv.ShowMovingAverage = winLen;
            return nv;
        }

        public double? Scale(int nValue)
        {
            // Returns the position produced by the axis scale for the value at nValue, or null
            // when the scale yields none.
            return Axis.Scale.DoScale(Values[nValue]);
        }
		public string FormatLast()
		{
			if (Values == null)
			{
                return string.Empty;
            }
            // For an empty container this passes -1, which Format turns into an empty string.
            return Format(Values.Length - 1, true);
		}
		public string FormatLegendItem()
		{
			// Shows the selected point when selection is enabled and active, otherwise the last
			// point.
			if (Selectable && SelectedIndex >= 0)
			{
				return Format(SelectedIndex);
			}
			return FormatLast();
		}
        public string Format(int nValue)
        {
            return Format(nValue, true);
        }
        public string Format(int nValue, bool unit)
        {
            // Out-of-range indices and a missing container give an empty string instead of
            // throwing.
            if ((Values == null) || (nValue < 0) || (nValue >= Values.Length))
            {
                return string.Empty;
            }
            object o = Values[nValue];
            // A GetAdditionalInfo handler replaces the standard text entirely; its Info is
            // returned as is.
            if (GetAdditionalInfo != null)
            {
                try
                {
                    AdditionalInfoEventArgs e = new AdditionalInfoEventArgs(nValue, o);
                    GetAdditionalInfo?.Invoke(this, e);
                    return e.Info;
                }
                catch (Exception ex)
                {
                    // A throwing handler is logged and the value is then formatted the standard
                    // way.
                    Log.Error(ex);
                }
            }
            if (o == null)
                return string.Empty;

            double? v = Axis.Scale.GetInternal(o);
            // The value is converted to the scale's internal number, formatted by the scale and,
            // when unit is true, followed by a space and the axis unit.
            return Axis.Scale.FormatValue(v) + (unit ? " " + Axis.Style.Unit : string.Empty);
        }
        public int FindPosition(double x)
        {
            // The ascending flag lets the scale choose its search over the values.
            return Axis.Scale.FindPosition(x, Values, IsAscending);
        }
        /// <summary>
        /// Gibt den Namen der Kurve an.
        /// </summary>
        public string Name
        {
            get
            {
                // Without an explicit name the axis name is used.
                if (name == null)
                {
                    return Axis.Name;
                }
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnChanged(nameof(Name));
                }
            }
        }
        string name;
        string nameDisplay;
        public string DisplayName
        {
            get
            {
                // A null or empty display name falls back to Name, and so possibly to the axis
                // name.
                if (!string.IsNullOrEmpty(nameDisplay))
                {
                    return nameDisplay;
                }
                return Name;
            }
            set
            {
                if (nameDisplay != value)
                {
                    nameDisplay = value;
                    OnChanged(nameof(DisplayName));
                }
            }
        }
        /// <summary>
        /// Ist true wenn die Kurve angezeigt werden soll.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    // VisibleChanged is raised before the general PropertyChanged.
                    VisibleChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Visible)));
                    OnChanged(nameof(Visible));
                }
            }
        }

        public bool Valid { get { return values != null && values.Valid; } }
        bool visible;
        /// <summary>
        /// Liefert den Index des ersten sichtbaren Kurventpunkts.
        /// </summary>
        public int FirstVisiblePoint
        {
            get
            {
                int res;
                // Scans for the first index with a scaled position; it stops at the last index
                // even if that is also unscaled, and returns 0 for an empty curve.
                int max = this.Values.Length - 1;
                for (res = 0; res < max && Scale(res) == null; res++)
                    ;
                return res;
            }
        }

        public event PropertyChangedEventHandler VisibleChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // CallerMemberName supplies the calling property's name when no name is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal bool FindValid(ref int n, int diff)
        {
            // Walks n in steps of diff until a valid value is found, leaving n on it; e.g. n 5,
            // diff -1, with 5 and 4 invalid ends at n 3 and returns true. Leaving the range
            // returns false.
            while (n >= 0 && n < Values.Length)
            {
                if (!IsValueInvalid(n))
                {
                    return true;
                }
                n = n + diff;
            }
            return false;
        }

        public bool IsValueInvalid(int i)
        {
            return !Values.IsValid(i);
        }

        public bool OnDoubleClick(object location, int x)
        {
            // Returns true whenever a handler is attached, even if it threw; the exception is only
            // logged.
            if (DoubleClick != null)
            {
                AdditionalInfoEventArgs e = new AdditionalInfoEventArgs(x);
                e.Location = location;
                try
                {
                    DoubleClick(this, e);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return true;
            }
            return false;
        }

        public bool OnClick(int x)
        {
            if (!Selectable)
            {
                return false;
            }
            // Clicking a new point selects it and clicking the selected point again clears the
            // selection, e.g. 4 then 4 gives -1. Non-selectable curves report false.
            if (SelectedIndex == -1 || x != SelectedIndex)
            {
                SelectedIndex = x;
            }
            else
            {
                SelectedIndex = -1;
            }
            return true;
        }

        public CCLimit HiLimit { get { return Style.HiLimit; } }

        public CCLimit LoLimit { get { return Style.LoLimit; } }

        public void Reset()
        {
            if (Values != null)
            {
                Values.Reset();
                // After resetting the container the axis range is recomputed from it.
                Axis.SetMinMax(Values);
            }
        }

        public bool IsBarColourClbkSet { get { return GetBarColour != null; } }

        public void OnGetBarColour(BarColourEventArgs args)
        {
            if (IsBarColourClbkSet)
            {
                try
                {
                    GetBarColour(this, args);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// One shared list instance is returned to every caller that gets no legend entries.
        /// </summary>
        static List<CLegendItemInfo> Empty = new List<CLegendItemInfo>();

        public List<CLegendItemInfo> AddLegendInfos()
        {
            if (GetAddLegendInfo != null)
            {
                AddLegendEventArgs args = new AddLegendEventArgs();
                try
                {
                    GetAddLegendInfo(this, args);
                    return args.Infos;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            // Also returned when the handler throws.
            return Empty;
        }

        /// <summary>
        /// Smooths the values in place with a centred window of ShowMovingAverage points. Example,
        /// window 3 over 10, 20, 30, 40: the window starts as [10, 10], then the points become
        /// 13.33, 20, 30 and 36.67.
        /// </summary>
        public void CalculateMovingAverage()
        {
            CCScaleBase scale = Axis.Scale;
            List<double> window = new List<double>();
            Array v = Values.InternValues;
            double? x = scale.GetInternal(v.GetValue(0));
            // Pads the window's left half with the first value (null counts as 0) so early points
            // are averaged over a full-size window.
            for (int i = 0; i < ShowMovingAverage / 2; i++)
            {
                window.Add(x ?? 0);
            }
            // Adds the first half-window of real values, guarded against curves shorter than that.
            for (int i = 0; i < ShowMovingAverage / 2 && i < v.Length; i++)
            {
                x = scale.GetInternal(v.GetValue(i));
                window.Add(x ?? 0);
            }
            double avg = window.Sum() / window.Count;
            // j runs half a window ahead of i, so every value read has not yet been overwritten by
            // the in-place writes.
            for (int i = 0, j = ShowMovingAverage / 2; i < v.Length; i++, j++)
            {
                if (j < v.Length)
                {

                    x = scale.GetInternal(v.GetValue(j));
                    // A null value is replaced by the current window mean; past the end of the
                    // data the last read value is repeated.
                    avg = x ?? (window.Sum() / window.Count);
                }
                // Keeps the window at ShowMovingAverage entries; for an odd length it grows to
                // full size on the first step.
                if (window.Count == ShowMovingAverage)
                {
                    window.RemoveAt(0);
                }
                window.Add(avg);
                double moving = window.Sum() / window.Count;
                // The mean is converted back with the scale's GetExternal before being stored at
                // i.
                v.SetValue(scale.GetExternal(moving), i);
            }
        }

        public int ShowMovingAverage
        {
            get
            {
                return showMovingAverage;
            }
            set
            {
                if (ShowMovingAverage != value)
                {
                    showMovingAverage = value;
                    OnChanged(nameof(ShowMovingAverage));
                }
                // Runs even when the value did not change, so reassigning the same length
                // recomputes from the source's current data; the curve's own values are first
                // replaced by a copy of the source's.
                if (ShowMovingAverage > 1 && HasMovingAverageSource)
                {
                    values.InternValues = movingAverageSource.values.InternValuesClone();
                    CalculateMovingAverage();
                }
            }
        }

        internal CCValues movingAverageSource;
        public bool HasMovingAverageSource => movingAverageSource != null;
        public bool IsBool
        {
            get { return values?.IsBool ?? false; }
            // Writes to the container, so it fails before a container exists.
            internal set { values.IsBool = value; }
        }
        public bool IsDouble { get { return values?.IsDouble ?? false; } }
        /// <summary>
        /// True for boolean data drawn only as icons, without line.
        /// </summary>
        internal bool IsBoolIcon { get { return IsBool && Style.Line == LineStyle.None && Style.Dot == DotStyle.Icon; } }

        public bool IsMovingAverage => CCurveData.IsMovingAverage(Name);

        internal void AddValues(CCValues other)
        {
            // Curves of different length are ignored without notice.
            if (Values.Length != other.Values.Length)
            {
                return;
            }
            values.Add(other.values);
        }

        public int CompareTo(object obj)
        {
            CCValues other = obj as CCValues;
            if (other == null)
                return -1;

            // Acts as an equality test rather than an ordering: 0 when name, display name, axis
            // name, window, style and cumulation match, 1 otherwise, and -1 for anything that is
            // not a curve.
            if (other.Name != Name || other.DisplayName != DisplayName || other.Axis.Name != Axis.Name || other.ShowMovingAverage != ShowMovingAverage
                || other.Style != Style || other.Cumulation != Cumulation)
            {
                return 1;
            }
            return 0;
        }
        #region Find
        /// <summary>
        /// Testet, ob die Kurve bei einem Punkt schneidet.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="maxDiff"></param>
        /// <returns>Abstand in Pixel, int.MaxValue wenn kein Kurvenpunkt im Abstand von max. maxDiff Pixel schneidet</returns>
        public int CurveIntersectsWith(ref int n, Point location, CCValues positions, int maxDiff)
        {
            // The result is a pixel distance to the segment around point n, at most maxDiff;
            // int.MaxValue means no hit.
            if (!Valid)
                return int.MaxValue;
            double diff;
            int x = location.X;
            double? y1 = null;
            double? x1 = null;
            // n is searched backwards and n1 forwards to the nearest valid points; n may be
            // changed for the caller.
            int n1 = n + 1;
            if (!FindValid(ref n, -1))
            {
                return int.MaxValue;
            }
            // Boolean icons are hit-tested at a single point, so no right neighbour is needed.
            if (!IsBoolIcon)
            {
                if (!FindValid(ref n1, 1))
                {
                    return int.MaxValue;
                }
                // y comes from this curve's scale, while x pixels come from the positions curve.
                y1 = Scale(n1);
                x1 = positions.Scale(n1);
                if (x1 == null || y1 == null)
                {
                    return int.MaxValue;
                }
            }
            double? y = Scale(n);
            double? x0 = positions.Scale(n);
            int y0 = location.Y;
            if (!((x0 != null) && (y != null)))
            {
                return int.MaxValue;
            }

            double fx = (double)x0;
            // Missing right-neighbour values become 0; they are only read in branches that have
            // them set.
            double fx1 = x1 ?? 0;
            double fy = (double)y;
            double fy1 = y1 ?? 0;
            bool exact = true;
            // In the branches that set y0 to 0, diff already holds a distance; in the others diff
            // holds a y pixel and the final step measures y0 against it.
            switch (Style.Line)
            {
                case LineStyle.Linear:
                case LineStyle.Polynom:
                    //X-Werte an beiden Endpunkte gleich?
                    if (fx == fx1)
                    {
                        exact = false;
                        // A vertical segment cannot be evaluated as y over x, so it is tested like
                        // separate points, with exact false.
                        goto case LineStyle.None;
                    }
                    //Schnittpunkt am nähester Punkt mit der Gerade ist norminal Ablesung * Faktor (bestimmt durch den Neigung der Gerade)
                    //Faktor = DeltaY-Abstand in Pixel(y1-y)/DeltaX-Pixelabstand(x1-x)
                    //Intersektion = y(searched)+Abstand(yloc-y)*Faktor
                    diff = fy + ((x - fx) * (fy1 - fy) / (fx1 - fx)) - y0;
                    // Vertical distance from the location to the line at x. Example: points (0,0)
                    // and (10,20), location (5,12): line y at 5 is 10, so diff is 2.
                    if (diff < 0)
                    {
                        diff = -diff;
                    }

                    // Set when a horizontal distance or the distance to the start point beats the
                    // vertical one. In the example y0 12 lies between 0 and 20, the line reaches y
                    // 12 at x 6, so diff becomes 1.
                    bool isClose = false;
                    //Vorhandensein eines Schnittpunktes im Bereich der Kurve
                    if ((((y0 >= fy) && (y0 < fy1)) || ((y0 >= fy1) && (y0 < fy))))
                    {
                        //Y-Werte an beiden Endpunkte gleich?
                        if (fy1 != fy)
                        {
                            //Schnittpunkt am nähester Punkt mit der Gerade ist norminal Ablesung * Faktor (bestimmt durch den Neigung der Gerade)
                            //Faktor = DeltaX-Pixelabstand(x1-x)/DeltaY-Abstand in Pixel(y1-y)
                            //Intersektion = x(searched)+Abstand(xloc-x)*Faktor
                            double diff1 = fx + ((y0 - fy) * (fx1 - fx) / (fy1 - fy)) - x;
                            if (diff1 < 0)
                            {
                                diff1 = -diff1;
                            }
                            if (diff1 < diff)
                            {
                                diff = diff1;
                                isClose = true;
                            }
                        }
                    }

                    // Near the start point the straight-line distance is used when it is below
                    // maxDiff.
                    double xdiff = Math.Abs((x - fx));
                    double ydiff = Math.Abs((y0 - fy));

                    if (!isClose && (xdiff < maxDiff) && (ydiff < maxDiff))
                    {
                        double pth = Math.Sqrt((Math.Pow(xdiff, 2)) + (Math.Pow(ydiff, 2)));
                        if (pth < maxDiff)
                        {
                            diff = pth;
                            isClose = true;
                        }
                    }

                    if (!isClose)
                    {
                        // Without a close match, a location left or right of the segment is
                        // rejected with int.MaxValue.
                        if ((x < fx) || (x > fx1))
                        {
                            diff = 2147483647;
                        }
                    }
                    // Zeroing y0 makes the final step return diff itself.
                    y0 = 0;
                    break;

                case LineStyle.Bar:
                    {
                        // Distance to the bar top at n, and, if y0 lies within the vertical step
                        // (widened by maxDiff), horizontal distance to the step at x1. Example:
                        // tops 50 and 80, maxDiff 5, location (103,60), x1 100 gives 3.
                        double a = Math.Abs((y0 - fy));
                        double b = 2147483647;
                        // Orders the two y values so fy is the smaller; diff serves as the swap
                        // temporary.
                        if (fy1 < fy)
                        {
                            diff = fy1;
                            fy1 = fy;
                            fy = diff;
                        }
                        if (((fy - maxDiff) <= y0) && (y0 <= (fy1 + maxDiff)))
                        {
                            b = Math.Abs((x - fx1));
                        }
                        diff = Math.Min(b, a);
                        y0 = 0;
                        break;
                    }
                case LineStyle.FilledBar:
                case LineStyle.FilledBar3D:
                    // Filled bars are never hit by this test.
                    return int.MaxValue;
                case LineStyle.None:
                    if (IsBoolIcon)
                    {
                        // Boolean icons are drawn midway between the scaled false and true
                        // positions, so that y is the target.
                        double yPos = ((Axis.Scale.DoScale(false) + Axis.Scale.DoScale(true)) / 2) ?? 0;
                        fy = yPos;
                        fy1 = yPos;
                        if (Math.Abs(fy - y0) > maxDiff)
                        {
                            return int.MaxValue;
                        }
                        if ((Math.Abs((fx - x)) > maxDiff) && exact)
                        {
                            return int.MaxValue;
                        }
                        // diff holds the icon's y, so the result is the vertical distance from it.
                        diff = fy;
                    }
                    else
                    {
                        // Manhattan distances to both neighbouring points; when exact, a location
                        // further than maxDiff from both is a miss.
                        double d1 = Math.Abs((fx - x)) + Math.Abs((fy - y0));
                        double d2 = Math.Abs((fx1 - x)) + Math.Abs((fy1 - y0));
                        if ((d1 > maxDiff) && (d2 > maxDiff) && exact)
                        {
                            return int.MaxValue;
                        }
                        diff = (d1 < d2) ? fy : fy1;
                        // When the right point is strictly nearer, the caller's n is moved to it.
                        if (d1 > d2)
                        {
                            n = n1;
                        }
                        // For a vertical segment a location between its two ends counts as a
                        // direct hit with distance 0.
                        if ((!exact && IsInBetween(fy, y0, fy1)))
                        {
                            diff = y0;
                        }
                    }
                    break;
                case LineStyle.Bool:
                    // Any location between two valid points of a Bool-style curve counts as
                    // distance 0.
                    diff = y0;
                    break;
                default:
                    throw new CCInvalidArgumentException("Nicht unterstützte Linienart");
            }
            // Takes the absolute gap between diff and y0; results above maxDiff, including the
            // int.MaxValue sentinel, become int.MaxValue.
            int res = (int)((diff > y0) ? (diff - y0) : (y0 - diff));
            return res <= maxDiff ? res : int.MaxValue;
        }

        /// <summary>
        /// Inclusive range test that accepts the bounds in either order.
        /// </summary>
        static bool IsInBetween(double y1, double y, double y2)
        {
            if (y2 < y1)
            {
                double tmp = y2;
                y2 = y1;
                y1 = tmp;
            }
            return y1 <= y && y <= y2;
        }
        /// <summary>
        /// Liefert den Wert an bestimmter Position auf der Kurve
        /// </summary>
        /// <param name="n">Horizontale Position auf der Kurve</param>
        /// <param name="x">Vertikale Position auf der Kurve</param>
        /// <returns></returns>
        public double? GetValueAtPosition(int n, double x, CCValues positions)
        {
            if (!Valid)
            {
                return null;
            }
            // In bar graph mode both ends start at n itself, giving a step value; otherwise the
            // segment runs to the next point.
            int n1 = n + (positions.BarGraphMode ? 0 : 1);
            double? posX0;
            double? posX1;
            if (!FindValid(ref n1, 1) || !FindValid(ref n, -1))
            {
                return null;
            }
            posX0 = positions.Scale(n);
            posX1 = positions.Scale(n1);
            // For a curve that is not ascending and runs leftwards here, the second point is taken
            // from before n instead.
            if (!IsAscending && posX0 > posX1)
            {
                n1 = n - 1;
                if (!FindValid(ref n1, -1))
                {
                    return null;
                }
                posX1 = positions.Scale(n1);
            }
            double? val0 = Axis.Scale.GetInternal(Values[n]);
            double? val1 = Axis.Scale.GetInternal(Values[n1]);

            if (val0 == null || val1 == null || posX0 == null || posX1 == null)
            {
                return null;
            }
            CVisible viz = CVisible.Make(positions);
            viz.Invisible(n);
            // A true result for n1 from this visibility check makes the position yield no value.
            if (viz.Invisible(n1))//internal error
            {
                return null;
            }

            switch (Style.Line)
            {
                case LineStyle.Linear:
                case LineStyle.Polynom:
                    // Linear styles clamp to the end values outside the segment.
                    if (posX1 == posX0 || x < posX0)
                    {
                        return val0;
                    }
                    if (x > posX1)
                    {
                        return val1;
                    }
                    // Linear interpolation: posX 100 and 200 with values 10 and 30 give 20 at x
                    // 150.
                    return val0 + (x - posX0) * (val1 - val0) / (posX1 - posX0);

                case LineStyle.None:
                case LineStyle.Bar:
                case LineStyle.FilledBar:
                case LineStyle.FilledBar3D:
                case LineStyle.Bool:
                    // Point and bar styles hold the left value across the whole step.
                    return val0;

                default:
                    throw new CCInvalidArgumentException("Nicht unterstützte Linienart");
            }
        }
        #endregion Find
        /// <summary>
        /// Observable list of curves that keeps curves sharing an axis next to each other.
        /// </summary>
        [Serializable]
        public class Collection : ObservableCollection<CCValues>
        {
            internal Collection() { }
            public Collection(CCValues[] vals)
                : this()
            {
                // Sorting by axis ID first groups the array's curves by axis in axis creation
                // order.
                foreach (CCValues v in SortAxis(vals))
                {
                    Add(v);
                }
            }

            public new void Add(CCValues v)
            {
                // A new curve is inserted right after the last curve on the same axis, e.g. adding
                // A3 to [A1, A2, B1] gives [A1, A2, A3, B1]; curves on a new axis are appended.
                // This method hides the base Add, so calls through a base-type reference bypass
                // it.
                CCValues last = this.LastOrDefault(o => o.Axis == v.Axis);
                int index = IndexOf(last);
                if (last == null)
                {
                    base.Add(v);
                }
                else
                {
                    Insert(index + 1, v);
                }
            }
            public CCValues this[string name]
            {
                get
                {
                    // Looks up by display name, not Name; returns the first match or null.
                    return this.FirstOrDefault(v => v.DisplayName == name);
                }
            }
            public int Length { get { return Count; } }

            static IEnumerable<CCValues> SortAxis(CCValues[] list)
            {
                return list.OrderBy(v => v.Axis.ID).ToArray();
            }

            public bool HasVisibleCurves(IPane pane)
            {
                bool visible = false;
                if (this.Any())
                {
                    foreach (CCAxis a in this.Where(v => v.Axis.Pane == pane).Select(v => v.Axis).Distinct())
                    {
                        // Side effect: each axis in the pane becomes visible exactly when one of
                        // its curves is visible; the result tells whether any axis ended up
                        // visible.
                        a.Visible = this.Any(v => v.Visible && v.Axis == a);
                        visible |= a.Visible;
                    }
                }
                return visible;
            }
        }
    }
}
