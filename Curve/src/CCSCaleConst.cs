namespace Curve
{
  /// <summary>
  /// Container for scale constant values.
  /// </summary>
  public abstract class CCScaleConst
  {
    
    /// <summary>
    /// Maximum Zoom area in values per scale unit. Used with
    /// CCAxis.RangeStandardFactor
    /// </summary>
    public const int ZoomScale = 100000;
    /// <summary>
    /// The scale range for the scroll bar.
    /// </summary>
    public const int ScrollRange = 1000000;
  }
}
