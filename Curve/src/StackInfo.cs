using System;
using System.Collections.Generic;
using System.Linq;
using Curve;

namespace Curve
{
/// <summary>
/// zur Verwaltung der Zoom-Ebenen (einfacher Undopuffer)
/// </summary>
public class StackInfo
{
  //------------------------------------
  private readonly CurveData.Interface.ICurve Curve;
  public event EventHandler<EventArgs> Changed;

  public StackInfo( CurveData.Interface.ICurve curve)
  {
    Curve = curve;
  }

  /// Liste der angewendeen Zoomebenen
  private List<Element> zoomStack = new List<Element>();

  //------------------------------------

  /// <summary>andere Achsenskala ins Stackinfo buchen</summary>
  public void Push()
  {
    // Keeps at most about 101 entries; the oldest zoom level is dropped first.
    if ( zoomStack.Count > 100)
      zoomStack.RemoveAt( 0);

    zoomStack.Add( new Element(Curve));

    OnChanged();
  }

  /// <summary>Anzeige im Undo möglich?</summary>
  public bool Filled
  {
    // Pop restores the most recently pushed level.
    get	{ return zoomStack.Any();}
  }

  /// <summary>Achsenskala von einem Puffer abholen und anwenden.
  /// Schlägt Pop() fehl, wird false zurückgegeben.</summary>
  public bool Pop()
  {
    if ( !Filled) return false;

    // Apply first, then remove, so the entry stays stacked if Apply throws.
    zoomStack.Last().Apply( Curve);
    zoomStack.RemoveAt( zoomStack.Count-1);

    OnChanged();

    return true;
  }

  /// <summary>Liste löschen</summary>
  public void Clear()
  {
    zoomStack.Clear();
    OnChanged();
  }

  //------------------------------------
  void OnChanged()
  {
    var handler = Changed;
    if ( handler != null)
      handler(this, EventArgs.Empty);
  }

  //------------------------------------
  /// <summary>
  /// Parameter eines Kurvenbildes
  /// </summary>
  class Element
  {
    // Parameter von xAxis
    AxRange x;

    // im Dictiony, um den Zugriff zu beschleunigen
    // vgl. Curve.Axes[ i] 
    Dictionary< CCAxis, AxRange> y = new Dictionary<CCAxis, AxRange>();
    
    public Element( CurveData.Interface.ICurve curve)
    {
      x = new AxRange( curve.AxisX);
      foreach ( CCAxis ax in curve.AxisY)
      {
	AxRange yRange = new AxRange( ax);
	// Keyed by axis object; a y axis added after the push is not in the dictionary and Apply
	// leaves it as it is.
	y[ax] = yRange;
      }
    }

    /// aktuelle Achsenparameter auf das Kurvenbild übertragen
    public void Apply( CurveData.Interface.ICurve curve)
    {
      x.Apply( curve.AxisX);
      foreach ( CCAxis ax in curve.AxisY)
	if ( y.ContainsKey( ax))
	  y[ax].Apply( ax);
    }
    
    
    
    //------------------------------------
    /// Zoombereich einer Achse
    class AxRange
    {
      readonly double? Start;
      readonly double? Ende;
      /// <summary>
      /// Null if either bound is unknown, which makes the computed start and end null as well.
      /// </summary>
      private double? Range
      {
	get { return Ende == null || Start == null ? null : Ende - Start;}
      }
      readonly bool Zooming;

      public AxRange( CCAxis a)
      {
	Zooming = a.Scale.Zooming;
	Start = a.Scale.MinValue;
	Ende   = a.Scale.MaxValue;
      }

      //------------------------------------
      /// Grenzen einer Achse setzen
      public void Apply( CCAxis ax)
      {
	double? start, ende;
	// Fadenkreuz
	double? center = ax.Scale.ScrollStart + ax.Scale.ScrollRange/2;
	double? range = Range;
	
	ende  = center + range/2;
	start = center - range/2;

	// Linker Rand unter Min?
	if ( start < ax.Scale.StartRange)
	  start = ax.Scale.StartRange;
	// Rechter Rand über Max?
	else if ( ende > ax.Scale.EndRange)
	  start = ax.Scale.EndRange - range;
	// After either clamp the end is recomputed, so the width stays constant.
	ende  = start + range;
	
	ax.Scale.SetZoomRange( start, ende, Zooming);

      }    
    }
  }
}
}
