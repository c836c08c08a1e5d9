using System;

namespace EvraRel
{
    /// <summary>
    /// Provides FileAction as event arguments.
    /// </summary>
    public class FileActionEventArgs : EventArgs
    {
        /// <summary>
	    /// Gets the FileAction object.
	    /// </summary>
        public FileAction Action
        {
            // The same FileAction instance is shared with handlers, not a copy, so changes they
            // make are visible to the sender.
            get;
            private set;
        }

        /// <summary>
	    /// Initializes a new instance of the FileActionEventArgs class.
	    /// </summary>
        /// <param name="action">The FileAction object.</param>
        public FileActionEventArgs(FileAction action)
        {
            // Null is stored as given, with no check.
            Action = action;
        }
    }
}
