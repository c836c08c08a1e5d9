/*
 * Event data holding a boolean Top flag and an unsigned package number, both set by the
 * constructor.
 */
using System;

using CommBase;

namespace ControlsBase
{
    public class EndReachedArgs : EventArgs
    {
        public bool Top;
        public uint PackageNumber;
        
        public EndReachedArgs(bool top, uint packageNumber)
        {
            Top = top;
            PackageNumber = packageNumber;
        }
    }
}
