/*
 * Holds one curve's drawing style: colours, line and dot style, widths, limits and bar options. It
 * reports each change through the Changed event, naming the property that changed. Setters notify
 * only on a real change. Nested colour and limit objects are changed in place, and their own
 * events are forwarded under the owning property's name. Update copies settings from another
 * instance inside a BeginUpdate/EndUpdate bracket, so listeners get at most one notification, and
 * Clone builds a copy without raising events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using CurveData;
using CurveData.Helper;
using Curve.Helper;

namespace Curve {
	public class CCurveProperty {
		private CColor colour;
		/// <summary>
		/// While highlighted, returns the colour's HighLight variant instead of the base colour.
		/// </summary>
		public CColor CurrentColour => HighLight ? Colour.HighLight : Colour;
		/// <summary>
		/// The setter passes the value to the existing colour object's Update instead of
		/// reassigning the field, so the handler attached in the constructor stays on that object
		/// and the change arrives through Colour_PropertyChanged.
		/// </summary>
		public CColor Colour { get { return colour; } set { Colour.Update(value); } }
		private LineStyle line;
		/// <summary>
		/// CallerMemberName makes OnChanged report "Line"; assigning an equal value raises nothing.
		/// </summary>
		public LineStyle Line { get { return line; } set { var old = line; line = value; if( old != value ) OnChanged(); } }
		private DotStyle dot;
		public DotStyle Dot { get { return dot; } set { var old = dot; dot = value; if( old != value ) OnChanged(); } }
		public object DotIcons { get; set; }
		private int diameter;
		public int Diameter { get { return diameter; } set { var old = diameter; diameter = value; if( old != value ) OnChanged(); } }
		private int width;
		/// <summary>
		/// The highlighted width is four times the normal width, capped at 8: width 1 gives 4, and
		/// width 3 gives 12, capped to 8.
		/// </summary>
		public int CurrentLineWidth => HighLight ? Math.Min(8, 4 * width) : width;
		public int LineWidth { get { return width; } set { var old = width; width = value; if( old != value ) OnChanged(); } }
		private TimeSpan gapSpan;
		public TimeSpan GapSpan { get { return gapSpan; } set { var old = gapSpan; gapSpan = value; if( old != value ) OnChanged(); } }
		private TimeSpan rollover;
		public TimeSpan Rollover { get { return rollover; } set { if( Rollover == value ) return; rollover = value; OnChanged(); } }
		private bool dotColourSet;
		private CColor dotColour;
		/// <summary>
		/// When dotColourSet is false, the getter falls back to the curve colour; the setter still
		/// updates the stored dot colour, which shows once DotColourSet becomes true.
		/// </summary>
		public CColor DotColour { get { return dotColourSet ? dotColour : Colour; } set { dotColour.Update(value); } }
		public bool DotColourSet { get { return dotColourSet; } set { var old = dotColourSet; dotColourSet = value; if( old != value ) OnChanged(); } }
		public CColor CurrentDotColour => HighLight ? DotColour.HighLight : DotColour;

		private CColor loLimitColour;
		/// <summary>
		/// The getter picks the highlight variant; the setter writes into the plain low-limit
		/// colour object, the same as LoLimitColour.
		/// </summary>
		internal CColor CurrentLoLimitColour { get { return HighLight ? loLimitColour.HighLight : loLimitColour; } set { LoLimitColour.Update(value); } }
		private CColor hiLimitColour;
		internal CColor CurrentHiLimitColour { get { return HighLight ? hiLimitColour.HighLight : hiLimitColour; } set { HiLimitColour.Update(value); } }
		public CColor LoLimitColour { get { return loLimitColour; } set { LoLimitColour.Update(value); } }
		public CColor HiLimitColour { get { return hiLimitColour; } set { HiLimitColour.Update(value); } }
		internal CCLimit HiLimit { get; private set; }
		internal CCLimit LoLimit { get; private set; }
		/// <summary>
		/// Carries the property name; inside an update bracket only the last recorded name is
		/// delivered.
		/// </summary>
		public event PropertyChangedEventHandler Changed;
		private bool highLight;
		private bool showBarText;
		public bool ShowBarText { get { return showBarText; } set { if( showBarText != value ) { showBarText = value; OnChanged(); } } }
		private int barTransparent;
		public int Transparent { get { return barTransparent; } set { if( barTransparent != value ) { barTransparent = value; OnChanged(); } } }
		private bool showValues;
		public bool ShowValues { get { return showValues; } set { if( showValues != value ) { showValues = value; OnChanged(); } } }
		private bool autoSelect;
		public bool AutoSelect { get { return autoSelect; } set { if( autoSelect != value ) { autoSelect = value; OnChanged(); } } }
		private bool showUnits;
		public bool ShowUnits { get { return showUnits; } set { if( showUnits != value ) { showUnits = value; OnChanged(); } } }
		private bool useCurveColorForValues = true;
		public bool UseCurveColorForValues { get { return useCurveColorForValues; } set { if( useCurveColorForValues != value ) { useCurveColorForValues = value; OnChanged(); } } }
		private TOrientation drawOrient;
		public TOrientation DrawOrient { get { return drawOrient; } set { if( drawOrient != value ) { drawOrient = value; OnChanged(); } } }
		public static string[] TOrientationNames = new [] { "unten", "oben", "rechts", "links" };
		private bool barCumulative;
		private bool barSideBySide;
		/// <summary>
		/// BarCumulative and BarSideBySide exclude each other: turning one on sets the other to
		/// false through its setter, which raises its own notification before this one.
		/// </summary>
		public bool BarCumulative { get { return barCumulative; } set { if( barCumulative != value ) { barCumulative = value; if( value ) BarSideBySide = false; OnChanged(); } } }
		public bool BarSideBySide { get { return barSideBySide; } set { if( barSideBySide != value ) { barSideBySide = value; if( value ) BarCumulative = false; OnChanged(); } } }
		public static string[] LineStyleNames = new [] { "keine", ".", "o", "Quadrat", "Dreieck", "+", "x", "*" };
		/// <summary>
		/// Raises two notifications; the second is named "CurrentColour" because the current
		/// colours depend on the highlight state.
		/// </summary>
		public bool HighLight { get { return highLight; } set { if( highLight != value ) { highLight = value; OnChanged(); OnChanged("CurrentColour"); } } }

		/// <summary>
		/// While an update bracket is open, the name is only stored, overwriting any earlier one,
		/// and no event fires until EndUpdate.
		/// </summary>
		internal void OnChanged([CallerMemberName] string propertyName = "") {
			if( blockUpdate ) { property = propertyName; return; }
			Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Fields are assigned directly rather than through the setters, so construction raises no
		/// Changed events.
		/// </summary>
		internal CCurveProperty(CCValues val) {
			colour = CColor.Black;
			line = LineStyle.Linear;
			dot = DotStyle.None;
			diameter = 5;
			width = 1;
			gapSpan = TimeSpan.MaxValue;
			dotColourSet = true;
			dotColour = CColor.Black;
			loLimitColour = CColor.Red;
			hiLimitColour = CColor.Orange;
			HiLimit = new CCLimit(val);
			LoLimit = new CCLimit(val);
			showBarText = false;
			barCumulative = false;
			barSideBySide = false;
			barTransparent = 255;
			// These subscriptions forward changes inside the nested colour and limit objects; they
			// rely on the setters never replacing those objects.
			Colour.PropertyChanged += Colour_PropertyChanged;
			dotColour.PropertyChanged += DotColour_PropertyChanged;
			LoLimitColour.PropertyChanged += LoColour_PropertyChanged;
			HiLimitColour.PropertyChanged += HiColour_PropertyChanged;
			HiLimit.PropertyChanged += HiLimit_PropertyChanged;
			LoLimit.PropertyChanged += LoLimit_PropertyChanged;
		}
		private void HiLimit_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnChanged("HiLimit"); }
		private void LoLimit_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnChanged("LoLimit"); }
		private void Colour_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnChanged("Colour"); }
		private void DotColour_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnChanged("DotColour"); }
		private void LoColour_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnChanged("LoLimitColour"); }
		private void HiColour_PropertyChanged(object sender, PropertyChangedEventArgs e) { OnChanged("HiLimitColour"); }
		/// <summary>
		/// Copies the other instance's settings with notify false, so a clone raises no event; its
		/// limits are new CCLimit objects built for val.
		/// </summary>
		private CCurveProperty(CCurveProperty other, CCValues val) : this(val) { Update(other, false); }

		private bool blockUpdate;
		private string property;

		private void BeginUpdate() {
			blockUpdate = true;
			property = null;
		}

		private void EndUpdate(bool notify) {
			if( blockUpdate ) {
				blockUpdate = false;
				// With notify false, the stored name is dropped and no event fires; if nothing
				// changed, property is still null and nothing fires either.
				if( notify && !string.IsNullOrEmpty(property) ) OnChanged(property);
			}
		}

		/// <summary>
		/// Each assignment goes through the normal setter, so only real differences are recorded,
		/// and the single event at the end names the last one; for example, a HighLight change
		/// leaves "CurrentColour". Limits are updated in place.
		/// </summary>
		public void Update(CCurveProperty other, bool notify = true) {
			BeginUpdate();
			Colour = other.Colour;
			Line = other.Line;
			Dot = other.Dot;
			Diameter = other.Diameter;
			LineWidth = other.LineWidth;
			GapSpan = other.GapSpan;
			Rollover = other.Rollover;
			DotColourSet = other.DotColourSet;
			DotColour = other.DotColour;
			DotIcons = other.DotIcons;
			HiLimit.Update(other.HiLimit);
			LoLimit.Update(other.LoLimit);
			HiLimitColour = other.HiLimitColour;
			LoLimitColour = other.LoLimitColour;
			ShowBarText = other.ShowBarText;
			Transparent = other.Transparent;
			ShowValues = other.ShowValues;
			AutoSelect = other.AutoSelect;
			ShowUnits = other.ShowUnits;
			UseCurveColorForValues = other.UseCurveColorForValues;
			DrawOrient = other.DrawOrient;
			// BarSideBySide is set before BarCumulative; because each setter clears the other when
			// set true, BarCumulative wins if the source had both true.
			BarSideBySide = other.BarSideBySide;
			BarCumulative = other.BarCumulative;
			HighLight = other.HighLight;
			EndUpdate(notify);
		}
		public int CompareTo(CCurveProperty other) {
			// Compares only the listed settings; Rollover, DotIcons, the limits and the value and
			// unit display flags are not part of it.
			if( Colour == other.Colour && line == other.line && dot == other.dot && diameter == other.diameter && width == other.width && gapSpan == other.gapSpan &&
				 dotColourSet == other.dotColourSet && dotColour == other.dotColour && LoLimitColour == other.LoLimitColour && HiLimitColour == other.HiLimitColour && HighLight == other.HighLight &&
				 barCumulative == other.BarCumulative && barSideBySide == other.BarSideBySide && barTransparent == other.Transparent && showBarText == other.ShowBarText )
				return 0;
			// Any difference gives 1 and never a negative value, so the result only separates
			// equal from unequal.
			return ( 1 );
		}

		public CCurveProperty Clone(CCValues val) => new CCurveProperty(this, val);

		/// <summary>
		/// True only for BarLeft or BarRight lines; anyBar drops the requirement that cumulative or
		/// side-by-side stacking is on.
		/// </summary>
		private bool IsSpecialProperty(bool anyBar = false) => ( Line == LineStyle.BarLeft || Line == LineStyle.BarRight ) &&
																			  ( BarCumulative || BarSideBySide || anyBar );

		public bool? SynchronizeProperties(CCValues curve, CCurveProperty property) {
			bool thisSpecial = IsSpecialProperty(), otherSpecial = property.IsSpecialProperty();
			bool synch = thisSpecial;
			// When both styles agree, synch is simply whether this style is a stacked bar; only a
			// switch into or out of stacking leads to the question.
			if( thisSpecial != otherSpecial ) {
				// The user is asked only when the pane holds more than one bar curve; Cancel
				// returns null so the caller can abandon the change.
				if( curve.Axis.Pane.Curve.Values.Count(v => v.Style.IsSpecialProperty(true)) > 1 ) {
					switch( MessageBox.Show("Geänderte Balken-Darstellung für andere Balken-Kurven übernehmen?", "Frage", MessageBoxButtons.YesNoCancel) ) {
					case DialogResult.Yes: synch = true; break;
					case DialogResult.No: synch = false; break;
					default: return null;
					}
				} else synch = false;
			}
			if( synch ) {
				// Copies the line style and both stacking flags from property to every bar curve
				// in the pane, which can include this one; each assignment raises that style's own
				// Changed events.
				foreach( var v in curve.Axis.Pane.Curve.Values.Where(v => v.Style.IsSpecialProperty(true)) ) {
					v.Style.Line = property.Line;
					v.Style.BarSideBySide = property.BarSideBySide;
					v.Style.BarCumulative = property.BarCumulative;
				}
			}
			// True when the settings were spread, false when not, and null only on cancel.
			return ( synch );
		}
	}
}
