namespace ControlsBase
{
    /// <summary>
    /// Eds (messages about DeviceNet EDS files of the pool) and Error (syntax errors found while
    /// reading a DeviceNet EDS) name DeviceNet files too.
    /// </summary>
    public enum MessageFileType { Unknown, DeviceNet, Eds = DeviceNet, Error = DeviceNet }
    public interface IMessageWindow
	{
		void Print(string file, int line, int column, string message);
        /// <summary>
        /// The file type tells the window how to open the file at the given line and column.
        /// </summary>
        void Print(MessageFileType fileType, string file, int line, int column, string message);
        void ClearAllMessages();
	}
}
