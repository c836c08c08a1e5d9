namespace Curve
{
    /// <summary>
    /// Values of CCScaleBase.Mode: the kind of values a scale shows.
    /// </summary>
    public static class ScaleMode
    {
        public const int Numeric = 0;
        public const int DateTime = 1;
        public const int TimeSpan = 2;
    }
}
