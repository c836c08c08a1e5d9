namespace BraveNex.TreeListInplaceEdit
{
	/// <summary>
	/// Summary description for ITreeEditControl.
	/// </summary>
	public interface ITreeEditControl
	{
		/// <summary>
		/// The item being edited; the tree compares it to detect a repeat click.
		/// </summary>
		IEditableTreeItem Item { get; }
        /// <summary>
        /// discard true drops the typed text; false commits it.
        /// </summary>
        void Close(bool discard);
    }
}
