using System;

namespace SelveRel.Visuals
{
    /// <summary>
    /// An input lies outside the allowed range or length.
    /// </summary>
    public class OutOfRangeException : Exception
    {
    }
}
