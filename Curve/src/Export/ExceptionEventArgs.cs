/*
 * Event data carrying a single exception, set once in the constructor and exposed read-only to
 * ExceptionWasThrown handlers.
 */
using System;

namespace Curve.Export
{
    public class ExceptionEventArgs : EventArgs
    {
        private Exception occuredException;

        public Exception OccuredException
        {
            get { return occuredException; }
        }

        public ExceptionEventArgs(Exception occuredException)
        {
            this.occuredException = occuredException;
        }
    }
}
