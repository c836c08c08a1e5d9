using System;

namespace Curve
{
  #region CCAxValueNullableDouble

  /// <summary>
  /// Implements a value container for doubles.
  /// </summary>
  internal class CCAxValueNullableDouble : ICCAxValues
  {
    #region private fields
    /// <summary>
    /// The values as array member.
    /// </summary>
    private double?[] values;

    /// <summary>
    /// Minimum Member
    /// </summary>
    private double? min;

    /// <summary>
    /// Maximum Member
    /// </summary>
    private double? max;
    #endregion
    #region Methods
    /// <summary>
    /// Sets the given array of values.
    /// </summary>
    /// <param name="v">The array to set.</param>
    /// <returns>Success.</returns>
    public override bool SetValues(Array v)
    {
      // Only the first element is type-tested. A null first entry accepts any array, and the cast
      // below then throws for a non-double?[] array.
      if (v == null || v.Length == 0 || ((v.GetValue(0) is double) == false && v.GetValue(0) != null))
        return false;
      SetValues((double?[])v);
      return true;
    }

    /// <summary>
    /// Sets the given array of values.
    /// </summary>
    /// <param name="v">The array to set.</param>
    private void SetValues(double?[] v)
    {
      // Unlike the bool and int containers, an empty array is accepted here. Reset then leaves
      // Valid false.
      if (v == null || Axis == null)
        throw new NullReferenceException();

      values = v;
      Reset();
    }

    /// <summary>
    /// Resets the value container.
    /// </summary>
    public override void Reset()
    {
      // min and max start at the opposite extremes so the first non-null value replaces both. If
      // every value is null they stay at double.MaxValue and double.MinValue.
      min = double.MaxValue;
      max = double.MinValue;
      // Valid becomes true only when at least one non-null value exists.
      Valid = false;
      foreach (double? value in values)
      {
        if (!IsValueInvalid(value))
        {
          Valid = true;
          if (value < min)
            min = value;
          if (value > max)
            max = value;
        }
      }
      CheckValuesLength();
    }

    /// <summary>
    /// Clears the value container.
    /// </summary>
    public override void Clear()
    {
      values = new double?[1];
      // This is a float literal widened to a double zero. The container is left with a single
      // valid value of 0.
      values[0] = 0.0f;
      Reset();
    }
    #endregion
    #region constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="a">The axis the container belongs to.</param>
    /// <param name="v">The values to set.</param>
    public CCAxValueNullableDouble(CCAxis a, double?[] v)
      : base(a)
    {
      // IsDouble is set before SetValues so that Reset and CheckValuesLength run with the flag
      // already in place.
      IsDouble = true;
      SetValues(v);
    }

    #endregion
    #region Properties
    /// <summary>
    /// Gets the maximum of the values container.
    /// </summary>
    public override object MaxValue
    {
      get { return max; }
    }

    /// <summary>
    /// Gets the minimum of the values container.
    /// </summary>
    public override object MinValue
    {
      get{return min;}
    }

    /// <summary>
    /// Gets or sets the values array.
    /// </summary>
    public override Array InternValues
    {
      get
      {
        return values;
      }
      set
      {
        values = (double?[])value;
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
    /// Tests if the given value is invalid.
    /// </summary>
    /// <param name="value">The tested value.</param>
    /// <returns>The result of the test.</returns>
    private bool IsValueInvalid(double? value)
    {
      return value == null;
    }
    #endregion
    #region Operations
    /// <summary>
    /// Creates a copy of the value container.
    /// </summary>
    /// <param name="ax">The axis the new object should belong to.</param>
    /// <returns>The copy of the value container.</returns>
    public override ICCAxValues Clone(CCAxis ax)
    {
      // The clone gets its own copy of the values array and the IsBool flag.
      return new CCAxValueNullableDouble(ax, (double?[])values.Clone())
                        {
                          IsBool = IsBool,
                        };
    }

    /// <summary>
    /// Adds the container other to this container.
    /// </summary>
    /// <param name="other">The container to add.</param>
    public override void Add(ICCAxValues other)
    {
      // Only this container's length is walked, so other must have at least as many entries. A
      // null on either side takes the other value, for example null + 3 = 3 and 2 + 3 = 5. min and
      // max are not recomputed here.
      for (int i = 0; i < values.Length; i++)
      {
        double? o = (double?)other[i];
        if (values[i] == null)
          values[i] = o;
        else if (o != null)
          values[i] += o.Value;
      }
    }
    #endregion
  }

  #endregion
}
