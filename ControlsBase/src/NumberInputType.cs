/*
 * Kind of number an input accepts: floating-point or integer.
 */
using System;

namespace ControlsBase
{
    public enum NumberInputType { Double, Integer }
}
