/*
 * Declares a delegate type for handlers that receive a sender and PropagateArgs, which wraps an
 * array of ICommPackage objects.
 */
using System;

using CommBase;

namespace ControlsBase
{
    public class LogWindowDelegates
    {
        public class PropagateArgs : EventArgs
        {
            public ICommPackage[] packages;

            public PropagateArgs(ICommPackage[] packages)
            {
                this.packages = packages;
            }
        }
        

        public delegate void PropagateSelection(object sender, PropagateArgs args);
    }
}
