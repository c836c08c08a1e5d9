using System;

namespace Curve
{
  #region CCScaleDouble

  /// <summary>
  /// Scale that links the extern representation double with the double representation
  /// of the container values.
  /// </summary>
  internal class CCScaleDouble : CCScaleBase
  {
    #region private fields
    /// <summary>
    /// Stores the scale for formatting.
    /// </summary>
    private double formatScale;
    #endregion
    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Scale name.</param>
    public CCScaleDouble(string name)
      :base (name)
    { 
    }    
    #endregion

    #region abstract methods
    /// <summary>
    /// Converts the extern double representation into the base type double.
    /// </summary>
    /// <param name="value">The extern representation of the value to be converted.</param>
    /// <returns>The converted result value.</returns>
    protected override double? ValTypeToIntern(object value)
    {
      double? d = (double?)value;
      // Negative infinity is treated the same as a missing value.
      if (d == double.NegativeInfinity)
        d = null;
      return d;
    }

    /// <summary>
    /// Converts the intern base type double into a double representation.
    /// </summary>
    /// <param name="value">The intern representation of the value to be converted.</param>
    /// <returns>The converted result value.</returns>
    protected override object ValTypeToExtern(double? value)
    {
      return value;
    }

    /// <summary>
    /// Checks the type of the container of the value scale.
    /// </summary>
    /// <param name="values">The test value.</param>
    protected override void CheckValueType(ICCAxValues values)
    {
      if (!(values is CCAxValueDouble || values is CCAxValueNullableDouble))
        throw new CCInvalidTypeException();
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
        return ex;
      // This condition holds for every number, so values are always formatted unscaled and the
      // division below is never reached.
      if (formatScale >= 0.001 || formatScale <= 1000.0)
        return DoFormat(value.Value);
      double d = value.Value / formatScale;
      return DoFormat(d);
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

    /// <summary>
    /// Does the real formatting.
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <returns>The result of the formatting.</returns>
    private string DoFormat(double value)
    {
      // Values are rounded to three decimals. For example, 1.23456 gives 1235 and shows "1.235",
      // and 2.0 gives 2000 and shows "2" without decimals. Values above about 9.2e15 overflow the
      // long.
      long l = (long)Math.Round(value * 1000);
      if (l % 1000 != 0)
        return (l / 1000.0).ToString();
      return (l / 1000).ToString();
    }

    /// <summary>
    /// Determines the format of the textual values in the current situation.
    /// </summary>
    protected override void SetFormat()
    {
      double? range = MaxValueScaled - MinValueScaled;
      // A null or infinite range counts as zero and falls back to the finest scale.
      double rv = range != null && !double.IsInfinity(range.Value) ? range.Value : 0;
      int n;
      if (rv <= 0)
        n = -3;
      else
        n = (int)Math.Round(Math.Log10(rv) + 0.5) - 3;
      formatScale = Exp10(n);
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
        // Parsing uses the current culture's decimal separator. Empty or invalid text yields null.
        if (!string.IsNullOrEmpty(text))
          return double.Parse(text);
      }
      catch
      {
      }
      return null;
    }
    #endregion
  }
  #endregion
}
