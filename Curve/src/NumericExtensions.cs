using System;

namespace Curve
{
public static class NumericExtensions
{
  /// <summary>
  /// Converts decimal degrees to radians
  /// </summary>
  public static double ToRadians(this double val)
  {
    // Example: 180 degrees gives π.
    return (Math.PI / 180) * val;
  }
  /// <summary>
  /// Converts decimal degrees to radians
  /// </summary>
  public static float ToRadians(this float val)
  {
    // The factor is cast to float first, so the multiplication is done in single precision.
    return (float)(Math.PI / 180) * val;
  }
}
}
