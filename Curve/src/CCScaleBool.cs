using System;

namespace Curve
{
  /// <summary>
  /// Mapps the extern bool values to the intern representation type double.
  /// </summary>
  internal class CCScaleBool : CCScaleBase
  {
    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Scale name.</param>
    public CCScaleBool(string name)
      :base (name)
    { 

    }
    #endregion
    #region abstract methods
    /// <summary>
    /// Converts the extern bool representation into the base type double.
    /// </summary>
    /// <param name="value">The extern representation of the value to be converted.</param>
    /// <returns>The converted result value.</returns>
    protected override double? ValTypeToIntern(object value)
    {
      // A double is passed through unchanged, so values that are already internal skip the bool
      // conversion.
      if (value is double)
        return (double)value;
      return Convert.ToIntern((bool?)value);
    }

    /// <summary>
    /// Converts the intern base type double to a boolean representation.
    /// </summary>
    /// <param name="value">The intern representation of the value to be converted.</param>
    /// <returns>The converted result value.</returns>
    protected override object ValTypeToExtern(double? value)
    {
      return Convert.ToBool(value);
    }

    /// <summary>
    /// Checks the type of the container of the value scale.
    /// </summary>
    /// <param name="values">The test value.</param>
    protected override void CheckValueType(ICCAxValues values)
    {
      // Any container reporting IsBool is accepted, including a double container flagged as bool.
      if (values == null || values.IsBool == false)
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
        // Empty or unparsable text yields null instead of an exception. bool.Parse accepts only
        // "True" or "False", ignoring case and surrounding spaces.
        if (!string.IsNullOrEmpty(text))
          return bool.Parse(text);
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
        return ex;
      // Labels show 1 or 0, not True or False, so Parse cannot read back these label texts.
      return (Convert.ToBool(value) == true ? 1 : 0).ToString();
    }

    /// <summary>
    /// Formats the textual representation of a scale standard value (grid, zero).
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <param name="round">Rounding of the value.</param>
    /// <returns>The result of the formatting.</returns>
    protected override string FormatStandard(double value, bool round)
    {
      // Rounding is always off, so every grid value is labelled.
      return Format(value, false);
    }
    #endregion
  }
}
