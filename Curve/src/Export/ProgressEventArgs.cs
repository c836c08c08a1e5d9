/*
 * Event data carrying one progress value, set once in the constructor and read through Progress.
 */
using System;

namespace Curve.Export
{
    public class ProgressEventArgs : EventArgs
    {
        private int progress;

        public int Progress
        {
            get { return progress; }
        }

        public ProgressEventArgs(int progress)
        {
            this.progress = progress;
        }
    }
}
