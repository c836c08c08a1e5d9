/*
 * Holds the data behind one chart and ties it to the ICurve view passed in: the x positions, the y
 * value series and the y axes derived from them. Adding or removing series clears bAssigned so
 * AssignCurves recomputes pane offsets, and any change to Values discards the cached AxisY
 * collection. A System.Timers timer drives periodic refresh: each tick stops the timer, the update
 * runs on the view through BeginInvoke, and the timer restarts afterwards. Settings go through a
 * property cache, with bLoadSettings letting them load once per update cycle. The remaining
 * methods lay out bars, build cumulated and moving-average series, and look up values at a
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Curve.Helper;
using CurveData;
using CurveData.Helper;
using CurveData.Interface;
using System.Runtime.CompilerServices;
using System.Timers;

namespace Curve {
	/// <summary>
	/// Daten für Kurven
	/// </summary>
	public class CCurveData
	{
		public int LegendItemsWidth 
		{ 
			get{ return Curve.LegendItemsWidth; }
			// Only a real change is forwarded, and OnChanged then receives "LegendItemsWidth" as
			// the caller name.
			set { if (value != LegendItemsWidth) { Curve.LegendItemsWidth = value; OnChanged(); } }
		}

		public void OnChanged([CallerMemberName] string propertyName = "")
		{
			// Change notices go to the x axis and are dropped when there is none.
			AxisX?.OnChanged(propertyName);
		}

		/// <summary>
		/// X-Achse vorhanden und Name gesetzt
		/// </summary>
		public bool Valid
		{
			get { return AxisX != null && !string.IsNullOrEmpty(Name); }
		}

		/// <summary>
		/// Achsen und Positionen sind vorhanden
		/// </summary>
		public bool Filled
		{
			// Requires a non-design instance with an x axis and a name, at least one y axis, and x
			// positions. AssignCurves and DoLoadSettings do nothing until this holds.
			get { return !DesignMode && Valid && AxisY.Any() && Positions != null; }
		}

		/// <summary>
		/// Name der Kurve
		/// </summary>
		public string Name
		{
			get { return Curve.Name; }
		}

		/// <summary>
		/// Hit candidate for CheckClickPosition: i indexes Curve.Values and diff is the score
		/// returned by BarClicked.
		/// </summary>
		class PtData
		{
			public int i, diff;
		}

		/// <summary>
		/// Abspeichern der Einstellungen
		/// </summary>
		bool persistant;

        /// <summary>
        /// Soll der Standard-Pfad für die Einstellungen des Benutzerprofils verwendet werden
        /// </summary>
        bool bUseStandardUserPath;

		/// <summary>
		/// Kurven sind noch nicht aufgeteilt
		/// </summary>
        internal bool bAssigned;

		/// <summary>
		/// X-Werte
		/// </summary>
		CCValues xValues;

        /// <summary>
        /// Y-Werte
        /// </summary>
        public readonly CCValues.Collection Values;

		/// <summary>
		/// Y-Achsen
		/// </summary>
		CCAxis.Collection axisY;

        /// <summary>
        /// Entwurfsmodus
        /// </summary>
        public readonly bool DesignMode;

        /// <summary>
        /// Refresh-Intervall falls keine refresh-Timer-Event vorhanden ist
        /// </summary>
        [System.CLSCompliant(false)]
        public uint RealTimeIntervall = 1000; //[ms] 

        bool realTimeEnabled;
        /// <summary>
        /// Run-time Modus zum setzen der minimalen und maximalen y-Werten
        /// </summary>
        public bool RealTimeEnabled
        {
            get { return realTimeEnabled; }
            // The change is mirrored to the view before observers are notified.
            set { if (value != realTimeEnabled) {  realTimeEnabled = value; Curve.RealTimeEnabled = value; OnChanged(); } }
        }

        /// <summary>
        /// Legt fest, ob Exceptions als MessageBox oder Log.Error angezeigt werden sollen
        /// </summary>
        public bool ShowErrorsAsMessageBox { get; set; } = true;
        public static string sMavPostfix { get; private set; } = " (MW)";
        

        internal readonly ICurve Curve;
        Timer realTimer;
         /// <summary>
         /// Lock object shared by StopRealTimer and the RealTimeMode setter, so that creating and
         /// tearing down the timer do not interleave.
         /// </summary>
         string realTimeLock = "RealTimeLock";

        /// <summary>
        /// Stops, detaches and drops the timer, so the next nonzero RealTimeMode builds a new one.
        /// </summary>
        public void StopRealTimer()
        {
            lock (realTimeLock)
            {
                if (realTimer != null)
                {
                    realTimer.Stop();
                    realTimer.Elapsed -= realTimer_Tick;
                    realTimer = null;
                }
            }
        }

        /// <summary>
        /// 'RefreshData' löst falls ein 'DoUpdateData'-Ereignis vorhanden ist 
        /// periodisiche 'updateDataInterval'-Timerereignisse aus  
        /// </summary>
        private void realTimer_Tick(Object sender, EventArgs e)
        {
            // The interval must be read before Stop, because a disabled timer makes RealTimeMode
            // report 0 and RefreshData would then not restart it. Stopping here keeps ticks from
            // piling up while an update runs.
            uint intervall = RealTimeMode;
            realTimer.Stop();
            RefreshData(intervall);
        }

        /// <summary>
        /// Update der Kurve wird mit dem n-fachen periodischem 'updateDataInterval'-Timerereignis ausgelöst
        /// Falls 'refreshNow' gesetzt ist wird das akt. Timerereignisse nicht abgewartet sondern sofort ein 'refereshData'-Ereignis ausgelöst 
        /// </summary>
        internal void RefreshData(uint intervall = 0)
        {
            try
            {
                // Without an update handler, or with a zero interval, the timer stays stopped and
                // periodic refresh ends.
                if (!RefreshEnabled)
                {
                    return;
                }
                // While the view is not yet created, the update is skipped but the timer is
                // rearmed to try again.
                if (!Curve.IsCreated)
                {
                    if (intervall > 0 && realTimeEnabled)
                        realTimer.Start();
                    return;
                }
                // The update runs on the view through BeginInvoke, and the timer restarts only
                // after the update finishes, so the interval counts from the end of one update.
                // With several DoUpdateData handlers, only the last handler's result decides
                // whether rulers are redrawn.
                Action foo = () =>
                {
                    try
                    {
                        if (DoUpdateData())
                        {
                            Curve.UpdateRulers();
                        }
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                    }
                    if (intervall > 0 && realTimeEnabled)
                        realTimer.Start();
                };
                Curve.BeginInvoke(foo);
            }
            catch { }
        }

		#region Initialisieren

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="design"></param>
        /// <param name="curve"></param>
        public CCurveData(bool design, ICurve curve)
        {	
			// Outside design mode, construction throws unless the entry assembly and this assembly
			// report the same company name in their file version info.
			if(!design)
			{
				Log.CheckErrorLog();

				string companyName = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).CompanyName;
				FileVersionInfo finf1 = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
				if(companyName != finf1.CompanyName)
					throw new Exception();
			}
			DesignMode = design;
			Curve = curve;
			Values = new CCValues.Collection();
            // Any change to the series drops the cached y axes, so AxisY rebuilds them from the
            // current series.
            Values.CollectionChanged += Values_CollectionChanged;
		}

        private void Values_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            axisY = null;
        }

        /// <summary>
        /// Alle Kurven werden entfernt
        /// </summary>
        public void RemoveAll()
		{
			// Series are cleared, every pane is marked unused and the x positions are dropped, so
			// Filled stays false until new positions are set.
			foreach (var v in Values)
				GC.SuppressFinalize(v);
			Values.Clear();

			foreach (var p in Curve.Panes)
				p.IsUsed = false;

			xValues = null;
			bAssigned = false;
		}
		#endregion

        #region Eigenschaften
        public delegate bool UpdateData();
        public event UpdateData DoUpdateData;

        /// <summary>
        /// RefreshData acts only when there is a DoUpdateData handler and RealTimeIntervall is
        /// nonzero.
        /// </summary>
        public bool RefreshEnabled
        {
            get { return DoUpdateData != null && RealTimeIntervall > 0; }
        }      

        /// <summary>
        /// Run-time Modus zum setzen der minimalen und maximalen y-Werten
        /// </summary>
        [System.CLSCompliant(false)]
        public uint RealTimeMode
        {
            get
            {
                // Reports 0 while the timer is missing or stopped, which realTimer_Tick relies on.
                return (realTimer == null || !realTimer.Enabled) ? 0 : (UInt32)realTimer.Interval;
            }
            set
            {
                // Zero only stops the timer and keeps the object, and a later nonzero value
                // restarts it with the new interval.
                if (value == 0)
                {
                    realTimer?.Stop();
                    return;
                }
                lock (realTimeLock )
                {
                    if (realTimer == null)
                    {
                        realTimer = new Timer(value);
                        realTimer.Elapsed += new ElapsedEventHandler(realTimer_Tick);
                    }
                    realTimer.Interval = value;
                    realTimer.Start();
                }
            }
        }

		/// <summary>
		/// Muß die nächste Kurve aus den Settings geladen werden
		/// </summary>
        bool bLoadSettings = true;

		#endregion

        #region Y-Kurven

        /// <summary>
        /// Anzeige-Modus auf 'klein' stellen
        /// </summary>
        public bool SmallScale
        {
            set
            {
                if (AxisX != null)
                    AxisX.Style.SmallScale = value;
                foreach (CCAxis a in AxisY)
                    a.Style.SmallScale = value;
            }
        }

        /// <summary>
        /// X-Werte
        /// </summary>
        public CCValues Positions
        {
            get { return xValues; }
            set
            {
                // The new positions' axis becomes visible and pane offsets must be recomputed. The
                // setter expects a non-null value.
                xValues = value;
                xValues.Axis.Visible = true;
                bAssigned = false;
            }
        }

        /// <summary>
        /// X-Achse
        /// </summary>
        public CCAxis AxisX
        {
            get { return Positions?.Axis;  }
        }

        /// <summary>
        /// Y-Achsen
        /// </summary>
        public CCAxis.Collection AxisY
        {
            get
            {
                // Built lazily from Values and cached until Values changes.
                if (axisY == null)
                    axisY = new CCAxis.Collection(Values);
                return axisY;
            }
        }
        #endregion

        #region Kurven

        /// <summary>
        /// Neue Kurve hinzufügen
        /// </summary>
        /// <param name="yValue"></param>
        /// <returns></returns>
        public void AddValue(CCValues yValue)
        {
            // Bar graph mode is refused for every series added here.
            if (yValue.BarGraphMode)
                throw new Exception(@"Der BarGraphMode darf nur für int-Werte auf der x-Achse gesetzt werden!");

            // A boolean series that shares its axis with another series gets its own cloned axis,
            // named after the series count. With two series already present, the new axis is named
            // @BOOL2.
            if (yValue.IsBool && Values.Any(v => v != yValue && v.Axis == yValue.Axis))
            {
                yValue.AxisClone();
                yValue.Axis.Name = @"@BOOL" + Values.Length;
            }

            Values.Add(yValue);
            bAssigned = false;
        }

        /// <summary>
        /// Werte entfernen
        /// </summary>
        /// <param name="v"></param>
        public void RemoveValue(CCValues v)
        {
            Values.Remove(v);

            // Removing a boolean series frees the pane its axis occupied.
            if (v.IsBool)
                v.Axis.Pane.IsUsed = false;

            bAssigned = false;
        }

        global::Curve.Helper.CCurvePropertyCache GetPropertyCache()
        {
            // With PersistenceBuffer set, the CCurvePropertyCacheT variant is used instead of the
            // plain cache.
            if (PersistenceBuffer == null)
                return new global::Curve.Helper.CCurvePropertyCache(this);
            else
                return new global::Curve.Helper.CCurvePropertyCacheT(this);
        }

    
		#endregion

		#region Gespeicherte Einstellungen

        /// <summary>
		/// Muß die nächste Kurve aus den Settings geladen werden
		/// </summary>
        public bool Persistence 
        { 
            get { return persistant; } 
        }

        /// <summary>
        /// Soll der Standard-Pfad für die Einstellungen des Benutzerprofils verwendet werden
        /// </summary>
        public bool UseStandardUserPath 
        { 
            get { return bUseStandardUserPath; }
            set { bUseStandardUserPath = value; }
        }

        /// <summary>
        /// Liefert bzw. setzt ob die Konfigurationseinstellungen des Benutzers gespeichert werden
        /// </summary>
        public bool SetPersistence(bool value, Action endUpdateFoo = null)
        {
            // Turning persistence on outside design mode first checks that the axis names are
            // unique, as saving requires. On a clash, persistence is switched off and the
            // exception text names the duplicate.
            if (!DesignMode & value)
            {
                using (var cache = GetPropertyCache())
                {
                    string str = string.Empty;
                    if (!cache.NamesUnique(ref str))
                    {
                        persistant = false;
                        throw new CCInvalidArgumentException(@"'" + str + @"': die Namen der Achsen müssen beim Speichern eindeutig sein");
                    }
                }
            }
            // Only a change rearms loading. Switching on raises LoadSettings and then finishes the
            // update with endUpdateFoo, or with EndUpdate when none is given. The return value
            // tells whether the state changed.
            if (persistant != value)
            {
                persistant = value;
                bLoadSettings = true;
                if (value)
                {
                    LoadSettings();
                    if (endUpdateFoo != null) endUpdateFoo();
                    else EndUpdate();
                }
                return true;
            }
            return false;
        }

        public string PersistenceBuffer { get; set; }

        public delegate void DataFunction();

        public event DataFunction SaveSettings;
        public event DataFunction LoadSettings;

        public bool DoLoadSettings()
        {
            // One-shot gate: the flag is cleared before the other checks, so even a refused load
            // waits for the next EndUpdate or persistence change.
            if (!bLoadSettings) return false;
            bLoadSettings = false;

            if (DesignMode || !Persistence || !Filled) return false;

            using (var cache = GetPropertyCache())
                cache.Read(ShowErrorsAsMessageBox);

            // Colours are checked again after loading, so series still without colours receive
            // defaults.
            AssignDefaultColours();
            return true;
        }

        internal void ClearSettings()
        {
            // Stored settings are deleted before persistence is switched off.
            GetPropertyCache().Delete();
            SetPersistence(false, null);
        }

        public void DoSaveSettings()
        {
            if (DesignMode || !Persistence)
                return;

            try
            {
                // Save errors are swallowed so they do not reach the caller.
                using(var cache = GetPropertyCache())
                        cache.Write();
            }
            catch { }
        }

		#endregion

		#region Farben setzen

		/// <summary>
		/// Farben falls keine gefunden worden sind setzen 
		/// </summary>
		public void AssignDefaultColours()
		{
			// Defaults are assigned when every series is black, or when each series matches its
			// default colour by index except possibly the last, which is still black. Example:
			// with three series in default colours 0 and 1 and a black third, the third gets
			// default colour 2. A custom colour on any series keeps all colours as they are.
			bool bAssignDefaults = true;
			// assign default colours?
			if(!Values.All(v => v.Style.Colour == CColor.Black))
			{	// nope, we have them or at least our first one...
				for(int i=0 ; i < Values.Count && bAssignDefaults ; i++)
					if(CColor.DefaultColor(i) != Values[i].Style.Colour)
						bAssignDefaults = i== Values.Count-1 && Values[i].Style.Colour == CColor.Black; 
			}
			
			if (bAssignDefaults)
			{	// assign default colours
				int i =0;
				foreach(CCValues val in Values.ToList())
				{
					CCurveProperty style = val.Style;
					style.Colour = style.DotColour = CColor.DefaultColor(i++);
				}
			}
		}

		#endregion

        #region Cumulierte Balken
        /// <summary>
        /// Aufsummierte Balken aus non-cumulated-Data
        /// </summary>
        internal void ResetCumulatedValues()
		{	
			// Settings are saved before the cumulated series are rebuilt.
			SaveSettings();

			// Sum series from the previous run are removed first so they are not summed again.
			foreach (CCValues val in Values.Where(x => x.Cumulation).ToList())
				RemoveValue(val);

			foreach (CCAxis a in AxisY)
			{
				CCValues data = null;
                int i = 0;
                // For each y axis, the first visible BarCumulative series is copied and the rest
                // are added to the copy. i counts the added ones, so a sum series is created only
                // when at least two series share the axis.
                foreach (CCValues v in Values)
					if(v.Style.BarCumulative && v.Visible && v.Axis == a)
					{
						if(data == null)
                            data = v.Copy("## cumulated data ##");
                        else
                        {
                            data.AddValues(v);
                            i++;
                        }
					}

                if (data != null && i > 0)
                {
                    data.DisplayName = data.Name;
                    // The sum is drawn as a plain bar and marked Cumulation. That mark excludes it
                    // from position lookups and lets the next run remove it.
                    data.Style.Line = LineStyle.Bar;
                    data.Style.BarCumulative = false;
                    data.Cumulation = true;
                    data.Reset();
                    Curve.AddY(data);
                }
			}
		}
        #endregion

        #region  MW01

        public  CCValues AddMovingAverage(CCValues values, int winLen, string postfix)
        {
            // Returns null for an empty source series or when the view refuses the new series.
            if (values.Values.InternValues.Length <= 0)
                return null;
            CCValues mwValue = values.Copy(postfix, winLen);
            if (!Curve.AddY(mwValue))
                return null;
            return mwValue;
        }

        internal static bool IsMovingAverage(string name)
        {
            // Moving-average series are recognised only by their name suffix.
            return name.EndsWith(sMavPostfix);
        }

        #endregion

        #region Aktualisierung
        /// <summary>
        /// Beginn der Aktualisierung einer Kurve
        /// </summary>
        public void BeginUpdate()
		{	
		}

        /// <summary>
        /// Ende der Aktualisierung einer Kurve
        /// </summary>
        public void EndUpdate()
		{
			// First panes are assigned, then cumulated bars are rebuilt (which saves settings
			// first), and only then is the next DoLoadSettings call allowed to load again.
			AssignCurves();
			ResetCumulatedValues();
			bLoadSettings = true;
		}

        /// <summary>
        /// Kurven im Canvas aufteilen 
        /// </summary>
        public void AssignCurves()
        {
            // Runs once per change of the series. Each pane gets the x axis, the axis of the last
            // series on it and the number of series on it, or null and 0 when it holds none.
            if (Filled && !bAssigned)
            {
                foreach (IPane p in Curve.Panes)
                {
                    CCAxis axis = null; int n = 0;
                    foreach (CCValues val in Values)
                    {
                        if (val.Axis.Pane == p)
                        {
                            axis = val.Axis;
                            n++;
                        }
                    }
                    p.SetOffsets(AxisX, axis, n);
                }
                bAssigned = true;
            }
        }

        public bool ShowManuScaleWarning { get; private set; }

        /// <summary>
        /// Wertebereich generieren/ aktualisieren
        /// </summary>
        public void RefreshCurveData(int curveDots)
        {
            ShowManuScaleWarning = false;
			if (AxisX != null)
			{
				CCAxis cAxis = AxisX;
				if (cAxis.Style.ScaleManual)
				{
					CCScaleBase scale = cAxis.Scale;
					double? low = scale.MinValueScaled, high = scale.MaxValueScaled;
					// Warns when the manual x window lies entirely outside the data range, for
					// example data from 0 to 100 and a window from 150 to 200. A null bound
					// compares false and gives no warning.
					ShowManuScaleWarning = high < scale.MinValue || low > scale.MaxValue;
				}
			}
		}


        /// <summary>
        /// Cumulated bars are rebuilt first so the sum series are reset along with the others, and
        /// every series is visible again at the end.
        /// </summary>
        public void Reset(int curveWidth)
        {
            RefreshCurveData(curveWidth);
            ResetCumulatedValues();

            if (AxisX != null)
				AxisX.ResetScale();

            foreach (CCAxis a in AxisY)
                a.ResetScale();

            Positions?.Reset();

            foreach (CCValues v in Values)
                v.Reset();

            if (AxisX != null)
                AxisX.Reset();

            foreach (CCAxis a in AxisY)
                a.Reset();

            foreach (CCValues val in Values)
                val.Visible = true;
        }

        public void GetInitData(int curveWidth)
        {
            RefreshCurveData(curveWidth);
			// LoadSettings is raised before the scales are computed from the data.
			LoadSettings();

            if (Positions != null)
            {
				CCValues p = Positions;
				p.Axis.ResetScale();
				p.Axis.SetMinMax(p);
				p.Axis.Reset();
				// Assigning ClipRange to itself re-runs its setter after SetMinMax and Reset have
				// set new limits.
				p.Axis.Scale.ClipRange = p.Axis.Scale.ClipRange;
            }

			foreach (CCAxis a in AxisY)
				a.ResetScale();

			// Only visible series widen their axis limits.
			foreach (CCValues val in Values.Where(y => y.Visible)) 
			{
				val.Axis.SetMinMax(val);
				val.Axis.Reset();
                val.Axis.Scale.ClipRange = val.Axis.Scale.ClipRange;
            } 

			SetPureBool();
        }
        #endregion

        #region Balken

        public void SetPureBool()
        {
            // An axis counts as pure boolean unless some non-boolean series uses it. Boolean
            // series write their display name into the axis unit.
            foreach (CCAxis a in AxisY)
                a.PureBool = true;
            foreach (CCValues val in Values)
                if (!val.IsBool)
                    val.Axis.PureBool = false;
                else
                    val.Axis.Style.Unit = val.DisplayName;
        }

		/// <summary>
		/// Balken nebeneinander zeichnen
		/// </summary>
		public void OrderBars(IPane pane)
		{
			// Slots are numbered across all y axes in AxisY order, and only visible side-by-side
			// bars get one. Every side-by-side bar, hidden or not, then gets the total as
			// OrderMax, at least 1. Example: three visible side-by-side series get orders 0, 1 and
			// 2 and OrderMax 3.
			int n = 0;
			foreach (CCAxis a in this.AxisY)
			{
				foreach (CCValues val in Values)
					if (val.Axis == a && val.Visible && val.Style.BarSideBySide)
						val.Order = n++;
			}

			foreach (CCAxis a in AxisY)
			{
				foreach (CCValues val in Values)
					if (val.Axis == a && val.Style.BarSideBySide)
						val.OrderMax = Math.Max(1, n);
			}
		}
		#endregion

        #region Feature abfragen

        /// <summary>
		/// Scalierten Positions Zeiger 
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public double ScalePos(double pos)
		{
			return AxisX.Scale.UnScale(pos).Value;
		}

		/// <summary>
		/// Index der Position in 'Positions' zurückgeben 
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		internal int FindPosition(double x)
		{
			return Positions == null ? -1 : Positions.FindPosition(x);
		}
		/// <summary>
		/// Timer- oder Maus-Wert auf x- und y-Kurve
		/// (initialisieren)
		/// </summary>
		/// <param name="value">Wert</param>
		/// <param name="names">Bezeichnungen</param>
		/// <param name="values">Werte</param>
        /// <param name="colours">Farben</param>
        /// <param name="useAsIndex">Wert wird als 'index' verstanden</param>
		/// <returns>Ergebnis ist gültig</returns>
		public bool GetValuesAtPosition(double? value, out string[] names, out double?[] values, out CColor[] colours, bool useAsIndex = false)
		{
			names = null; values = null; colours = null;
			if (Positions == null)
				return false;
			int xn; double xpos;

			// In index mode, value is an index into Positions: its scaled x gives the position,
			// and value is replaced by that point's internal x value. A null value becomes index
			// -1. Otherwise the value is scaled to a position and the index is looked up from it.
			if (useAsIndex)
			{
				xn = (int)(value ?? -1);
				double? xVal = Positions.Scale(xn);
				if (xVal == null)
					return false;
				xpos = xVal.Value;
				value = AxisX.Scale.GetInternal(Positions[xn]);
			}
			else
			{
				var val = AxisX.Scale.DoScaleVal(value);
				if (val == null)
					return false;
				xpos = val.Value;
				xn = FindPosition(xpos);
			}
			if (xn < 0 || xn >= Positions.Length)
				return false;

			return GetValuesAtPosition(value, xn, xpos, out names, out values, out colours);
		}

        /// <summary>
        /// Timer- oder Maus-Wert bestimmte x-Position und y-Kurve
        /// (initialisieren)
        /// </summary>
        /// <param name="value">Wert</param>
        /// <param name="xn">X - Index</param>
        /// <param name="pos">X - Position</param>
        /// <param name="names">Bezeichnungen</param>
        /// <param name="values">Werte</param>
        /// <param name="colours">Farben</param>
        /// <returns>Ergebnis ist gültig</returns>
        internal bool GetValuesAtPosition(double? value, int xn, double pos, out string[] names, out double?[] values, out CColor[] colours)
        {
            List<string> lstNames = new List<string>();
            List<double?> lstValues = new List<double?>();
            List<CColor> lstColours = new List<CColor>();

			// Entry 0 is always the x axis with its value shown in white, and series entries
			// follow in Values order.
			lstNames.Add(AxisX.Name);
			lstValues.Add(value);
			lstColours.Add(CColor.White);

			foreach (CCValues val in Values)
			{
				// Hidden, invalid and cumulated series are left out. If the lookup throws, the
				// name has already been added but no value or colour, so names can be longer than
				// values; FormatValues trims names to match.
				if(val.Visible && val.Valid && !val.Cumulation)
				{
					string name = val.DisplayName;

					lstNames.Add(name);
					try
					{
						double? value2 = val.GetValueAtPosition(xn, pos, Positions);
						lstValues.Add(value2);
						CColor cl;
						// Values below LoLimit or above HiLimit take the limit colours. A null
						// value compares false and keeps the normal colour.
						if (value2 < val.LoLimit.Value)
							cl = val.Style.LoLimitColour;
						else if(value2 > val.HiLimit.Value)
							cl = val.Style.HiLimitColour;
                        else 
							cl = val.Style.Colour;
						lstColours.Add(cl);
					}
					catch{}
				}
			}

			names = lstNames.ToArray();
			values = lstValues.ToArray();
			colours = lstColours.ToArray();
			return true;
		}

        /// <summary>
        /// Timer- oder Maus-Werte auf x- und y-Kurve
        /// (konvertieren und als string formatieren)
        /// </summary>
        /// <param name="values"></param>
        /// <param name="names"></param>
        /// <param name="valStrings"></param>
        public void FormatValues(double?[] values, ref string[] names, out string[] valStrings, bool diff)
		{
			int i = 0;
            ArrayList valStringArray = new ArrayList();
			// Entry 0 is the x value, and each visible, valid series then takes the next entry
			// until values runs out.
			valStringArray.Add(AxisX.Scale.FormatStandard(values[i++]));
			foreach (CCValues val in Values)
			{
				if(val.Visible && val.Valid && i < values.Length)
				{
					valStringArray.Add(val.Axis.Scale.FormatStandard(values[i++]));
				}
			}
			valStrings = (string[])valStringArray.ToArray(typeof(string));
			// Names are cut to the number of formatted strings so GetRulerTooltip can pair them
			// one to one.
			if (names.Length > valStrings.Length)
			{
				string[] nn = new string[valStrings.Length];
				for(int k = 0 ; k < nn.Length; k++)
					nn[k] = names[k];
				names = nn;
			}
		}

		/// <summary>
		/// xScroll,yScroll aktivieren
		/// </summary>
		/// <param name="bHideAll"></param>
		/// <param name="bhScroll"></param>
		/// <param name="bvScroll"></param>
		public void CheckScrollable(bool bHideAll, out bool bhScroll, out bool bvScroll)
		{
			bhScroll = false; bvScroll = false;

			if (Curve.AxisX == null || bHideAll)
				return;

			if(Curve.AxisX.Scale.Scrollable) 
				bhScroll = true;

            // Vertical scrolling needs a scrollable non-boolean axis on a visible pane.
            if (Curve.AxisY.Any(a => !a.PureBool && a.Pane.Visible && a.Scale.Scrollable))
                bvScroll = true;

        }

		/// <summary>
		/// Infotext in der Tooltip der Zeitlinie
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public string GetRulerTooltip(double? position, bool useAsIndex = false)
		{
			string[] names;
			double?[] values;
			string[] valStrings;
			CColor[] cols;
			string lxstr = string.Empty;

			// Each pair becomes a new line holding the name, a colon and the value. On failure or
			// a count mismatch the result is empty.
			if (this.GetValuesAtPosition(position, out names, out values, out cols, useAsIndex))
			{
				FormatValues(values, ref names, out valStrings, false);
				if (names.Length == valStrings.Length)
				{
					for (int i = 0; i < names.Length; i++)
					{
						lxstr += "\n" + names[i] + ": ";
						lxstr += valStrings[i];
					}
				}
			}
			return lxstr;
		}

		/// <summary>
		/// Kurvendaten sind nahe der angeklickten Stelle vorhanden
		/// </summary>
		/// <param name="x">x-Koordinate</param>
		/// <param name="y">y-Koordinate</param>
		/// <param name="xn">n-te x-Koordinate</param>
		/// <returns>Ergebnis ist gültig</returns>
		public CCValues CheckClickPosition(IPane pane, int x, int y, out int xn)
		{
			// The pixel x is turned into an index into the positions, and outside them there is no
			// hit.
			xn = 0;
			xn = FindPosition(x);
			if (xn < 0 || xn >= Curve.Positions.Length)
				return null;

			int n = 0;
			List<PtData> ptd = new List<PtData>();
			
            CCValuesBar vb = new CCValuesBar();
			foreach (CCValues val in Curve.Values)
			{
				if(val.Visible && val.Valid && val.Axis.Pane == pane)
				{
					PtData ptData = new PtData();					
					ptData.i = n;
                    ptData.diff = vb.BarClicked(val, xn, x, y, Curve.Positions);					
                    ptd.Add(ptData);
				}
				// n counts every series, not only the checked ones, so ptData.i stays a valid
				// index into Curve.Values.
				n++;
			}
			// int.MaxValue from BarClicked marks a miss, and among the hits the highest score
			// wins.
			ptd = ptd.Where(p => p.diff != int.MaxValue).OrderByDescending(p => p.diff).ToList();
			return ptd.Count == 0 ? null : Curve.Values[ptd[0].i];
		}

		#endregion

		/// <summary>
		/// Zoom toggeln
		/// </summary>
		public void ToggleZoom()
		{
			Curve.AllowZoom = !Curve.AllowZoom;
			// Leaving zoom resets the view and then restores each series' visibility from before.
			// Series not known before the reset stay visible.
			if(!Curve.AllowZoom)
			{	// Abgwählte Kurven Ausblenden 
				Dictionary<CCValues, bool> s = new Dictionary<CCValues,bool>();
                foreach(CCValues val in Curve.Values)
                    s[val] = val.Visible;                
                Curve.Reset();
                foreach (CCValues val in Curve.Values)
                    val.Visible = !s.ContainsKey(val) || s[val];
            }
		}

  
    }
}
