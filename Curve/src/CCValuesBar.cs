using System;
using System.Linq;
using System.Windows.Forms;

namespace Curve
{
public class CCValuesBar
{
  /// <summary>
  /// One running total per point index, null until a bar has been stacked at that index; its length
  /// must match the curve's value count.
  /// </summary>
  Nullable<double>[] aBarValues;  // gestapelte Wert im rechten Achsenbereich

//------------------------------
  void PrepareViewer( CCValues curve)
{
  // gestapelte Barchart
  if ( this.aBarValues == null)
  {
    aBarValues = new Nullable<double>[ curve.Values.Length];
    // Explicit null fill keeps every slot empty, so the first bar at an index starts from the
    // axis.
    for ( int a = 0; a < aBarValues.Length; a++) aBarValues[ a] = null;
  }
  else if ( this.aBarValues.Length != curve.Values.Length)
    throw new CCInvalidArgumentException( "Ungleiche Länge von Werte-Listen");
}


//------------------------------
  public CCValuesBar()
{
}

/// <summary>
/// Stacking state is only prepared for curves styled as cumulative bars; other curves leave the
/// totals untouched.
/// </summary>
bool IsNeeded( CCValues values)
{
  if ( ! values.Style.BarCumulative)
    return false;

  PrepareViewer( values);
  return true;
}

//------------------------------
  public Nullable<double> this[ int n]
{
  get	{ return aBarValues[n];}
  set	{ aBarValues[n] = value;}
}


//		gestapelte Balken (Bar-Chart)
public void CheckCumulativeValues( CCValues values, int i, double y0, ref Nullable<double> yNull, ref Nullable<double> y1)
{
  // Calls both read and advance the running total, so calling twice for the same index and curve
  // stacks the value twice.
  if ( IsNeeded( values))
  {
    // beide Nullable
    var oldVal	 = aBarValues[ i];
    Nullable<double> newVal	 = values.Values.Axis.Scale.GetInternal( values.Values[ i]);

    if ( oldVal != null)
    {
      // Converts the previous total to a pixel row counted from the pane top, so the new segment
      // starts where the last one ended.
      yNull = values.Values.Axis.Pane.yOff + values.Values.Axis.Scale.Length - values.Values.Axis.Scale.DoScaleVal( oldVal.Value);
      // Pixel rows grow downward; the base is clamped so it never lies below the given axis row.
      if ( yNull > y0)		// Anschluß an interne Achse
	yNull = y0;
      newVal += oldVal;		// Wert aufsummieren
    }
    aBarValues[i]	 = newVal;		// neuen Stand merken

    // The top edge uses the accumulated total, e.g. previous 3 plus new 2 is drawn at the row for
    // 5.
    y1 =  values.Values.Axis.Pane.yOff + values.Values.Axis.Scale.Length - values.Values.Axis.Scale.DoScaleVal(newVal);
  }
}


//		auf Balken geklickt?
//		liefert Kennung des Balkens (0-basierend) oder int.maxValue
public int BarClicked( CCValues values, int n, int locX, int locY, CCValues positions)
{
  // int.MaxValue is the "no bar hit" result throughout this method.
  if (! values.Valid || values.Cumulation)
    return int.MaxValue;
  
  if ( values.Style.Line == LineStyle.FilledBar3D
    || values.Style.Line == LineStyle.FilledBar)
  {
    // gibt es überhaupt einen Wert?
    if ( ! values.FindValid(ref n, -1))
      return int.MaxValue;

    // Rows are counted from the pane top, as the stacked rows are.
    Nullable<double> v = values.Values.Axis.Pane.yOff + values.Scale( n);
    if ( v == null) return int.MaxValue;
    double yy  = v.Value;

    // die obere Grenze wird nicht benötigt (v),
    // außer bei gestapelten Balkendiagrammen
    double yOff = values.Values.Axis.Pane.yOff + values.Axis.Scale.Length;
    // Pixel row of the zero line, measured from the top of the scale.
    Nullable<double> yNull = yOff - values.Axis.Scale.DoScaleVal( 0.0);
    double ypos;
    if ( yNull == null) return int.MaxValue;
    ypos  = yNull.Value;

    // stapelt mehrere Balken übereinander?
    this.CheckCumulativeValues( values, n, ypos, ref yNull, ref v);

    // Fehler oder Nullable?
    if ( v == null || yNull == null) return int.MaxValue;
    // konvertieren
    ypos  = yNull.Value;
    // After stacking, v holds the top of this segment and yNull its base.
    yy  = v.Value;

    // den Wert rausfinden
    double val = yy - ypos;

    // negative Werte?
    if ( ypos > yy)
    {
      // Swap so ypos is always the smaller row, whether the bar goes up or down.
      double z = ypos;
      ypos = yy;  yy = z;
    }

    // Mindesthöhe von 5
    if ( yy-ypos < 5)
      ypos = yy - 5;

    // Balken nebeneinander?
    if ( values.Style.BarSideBySide)
    {
      // wieviele Balkendiagramme werden übereinander gezeichnet?
      int track   = positions.BarGraphMode ? 0 : 1;
      // Width comes from the gap to the next position, or to the previous one at the last point.
      int take    = (positions.Length-track) > n ?  1 : -1;
      if ( n + take < 0) take = 0;    // negative Werten verhindern

      // Startpositionen der Balken
      Nullable<double> xLeft  = positions.Scale( n);
      // Past the last position the axis width serves as the right edge.
      Nullable<double> xRight = n+take < positions.Length ? positions.Scale( n+take) : (double)positions.Axis.Width;
      // Abstand zwischen zwei Positionen
      Nullable<double> widthNet1 = xRight - xLeft;
      // Stepping back to the previous point gives a negative distance; only its size counts.
      if ( widthNet1 < 0) widthNet1 = -widthNet1;
      // Pufferabstand von 10%
      Nullable<double> widthNet1buf	 = (widthNet1 * 9) / 10;
      // Breite eines einzelnen Balkens
      Nullable<double> widthNet = widthNet1buf / Math.Max( 1, values.OrderMax);
      
      // Each curve takes the slot given by its Order; e.g. gap 100, OrderMax 3 gives slots of 30
      // pixels.
      Nullable<double> seg = xLeft + values.Order * widthNet;
      Nullable<double> segRight = seg + widthNet;
      if ( seg == null || segRight == null)
	return int.MaxValue;

      // Any null operand makes these comparisons false, but nulls were already rejected just
      // above.
      if ( locX < seg || locX > segRight)
	 return int.MaxValue;		// daneben geklickt!
    }

    // innerhalb des Balkens? locY is counted from the plot area top.
    locY += values.Values.Axis.Pane.yOff;
    if ( locY >= ypos  &&  locY <= yy)
      return (int)val;
  }
  
  return int.MaxValue;
}
}
}
