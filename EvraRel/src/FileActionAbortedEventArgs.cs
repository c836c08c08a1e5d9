using QuanoTia.V02;

namespace EvraRel
{
    /// <summary>
    /// Provides FileActionAborted as event arguments.
    /// </summary>
    public class FileActionAbortedEventArgs : FileActionEventArgs
    {
		/// <summary>
		/// Gets the status of the FileAction.
		/// </summary>
		public SdoRequestStatusPacket.StatusEnum Status
		{
			// Status is set only by the constructor, so handlers see the values the raiser passed.
			get;
			private set;
		}

		/// <summary>
		/// Gets the SDO error of the FileAction.
		/// </summary>
		public SdoRequestStatusPacket.SdoErrorEnum SdoError
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the FileActionAbortedEventArgs class.
		/// </summary>
		/// <param name="action">The FileAction object.</param>
		/// <param name="status">The status of the FileAction.</param>
		/// <param name="error">The SDO error of the FileAction.</param>
		public FileActionAbortedEventArgs(FileAction action, SdoRequestStatusPacket.StatusEnum status, SdoRequestStatusPacket.SdoErrorEnum error)
            : base(action)
        {
			// Status and error are stored as given, alongside the action passed to the base class.
			Status = status;
			SdoError = error;
        }
    }
}
