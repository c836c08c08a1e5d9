using System;

namespace Curve
{
  #region CCAxValueNullableInt

  /// <summary>
  /// Implements a values container for integers.
  /// </summary>
  internal class CCAxValueNullableInt : ICCAxValues
  {
    #region private fields
    /// <summary>
    /// The values as array member.
    /// </summary>
    private int?[] values;

    /// <summary>
    /// Minimum Member
    /// </summary>
    private int? min;

    /// <summary>
    /// Maximum Member
    /// </summary>
    private int? max;
    #endregion
    #region Methods
    /// <summary>
    /// Sets the given array of values.
    /// </summary>
    /// <param name="v">The array to set.</param>
    /// <returns>Success.</returns>
    public override bool SetValues(Array v)
    {
      // Only the first element is checked. A null first entry lets any array through to the cast,
      // which throws unless it is int?[] or int[].
      if (v == null || v.Length == 0 || ((v.GetValue(0) is int) == false && v.GetValue(0)!= null))
        return false;
      SetValues(v is int[] ? Array.ConvertAll((int[])v, x => (int?)x) : (int?[])v);
      return true;
    }

    /// <summary>
    /// Sets the given array of values.
    /// </summary>
    /// <param name="v">THe array to set.</param>
    private void SetValues(int?[] v)
    {
      if (v == null || Axis == null)
        throw new NullReferenceException();
      // An empty array is rejected here, while the double container accepts one.
      if (v.Length == 0)
        throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

      values = v;
      Reset();
    }
    #endregion
    #region Constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="a">The axis the container belongs to.</param>
    /// <param name="v">The values to set.</param>
    public CCAxValueNullableInt(CCAxis a, int?[] v)
      : base(a)
    {
      SetValues(v);
    }
    #endregion
    #region properties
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
      get { return min; }
    }

    /// <summary>
    /// Gets or sets the values as array.
    /// </summary>
    public override Array InternValues
    {
      get
      {
        return values;
      }
      set
      {
        values = (int?[])value;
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
    private bool IsValueInvalid(int? value)
    {
      return value == null;
    }
    #endregion
    #region public methods
    /// <summary>
    /// Resets the container.
    /// </summary>
    public override void Reset()
    {
      // min and max start at the opposite extremes and stay there when every value is null. Valid
      // then remains false.
      min = int.MaxValue;
      max = int.MinValue;
      Valid = false;
      foreach (int? value in values)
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
    /// Clears the container.
    /// </summary>
    public override void Clear()
    {
      values = new int?[1];
      values[0] = 0;
      Reset();
    }

    /// <summary>
    /// Creates a copy of the container.
    /// </summary>
    /// <param name="ax">The axis the new object should belong to.</param>
    /// <returns>The copy of the container.</returns>
    public override ICCAxValues Clone(CCAxis ax)
    {
      // The clone gets its own copy of the values array.
      return new CCAxValueNullableInt(ax, (int?[])values.Clone());
    }

    /// <summary>
    /// Adds the container other to this container.
    /// </summary>
    /// <param name="other">The container to add.</param>
    public override void Add(ICCAxValues other)
    {
      // This walks this container's length, so other needs at least as many entries. Null plus a
      // value gives that value, and min and max are recomputed afterwards. Integer sums wrap on overflow
      // unless checked arithmetic is used.
      for (int i = 0; i < values.Length; i++)
      {
        int? o = (int?)other[i];
        if (values[i] == null)
          values[i] = o;
        else if (o != null)
          values[i] += o.Value;
      }
      Reset();
    }
    #endregion
  }

  #endregion
}
