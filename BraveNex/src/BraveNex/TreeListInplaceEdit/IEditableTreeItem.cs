namespace BraveNex.TreeListInplaceEdit
{
	/// <summary>
	/// Summary description for IEditable.
	/// </summary>
    public interface IEditableTreeItem
	{
        /// <summary>
        /// Returns whether editing started; Tab navigation relies on this to stop cycling.
        /// </summary>
        bool Edit(int column);
		/// <summary>
		/// Called with the committed text when it differs from the original.
		/// </summary>
		void OnEndEdit(int column, string text);

        /// <summary>
        /// Supplies the factory that builds the edit control for a column.
        /// </summary>
        ITreeEditControlFactory EditControlFactory { get; }
    }
}
