/*
 * Maps axis values to pixel positions along an axis of Length pixels and back, picks the tick
 * spacing, and handles scrolling and zooming for that axis. Subclasses convert their own value
 * type to an internal double and parse and format it; the rest of the code works on those doubles.
 * SetMinMax records the full data range. CalcScaling then chooses bigValue (value units per big
 * tick) and scaleBig (pixels per big tick), snaps and centers the visible window, and derives the
 * scrollable pixel span. DoScale, UnScale, FormatBigValue and FindPosition read that state, while
 * Zoom, Scroll, ScrollTo and Reset move the window and rescale.
 */
namespace Curve {
	#region Using directives

	using System;

	#endregion

	public abstract class CCScaleBase {
		private double? minValue;	// Kleinster anzuzeigender Wert vom Benutzer vorgegeben (Zoom)
		private double? maxValue;	// Größter anzuzeigender Wert vom Benutzer vorgegeben (Zoom)
		/// <summary>
		/// Pixels between two big ticks; DoScaleVal and UnScale use it with bigValue as the scale
		/// factor.
		/// </summary>
		private int scaleBig;
		private int offset;			// (Bildschirm) : Position von X/Y-Achse
		private int screenWidth;	// Anzahl der Pixel die der Bildschirm in X direction enthält
		private double bigValue;	// Großer Teilstrich entspricht Wert in Einheiten von X/Y
		private double? minValueScaled;	// Minimum auf gültige Position eingeschränkt (siehe auch maxRange)
		private double? maxValueScaled;	// Maximum auf gültige Position eingeschränkt (siehe auch minRange)
		private double? maxRange;	// Grösste Differenz (minValue - maxValue) auf dem Bildschirm
		private double? minRange;	// = min Value
		private double? startRange;	// position of 0 value or start position
		private double offsetValue;	// Startposition des Bildschirmausschnitts
		private bool bHorizontal;	// true = horizontal, false = vertical Y-Achse von unten nach oben gezählt
		private int nStep;			// Zwischenvariable für CalcScaling
		/// <summary>
		/// Start value and pixel width of the whole scrollable span, both set by SetMaxRange.
		/// </summary>
		private double rgStart;		// Scroll
		private int rgRange;		// Scroll

		protected string Name;

		/// <summary>
		/// Scrollbar origin and width in value units, set through ClipRange; Scroll, SetValue and
		/// FindPosition measure against them.
		/// </summary>
		private double scrollStart;
		private double scrollRange;

		#region Delegates

		private static int ScreenWidth { get; set; }

		#endregion

		/// <summary>
		/// Read once; the tick density limits in CalcScaling are fractions of this width.
		/// </summary>
		static CCScaleBase() => ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

		#region Constructor

		internal CCScaleBase(string name) {
			scaleBig = 1;
			Length = 1000;
			screenWidth = ScreenWidth;
			Name = name;
		}

		#endregion

		#region Dispatchers

		/// <summary>
		/// Vertical axes count from the opposite end, so the result is mirrored against Length;
		/// null input stays null.
		/// </summary>
		internal double? DoScale(object val) {
			double? value = ValTypeToIntern(val);
			var ret = DoScaleVal(value);
			if (ret != null && !bHorizontal) {
				ret = Length - ret;
			}

			return ret;
		}

		public double? DoScaleVal(double? value) {
			if (value == null) {
				return null;
			}

			// Example: minValueScaled 9.43, bigValue 20 and scaleBig 56 put value 20 at (20 -
			// 9.43) * 56 / 20 ≈ 29.6 pixels.
			return ((value - minValueScaled) * scaleBig) / bigValue;
		}

		public double? UnScale(double pos) => minValueScaled + pos * bigValue / scaleBig;

		public double? GetInternal(object value) => ValTypeToIntern(value);

		public object GetExternal(double value) => ValTypeToExtern(value);

		protected abstract double? ValTypeToIntern(object value);

		protected abstract object ValTypeToExtern(double? value);

		internal void SetMinMax(ICCAxValues values) {
			CheckValueType(values);
			if (values.Valid) {
				SetMinMax(values.MinValue, values.MaxValue);
			}
		}

		protected abstract void CheckValueType(ICCAxValues values);

		/// <summary>
		/// Only widens the stored range: max is kept only if it lies past the current end, and min
		/// only if it lies below startRange. While startRange is null, the ?? fallbacks let any
		/// non-null bound through.
		/// </summary>
		protected void SetMinMax(object minObj, object maxObj) {
			double? max = ValTypeToIntern(maxObj);
			double? min = ValTypeToIntern(minObj);

			if (min > max) {
				max = min + maxRange;
			}

			if (max > (startRange + maxRange ?? double.MinValue)) {
				maxValue = max;
			}

			if (min < (startRange ?? double.MaxValue)) {
				minValue = min;
			}

			if (minValue != null) {
				startRange = minValue.Value;
			}

			if (maxValue != null) {
				maxRange = maxValue.Value - startRange;
			}

			// Store initial min
			minRange = minValue;
		}

		/// <summary>
		/// A null bound drops the stored range and leaves zoom mode; otherwise the visible window
		/// becomes the whole parsed range.
		/// </summary>
		internal void SetMinMax(string min, string max) {
			if (min == null || max == null) {
				Zooming = false;
				startRange = null;
				maxRange = null;
			}
			else {
				SetMinMax(Parse(min), Parse(max));
				minValueScaled = CheckValueRange(startRange);
				maxValueScaled = CheckValueRange(startRange + maxRange);
			}
		}

		internal abstract object Parse(string text);

		#endregion

		public int Length { get; internal set; }

		internal int Offset => offset;

		public int ScaleBig => scaleBig;

		/// <summary>
		/// 10 small ticks once a big tick spans at least 50 pixels, otherwise 5.
		/// </summary>
		public int ScaleSmall => scaleBig / 10 >= 5 ? 10 : 5;

		public double? StartRange => startRange;

		public double? EndRange => startRange + maxRange;

		protected double BigValue => bigValue;

		/// <summary>
		/// offsetValue moves from the window start to the first multiple of bigValue, so n = 0
		/// labels the tick drawn at Offset.
		/// </summary>
		internal string FormatBigValue(int n) => Format(minValueScaled + n * bigValue + offsetValue, true);

		internal bool Zooming { get; private set; }

		#region Formatting

		public string FormatValue(double? value) => Format(value, false);

		protected abstract string Format(double? value, bool round);

		public string FormatStandard(double? value) => value == null ? string.Empty : FormatStandard(value.Value, false);

		protected abstract string FormatStandard(double value, bool round);

		#endregion

		/// <summary>
		/// CalcScaling re-centers the window, so the old start is restored through ScrollStart to
		/// keep the visible position.
		/// </summary>
		internal void ReScale() {
			var range = Range;
			var start = minValueScaled;
			CalcScaling();
			if (range != 0.0) {
				ScrollStart = start;
			}
		}

		#region Scrolling

		public bool Scrollable => minValueScaled > startRange || maxValueScaled < startRange + maxRange;

		/// <summary>
		/// Scrollbar runs 0..1,000,000, and largeChange is the visible share of rgRange. Example:
		/// Length 1000, scaleBig 100, rgRange 4000 gives 250,000, with smallChange 2,500.
		/// </summary>
		public void SetChange(out int largeChange, out int smallChange, out int value) {
			int lChange = (int) (((scaleBig == 0 ? 1.0 : (Length / scaleBig) * scaleBig / (double) rgRange) * 1000000.0));
			largeChange = lChange > 0 ? lChange : 1;
			smallChange = largeChange > 100 ? largeChange / 100 : 1;
			value = SetValue(largeChange, 1000000);
		}

		/// <summary>
		/// largeChange is Length over the pixels outside the view, scaled to maximum: Length 1000,
		/// rgRange 5000, maximum 1000 gives 250.
		/// </summary>
		public void SetChangeWpf(out int largeChange, out int smallChange, out int value, int maximum) {
			int lChange = (int) ((scaleBig <= 0 || rgRange <= 0 ? 1.0 : Length / (rgRange - (double) Length)) * maximum);
			largeChange = lChange > 0 ? lChange : 1;
			smallChange = largeChange > 100 ? largeChange / 100 : 1;
			value = SetValue(0, maximum);
		}

		private int SetValue(int largeChange, int maximum) {
			// Window start as a fraction of scrollRange past scrollStart; a zero scrollRange
			// yields NaN or infinity, which the checks below catch.
			var ret = ((minValueScaled - scrollStart) * maximum) / scrollRange; // maximum is 1.000.000 for WinForms scrolling
			if (ret == null || double.IsNaN(ret.Value)) {
				ret = 0.0;
			}

			// #604 - correct logic error for horizontal axes
			if (!Horizontal) {
				// Vertical scrollbars run the opposite way, so the position is mirrored, leaving
				// room for the thumb.
				ret = maximum - largeChange - ret;
			}

			// #604 - correct double/int casting logic
			if (ret == null || double.IsNaN(ret.Value)) {
				ret = 0.0;
			}
			else if (ret <= 0.0) {
				ret = 0.0;
			}
			else if (ret >= maximum) {
				ret = maximum;
			}
			return (int) ret;
		}

		public bool Horizontal {
			get => bHorizontal;
			internal set => bHorizontal = value;
		}

		#endregion

		#region Scaling

		/// <summary>
		/// A zero-width range falls back to maxValue / 100, then to 1. Example: range 350 and
		/// Length 1000 give order 100, rangeMax rounded up to 400 with n 4, and big 250 pixels.
		/// </summary>
		private void CalcScaling() {
			var range = maxValue - minValue ?? 0.0;
			if (range == 0.0 && maxValue.HasValue) {
				range = maxValue.Value / 100.0;
			}

			if (range == 0.0) {
				range = 1.0;
			}

			double order = GetOrder(range);
			int n = (int) (range / order);
			double rangeMax = n * order;
			if (rangeMax < range) {
				rangeMax += order;
				n++;
			}

			bigValue = order;
			int big = (int) (Length * (double) order / rangeMax);
			// minBig (width / 20) is the larger bound and maxBig (width / 30) the smaller: 96 and
			// 64 on a 1920-pixel screen, halved on vertical axes.
			int minBig = screenWidth / 20;
			int maxBig = screenWidth / 30;
			double sonderwert = rangeMax - range;

			if (this is CCScaleString) {
				minBig = screenWidth / 40;
				maxBig = screenWidth / 30;
			}

			// Bei vertikaler Ausrichtung nur die Hälfte der Anzahl Teilstriche zulassen
			if (!bHorizontal) {
				minBig /= 2;
				maxBig /= 2;
			}

			int what;
			// Bool scales skip the search: one big tick covers 95% of Length.
			if (this is CCScaleBool) {
				big = Length * 95 / 100;
				if (big != 0) {
					bigValue = Length / big;
					scaleBig = big;
				}

				what = 0;
			}
			else if (big < maxBig) {
				what = 1;
				scaleBig = big;
				if (scaleBig <= 1) {
					scaleBig = 10;
				}

				big = scaleBig;
			}
			else {
				what = 2;
			}

			if (what > 0) {
				var factor = 1.0;
				int sonder;

				// GetNextOrder yields 2, 2.5, 2, 2, 2.5, …, so dividing steps 100, 50, 20, 10. In
				// the example, 50 gives big 142, and 20 gives rangeMax 360, n 18 and big 55, which
				// ends the loop.
				while ((what == 1 && big < maxBig && big < Length && big >= scaleBig) ||
				       (what == 2 && big > minBig)) {
					factor = GetNextOrder(order);
					order = what == 1 ? order * factor : order / factor;
					n = (int) (range / order);
					rangeMax = n * order;
					if (rangeMax < range) {
						rangeMax += order;
						n++;
					}

					bigValue = order;
					big = (int) (Length * (double) order / rangeMax);
				}

				// Spreads the unused part of rangeMax over the n ticks so the data fills Length:
				// (1000 * 10 / 350) / 18 = 1, so scaleBig becomes 56.
				if (range > 0.0) {
					sonderwert = rangeMax - range;
					sonder = ((int) (Length * sonderwert / range)) / n;
					big += sonder;
				}

				scaleBig = big <= 1 ? 1 : big;
			}

			// dif is minValue modulo bigValue, and the start is aligned to a multiple at or below
			// minValue: minValue 13 with bigValue 20 gives 0, and then maxValueScaled is 1000 * 20
			// / 56 ≈ 357.1.
			double dif = minValue ?? 0.0;
			dif = dif - Math.Round((minValue ?? 0.0) / bigValue - 0.5) * bigValue;
			if (dif < 0.0) {
				minValueScaled = minValue - (bigValue + dif);
			}
			else if (dif > 0.0) {
				minValueScaled = minValue - dif;
			}
			else {
				minValueScaled = minValue;
			}

			if (big > 0) {
				maxValueScaled = minValueScaled + Length * bigValue / big;
			}
			else {
				maxValueScaled = minValueScaled;
			}

			if (maxValueScaled < minValueScaled) {
				maxValueScaled = minValueScaled;
			}

			// Centering needs the final bigValue and scaleBig, and SetMaxRange needs the centered
			// window.
			CenterRangeOnScreen();
			SetFormat();
			SetMaxRange();
		}

		protected virtual void SetFormat() { }

		/// <summary>
		/// rangeRest is how far the data runs past the window end, and available is the room before
		/// the data. With maxValue 363: rangeRest 5.9 and available 13 give start (13 + 5.9) / 2 ≈
		/// 9.4 and end UnScale(1000) ≈ 366.6.
		/// </summary>
		private void CenterRangeOnScreen() {
			double? rangeRest = maxValue - maxValueScaled;
			double? available = minValue - minValueScaled;
			double? offsetStart;

			// Hilfsrechnung Start
			if (rangeRest > 0.0 && available > rangeRest) {
				offsetStart = (available + rangeRest) / 2.0;
			}
			else if (rangeRest > 0.0) {
				if (available > 0.0) {
					offsetStart = available;
				}
				else {
					offsetStart = 0.0;
				}
			}
			else if (rangeRest <= 0.0 && available >= 0.0) {
				// Window covers the data: one twentieth of the total slack is left ahead of
				// minValue.
				offsetStart = available - (available - rangeRest) / 20.0;
			}
			else {
				offsetStart = 0.0;
			}

			// Hilfsrechnung Ende
			minValueScaled = CheckValueRange(minValueScaled + offsetStart);
			maxValueScaled = CheckValueRange(UnScale(Length));
			ReCalcOffset();
		}

		/// <summary>
		/// Span covers both the stored range and the window; rgRange is its pixel width, and a
		/// null, negative or oversized width becomes int.MaxValue.
		/// </summary>
		private void SetMaxRange() {
			double? max = startRange + maxRange;
			if (max < maxValueScaled) {
				max = maxValueScaled;
			}

			var order = max % bigValue ?? 0.0;
			if (order != 0.0) {
				max = (max / bigValue + 1) * bigValue;
			}

			double? start = startRange;
			if (start > minValueScaled) {
				start = minValueScaled.Value;
			}

			rgStart = start ?? 0.0;
			double? rng = (max - start) * scaleBig / bigValue;
			rgRange = rng.HasValue && rng >= 0.0 && rng < int.MaxValue ? (int) rng.Value : int.MaxValue;
		}

		#endregion

		#region Zooming

		public int ClipRange {
			get => rgRange;
			internal set {
				rgRange = value;
				// Benötigte Bilschirm Pixel für Diagramm mit voller Breite (Length)
				double fullWidth = rgRange * bigValue / bigValue;
				double maxSize;
				if (fullWidth < rgRange) {
					// Bildschirmausschnitt ist größer als das Diagramm, im Bildschirm-
					// ausschnitt das Diagramm zentrieren
					maxSize = bigValue - (rgRange - fullWidth);
				}
				else {
					maxSize = 0.0;
				}

				scrollStart = rgStart - maxSize / 2.0;
				// value is in pixels; bigValue / ScaleBig converts it to value units.
				scrollRange = value * bigValue / ScaleBig;
			}
		}

		public double? MinValue => minValue;

		public double? MaxValue => maxValue;

		public double? ScrollStart {
			get => minValueScaled;
			private set {
				if (value == null) {
					return;
				}

				// Keeps the window width while moving it; outside zoom mode the window is
				// re-centered, in zoom mode only the tick offset is recomputed.
				var scrollRange = Range;
				minValueScaled = CheckValueRange(value);
				maxValueScaled = CheckValueRange(value + scrollRange);
				if (Zooming) {
					ReCalcOffset();
				}
				else {
					CenterRangeOnScreen();
				}
			}
		}

		public double? ScrollRange {
			get => Range;
			private set {
				if (value == null) {
					return;
				}

				maxValueScaled = minValueScaled + value;
			}
		}

		protected virtual double GetOrder(double? range) {
			nStep = -1;
			// Power of ten at or below range, or 0.001 for null, non-positive or infinite input;
			// nStep reset restarts the GetNextOrder cycle.
			return Exp10(range == null || range <= 0 || double.IsInfinity(range.Value)
				? -3
				: (int) Math.Round(Math.Log10(range.Value) - 0.5));
		}

		protected double Exp10(int log) {
			var result = 1.0;
			if (log < 0) {
				// Loops stop early at 0 or infinity for extreme exponents.
				for (; log < 0 && result > 0; log++, result /= 10.0) { }
			}
			else if (log > 0) {
				for (; log > 0 && result < double.PositiveInfinity; log--, result *= 10.0) { }
			}

			return result;
		}

		protected virtual double GetNextOrder(double order) {
			double[] steps = {
				2.0, 2.5, 2.0
			};
			if (nStep < steps.Length - 1) {
				nStep++;
			}
			else {
				nStep = 0;
			}

			return steps[nStep];
		}

		/// <summary>
		/// start and end are pixel positions; returns whether the zoomed window can scroll.
		/// </summary>
		internal bool Zoom(double start, double end) {
			if (end - start <= 0) {
				throw new CCInvalidArgumentException("Zoom-Bereich negativ");
			}

			if (this is CCScaleBool) {
				SetZoomRange(0.0, 1.0);
			}
			else {
				SetZoomRange(UnScale(start), UnScale(end));
			}

			return Scrollable;
		}


		internal void SetZoomRange(double? min, double? max, bool zoom = true) {
			Zooming = zoom;
			minValue = min;
			maxValue = max;
			// Must precede ScrollStart, whose setter reads the new width through Range.
			ScrollRange = max - min;
			ScrollStart = min;
			CalcScaling();
		}

		#endregion

		internal void Scroll(int start) {
			// start is in millionths of scrollRange: 250,000 with scrollRange 400 moves 100 units
			// past scrollStart.
			double newStart = scrollStart + scrollRange * (start / 1000000.0);
			ScrollStart = newStart;
		}

		public bool ScrollTo(object start, object ende, out int range) {
			double? scroll = Range;
			// Read before minValueScaled is overwritten. If the axis is scrollable, range is the
			// requested width as a percentage of the visible width (50 of 200 gives 25); otherwise
			// the axis zooms to the request and range is 100.
			bool scrollable = Scrollable;
			double? scrollStartValue = GetInternal(start);
			minValueScaled = scrollStartValue ?? MinValueScaled;
			var scrollEndValue = GetInternal(ende);

			if (scrollable) {
				double? scrollRange = (scrollEndValue - scrollStartValue) / scroll;
				range = (int) ((scrollRange ?? 1.0) * 100.0);
			}
			else {
				SetZoomRange(scrollStartValue, scrollEndValue);
				range = 100;
			}

			return scrollStartValue != null;
		}

		private void ReCalcOffset() {
			if (minValueScaled == null) {
				return;
			}

			// Distance from the window start up to the next multiple of bigValue: 9.43 gives
			// 10.57, -13 gives 13; Offset is then 29 in the example.
			offsetValue = minValueScaled.Value % bigValue;
			if (offsetValue < 0.0) {
				offsetValue *= -1.0;
			}
			else if (offsetValue > 0.0) {
				offsetValue = bigValue - offsetValue;
			}

			var shift = DoScaleVal(minValueScaled + offsetValue);
			offset = (int) (shift ?? 0.0);
			if (!bHorizontal) {
				offset = Length - offset;
			}
		}

		#region Formatierung

		public string FormatString { get; set; }

		/// <summary>
		/// false means no FormatString is set, so the caller falls back to its own format; text
		/// starting with "{" is a composite format, anything else a double.ToString format.
		/// </summary>
		protected bool FormatExtern(double? value, out string ret) {
			if (value == null) {
				ret = string.Empty;
				return true;
			}

			if (string.IsNullOrEmpty(FormatString)) {
				ret = null;
				return false;
			}

			ret = FormatString.StartsWith("{")
				? string.Format(FormatString, value)
				: value.Value.ToString(FormatString);
			return true;
		}

		internal virtual string MaxRangeString {
			get {
				var max = Format(MaxValueScaled, false);
				var min = Format(MinValueScaled, false);
				return max.Length > min.Length ? max : min;
			}
		}

		#endregion

		protected double? Range => maxValueScaled - minValueScaled;

		public double? MaxRange => maxRange;

		public double? MinRange => minRange;

		public double? MinValueScaled => minValueScaled;

		public double? MaxValueScaled => maxValueScaled;

		protected virtual double? CheckValueRange(double? value) => value;

		/// <summary>
		/// Restores the full range recorded by SetMinMax.
		/// </summary>
		internal void Reset() {
			minValue = startRange;
			maxValue = startRange + maxRange;
			CalcScaling();
		}

		/// <summary>
		/// Index of the data point at or before pixel x, or int.MinValue outside the data bounds or
		/// the scroll span.
		/// </summary>
		internal int FindPosition(double x, ICCAxValues values, bool isAscending) {
			double fmin = UnScale(x) ?? double.NegativeInfinity;
			// X position outside visible range. Answer directly.
			if (fmin > ValTypeToIntern(values.MaxValue) || fmin < ValTypeToIntern(values.MinValue)) {
				return int.MinValue;
			}

			if (fmin >= scrollStart && fmin < scrollStart + scrollRange) {
				if (!isAscending) {
					// Quick range check
					if (fmin < ValTypeToIntern(values.MinValue)) {
						return 0;
					}

					if (fmin > ValTypeToIntern(values.MaxValue)) {
						return values.Length - 1;
					}
					// Linear search

					var prevValue = ValTypeToIntern(values[0]);
					// Unsorted data: the first segment containing the value, in either direction.
					for (var i = 1; i < values.Length; i++) {
						var val = ValTypeToIntern(values[i]);
						if (prevValue <= fmin && fmin <= val) {
							return i;
						}

						if (prevValue >= fmin && fmin >= val) {
							return i;
						}

						prevValue = val;
					}

					return int.MinValue;
				}

				// Binary search
				// Container.Sort will never work for the original data set. it will be sorted based on pixel value.
				// Container.BinarySearchWithComparer(new System.Drawing.PointF(val, 0.0f)); could throw an exception if array is not sorted.

				int l = 0;
				// ReSharper disable once JoinDeclarationAndInitializer
				int u;
				// Binary search moves l only to points below fmin: values 0, 10, 20, 30 with fmin
				// 25 return 2.
				u = values.Length - 1;

				var valL = ValTypeToIntern(values[l]);
				var valU = ValTypeToIntern(values[u]);
				// Past the last value, a bar graph still reports the last bar.
				if (values.BarGraphMode && valU < fmin) {
					return u; // After the last graph value we are still on the last value
				}

				while (u > l + 1) {
					if (valL == fmin) {
						return l;
					}

					var i = (l + u) / 2;

					var valI = ValTypeToIntern(values[i]);
					if (valI < fmin) {
						l = i;
						valL = valI;
					}
					else {
						u = i;
						valU = valI;
					}
				}

				return l;
			}

			return int.MinValue;
		}

		internal virtual int Mode => 0;
	}
}
