using System;

namespace Curve
{
  /// <summary>
  /// Scale for textual values that are linked in an int values list.
  /// </summary>
  internal class CCScaleString : CCScaleInt
  {
    #region private fields
    /// <summary>
    /// Stores the value container.
    /// </summary>
    internal CCAxValueString axValues;
    #endregion
    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Scale name.</param>
    /// <param name="ax">Liked value container.</param>
    public CCScaleString(string name, CCAxValueString ax)
      :base (name)
    {
      axValues = ax;
    }
    #endregion

    #region abstract methods
    /// <summary>
    /// Checks the type of the container of the value scale.
    /// </summary>
    /// <param name="values">The test value.</param>
    protected override void CheckValueType(ICCAxValues values)
    {
      if (!(values is CCAxValueString))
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
      // The floored value is used as an index into the string list, so each integer position
      // stands for one text.
      int i = (int)Math.Floor(value.Value);
      if (!round)
        return (axValues.GetValue(i));

      // With rounding on, only positions within 0.0005 of an integer are labelled. All others get
      // an empty string.
      int ii = (int)Math.Round(value.Value * 1000.0);
      if (ii % 1000 != 0)
        return string.Empty;
      return (axValues.GetValue(ii / 1000));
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
    /// Parses the textual representation of a scale value.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <returns>The result of the parsing.</returns>
    internal override object Parse(string text)
    {
      // This returns the index of an exact, case-sensitive match, or -1 when the text is not in
      // the list. It never returns null, unlike the other scales.
      return Array.IndexOf(axValues.InternValuesClone(), text);
    }
    #endregion

    /// <summary>
    /// Gets the maximum of the range of allowed values.
    /// </summary>
    internal override string MaxRangeString
    {
      get
      {
        return (axValues.MaxValueString);
      }
    }
  }
}
