/*
 * Decides, point by point along the x positions, whether the step from the previous x value counts
 * as a break that should not be drawn. Make chooses a subclass from the runtime type of the
 * positions' minimum value, and each subclass turns the difference of two x values into a
 * TimeSpan. Invisible keeps the previous value in lastPoint, so one drawing pass must call it in
 * rising order of i; a step at or above GapSpan or below Rollover is reported as invisible.
 */
using System;

namespace Curve
{
/// <summary>Hilfsklasse für Rolloverbereiche.
/// Zeichne die Werte, aber markiere Unterbrechungen, indem ein Punkt fehlt</summary>
public abstract class CVisible
{
  protected CCValues xPositions;
  protected object lastPoint;

  private	 CCurveProperty Style;

  protected abstract TimeSpan Span( object old);

  public static CVisible Make( CCValues positions)
  {
    object val = positions.Values.MinValue;

    CVisible invisible;
    if ( val is DateTime)
      invisible = new CDateTime( positions);
    else if ( val is int)
      invisible = new CInt( positions);
    else if ( val is double)
      invisible = new CDouble( positions);
    else if ( val is TimeSpan)
      invisible = new CTimeSpan( positions);
    else throw new Exception( "Unbekannter Datentyp für die x-Achse");

    // Style is set only here; the subclasses are private, so every instance comes through Make and
    // has a Style before Invisible runs.
    invisible.Style = positions.Style;
    return invisible;
  }

  public CVisible( CCValues positions)
{
  lastPoint = null;
  this.xPositions = positions;
}

  // was passiert zwischen den x-Punkten?
  public bool Invisible( int i)
{
  object old = lastPoint;
  if ( i  >= xPositions.Length) return false;

  lastPoint = xPositions.Values[ i];
  if ( old == null) return false;	// erster Wert kommt zur Anzeige

  // verkürzter/verlängerter Punktabstand ist unsichtbar
  TimeSpan span = Span( old);
  if ( span >= Style.GapSpan) return true;
  if ( span <  Style.Rollover) return true;
  return false;
}


/// <summary>Rolloverbereiche für Zeitstempel</summary>
private class CDateTime : CVisible
{
  public CDateTime( CCValues positions)
    : base( positions)
{}

  protected override TimeSpan Span( object old)
{
  return (DateTime)lastPoint - (DateTime)old;
}
}

/// <summary>Rolloverbereiche für TimeSpan</summary>
private class CTimeSpan : CVisible
{
  public CTimeSpan( CCValues positions)
    : base( positions)
{}

  protected override TimeSpan Span( object old)
{
  return (TimeSpan)lastPoint - (TimeSpan)old;
}
}

/// <summary>Rolloverbereiche für ganze Zeitanzeigen</summary>
private class CInt : CVisible
{
  public CInt( CCValues positions)
    : base( positions)
{}

  protected override TimeSpan Span( object old)
{
  // The int difference counts as seconds, e.g. 130 - 10 gives two minutes.
  return new TimeSpan( 0,0, (int)lastPoint - (int)old);
}
}

/// <summary>Rolloverbereiche für gebrochene Zeitwerte</summary>
private class CDouble : CVisible
{
  public CDouble( CCValues positions)
    : base( positions)
{}

  protected override TimeSpan Span( object old)
{
  // Truncated to whole seconds: a difference of 2.7 gives 2 s, and -0.5 gives 0.
  return new TimeSpan( 0,0, (int)((double)lastPoint - (double)old));
}
}
}
}
