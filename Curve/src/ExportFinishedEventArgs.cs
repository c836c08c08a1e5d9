using System;

namespace Curve
{
    /// <summary>
    /// The event arguments that are passed to the event ExportFinished.
    /// </summary>
    public class ExportFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public ExportFinishedEventArgs()
        {
        }
    }
}
