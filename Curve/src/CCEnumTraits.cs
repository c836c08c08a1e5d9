/*
 * Declares the marker styles for data points, localized through resource keys, and DisplayMode, a
 * flag set whose bits combine independent display options.
 */
using System;
using System.Linq.Expressions;

namespace Curve
{
    using Helper;

    /// <summary>
    /// None is the first member, so a zero or default value means no marker is drawn.
    /// </summary>
    public enum DotStyle
    {
        [CurveData.Localization.LocalizableDescription("None", typeof(CurveData.Properties.Resources))]
        None,
        [CurveData.Localization.LocalizableDescription("Dot", typeof(CurveData.Properties.Resources))]
        Dot,
        [CurveData.Localization.LocalizableDescription("Circle", typeof(CurveData.Properties.Resources))]
        Circle,
        [CurveData.Localization.LocalizableDescription("Square", typeof(CurveData.Properties.Resources))]
        Square,
        [CurveData.Localization.LocalizableDescription("Triangle", typeof(CurveData.Properties.Resources))]
        Triangle,
        [CurveData.Localization.LocalizableDescription("Plus", typeof(CurveData.Properties.Resources))]
        Plus,
        [CurveData.Localization.LocalizableDescription("X", typeof(CurveData.Properties.Resources))]
        X,
        [CurveData.Localization.LocalizableDescription("Star", typeof(CurveData.Properties.Resources))]
        Star,
        [CurveData.Localization.LocalizableDescription("Icon", typeof(CurveData.Properties.Resources))]
        Icon,
    }

    // realized as flags
    [Flags]
    public enum DisplayMode
    {
        /// <summary>
        /// None is zero, so HasFlag(DisplayMode.None) is true for every value; test for it with
        /// equality instead.
        /// </summary>
        None = 0x00,   // default
        /// <summary>
        /// Each member is a distinct bit, so for example Unit | Range is 0x09 and keeps both
        /// options.
        /// </summary>
        Unit = 0x01,
        Time = 0x02,
        Date = 0x04,
        Range = 0x08,
        Pie = 0x10,
        Small = 0x20,  // Small output
    }


}
