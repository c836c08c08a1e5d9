using System;


namespace Curve
{
/** Konvertiert Werte in interne Darstellung und umgekehrt
    Nullables werden unterstützt.
 */
public abstract class Convert
{
  /// conv Nullable<bool> to Value (Nullable<double>)
  public static Nullable<double> ToIntern( Nullable<bool> value)
  {
    // true maps to 1, false to 0; ToBool reads back with a 0.5 threshold.
    return (value == null) ? null : ((double?)((bool)value ? 1 : 0));
  }
 
  /// conv Nullable<Int> to Value (Nullable<double>)
  public static Nullable<double> ToIntern( Nullable<int> value)
  {
    // int.MinValue is treated like null and gives no value.
    return (value == null || value == int.MinValue) ? null : (double?)value;
  }

  /// conv Nullable<DateTime> to Value (Nullable<double>)
  public static Nullable<double> ToIntern( Nullable<DateTime> value)
  {
    // Dates and time spans are stored as ticks; as a double, precision is lost beyond 2^53 ticks.
    return (value == null) ? null : ((double?)((DateTime)value).Ticks);
  }

  /// conv Nullable<TimeSpan> to Value (Nullable<double>)
  public static Nullable<double> ToIntern( Nullable<TimeSpan> value)
  {
    return (value == null) ? null : ((double?)((TimeSpan)value).Ticks);
  }

  /// conv auf boolschen Wert
  public static Nullable<bool> ToBool( Nullable<double> value)
  {
    return (value == null) ? null : ((bool?)(value > 0.5));
  }

  /// conv auf int
  public static Nullable<int> ToInt32( Nullable<double> value)
  {
    // The cast truncates toward zero, e.g. 2.9 gives 2; values outside the int range are not
    // checked.
    return (value == null) ? null : ((int?)(int)(double)value);
  }

  /// conv auf DateTime
  public static Nullable<DateTime> ToDateTime( Nullable<double> value)
  {
    // Fractional ticks are dropped; values outside the DateTime tick range throw.
    return (value == null) ? null : ((DateTime?) new DateTime( (long)(double)value));
  }

  /// conv auf TimeSpan
  public static Nullable<TimeSpan> ToTimeSpan( Nullable<double> value)
  {
    return (value == null) ? null : ((TimeSpan?) TimeSpan.FromTicks( (long)(double)value));
  }
}
}
