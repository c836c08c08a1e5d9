using System;

namespace Curve
{
  /// <summary>
  /// Scale that links the extern representation int with the int representation
  /// of the container values.
  /// </summary>
  internal class CCScaleInt : CCScaleBase
  {
    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Scale name.</param>
    public CCScaleInt(string name)
      :base (name)
    { 
    }    
    #endregion
    #region abstract methods
    /// <summary>
    /// Converts the extern int representation into the base type double.
    /// </summary>
    /// <param name="value">The extern representation of the value to be converted.</param>
    /// <returns>The converted result value.</returns>
    protected override double? ValTypeToIntern(object value)
    {
      // The cast needs a boxed int or null. A boxed value of another numeric type throws here.
      return Convert.ToIntern((int?)value);
    }

    /// <summary>
    /// Converts the intern base type double into an integer representation.
    /// </summary>
    /// <param name="value">The intern representation of the value to be converted.</param>
    /// <returns>The converted result value.</returns>
    protected override object ValTypeToExtern(double? value)
    {
      return Convert.ToInt32(value);
    }

    /// <summary>
    /// Checks the type of the container of the value scale.
    /// </summary>
    /// <param name="values">The test value.</param>
    protected override void CheckValueType(ICCAxValues values)
    {
      // The int containers are the only ones accepted.
      if (!(values is CCAxValueInt || values is CCAxValueNullableInt))
        throw new CCInvalidTypeException();
    }

    /// <summary>
    /// Parses the text representation of a scale value.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <returns>The result of the parsing.</returns>
    internal override object Parse(string text)
    {
      try
      {
        if (!string.IsNullOrEmpty(text))
          return int.Parse(text);
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Formats the textual representation of a scale value.
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <param name="round">Rounding of the value.</param>
    /// <returns>The result of the formatting.</returns>
    protected override string Format(double? value, bool round)
    {
      string ex;
      if (FormatExtern(value, out ex))
        return (ex);
        // Floor truncates toward negative infinity, so -0.5 is shown as -1.
        int i = (int)Math.Floor(value.Value);
      if (!round)
        return (i.ToString());
      // With rounding on, only values within 0.0005 of an integer get a label. For example, 2.0004
      // gives 2000 = 2*1000 and shows "2", while 2.4 gives 2400 and shows an empty label.
      int ii = (int)Math.Round(value.Value * 1000.0);
      if (ii % 1000 != 0)
        return string.Empty;
      return (ii / 1000).ToString();
    }

    /// <summary>
    /// Formats the textual representation of a scale standard value (grid, zero).
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <param name="round">Rounding of the value.</param>
    /// <returns>The result of the formatting.</returns>
    protected override string FormatStandard(double value, bool round)
    {
      return Format(value, round);
    }
    #endregion
  }
}
