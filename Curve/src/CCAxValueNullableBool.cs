using System;

namespace Curve
{
  /// <summary>
  /// Implements a value container for nullable booleans.
  /// </summary>
  internal class CCAxValueNullableBool : ICCAxValues
  {
    #region private fields
    /// <summary>
    /// The values as array member.
    /// </summary>
    private bool?[] values;
    #endregion

    #region Methods
    /// <summary>
    /// Sets the given array of values.
    /// </summary>
    /// <param name="v">The array to set.</param>
    /// <returns>Success.</returns>
    public override bool SetValues(Array v)
    {
      // Only the first element is inspected, so an array whose first entry is null passes the
      // check whatever its element type. The cast below then throws unless the array really is
      // bool?[].
      if (v == null || v.Length == 0 || ((v.GetValue(0) is bool) == false && v.GetValue(0) != null))
        return false;
      // This calls the private bool?[] overload, which throws when no axis is set.
      SetValues((bool?[])v);
      return true;
    }

    /// <summary>
    /// Sets the given array of values.
    /// </summary>
    /// <param name="v">THe array to set.</param>
    private void SetValues(bool?[] v)
    {
      if (v == null || Axis == null)
        throw new NullReferenceException();
      if (v.Length == 0)
        throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

      // The array is kept by reference, not copied, so later changes by the caller show up in this
      // container.
      values = v;
      Reset();
    }

    /// <summary>
    /// Resets the value container.
    /// </summary>
    public override void Reset()
    {
      // A bool container counts as valid even when every entry is null. The numeric containers
      // work this out from their values instead.
      Valid = true;
      CheckValuesLength();
    }

    /// <summary>
    /// Clears the value container.
    /// </summary>
    public override void Clear()
    {
      // An emptied container still holds one false entry, so the values array is never empty after
      // Clear.
      values = new bool?[1];
      values[0] = false;
      Reset();
    }
    #endregion
    #region constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="a">The axis the container belongs to.</param>
    /// <param name="v">The values to set.</param>
    public CCAxValueNullableBool(CCAxis a, bool?[] v)
      : base(a)
    {
      SetValues(v);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the maximum of the value container = true.
    /// </summary>
    public override object MaxValue
    {
      // The range is fixed at false..true whatever the stored values are.
      get { return true; }
    }

    /// <summary>
    /// Gets the minumum of the value container = false.
    /// </summary>
    public override object MinValue
    {
      get { return false; }
    }

    /// <summary>
    /// Gets or sets the array of values for write and read access.
    /// </summary>
    public override Array InternValues
    {
      get
      {
        return values;
      }
      set
      {
        values = (bool?[])value;
      }
    }
    #endregion

    #region protected methods
    /// <summary>
    /// Tests, if the value at the index i is invalid.
    /// </summary>
    /// <param name="i">The index of the tested value.</param>
    /// <returns>The result of the test.</returns>
    protected override bool IsValueInvalid(int i)
    {
      return IsValueInvalid(values[i]);
    }

    /// <summary>
    /// Tests, if the value given is invalid.
    /// </summary>
    /// <param name="value">The tested value.</param>
    /// <returns>The result of the test.</returns>
    private bool IsValueInvalid(bool? value)
    {
      return value == null;
    }
    #endregion
    /// <summary>
    /// Tests, if the container has bool values.
    /// </summary>
    public override bool IsBool
    {
      get { return true; }
    }

    /// <summary>
    /// Creates a copy of the value container.
    /// </summary>
    /// <param name="ax">The axis the new object belongs to.</param>
    /// <returns>The copy of the value container.</returns>
    public override ICCAxValues Clone(CCAxis ax)
    {
      // The clone shares the same values array, so changes through either container are seen by
      // both.
      return new CCAxValueNullableBool(ax, values);
    }
  }
}
