/*
 * Declares a bit-flag set naming the parts to invalidate, and the available line styles.
 */
using System;

namespace Curve
{
    [Flags]
    public enum Invalid
    {
        All = 0xffff, Curve = 0x01, Horizontal = 0x02, Vertical = 0x04, Axis = 0x08
    }

    public enum LineStyle
    {
        None, Linear, Bar, FilledBar, FilledBar3D, Polynom, Bool, BarLeft, BarRight, DashDash, DashDot, DashDotDot
    }

}
