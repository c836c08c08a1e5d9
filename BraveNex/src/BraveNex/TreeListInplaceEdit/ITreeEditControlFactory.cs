namespace BraveNex.TreeListInplaceEdit
{
	/// <summary>
	/// Summary description for ITreeEditControlFactory.
	/// </summary>
	public interface ITreeEditControlFactory
	{
		/// <summary>
		/// Builds the edit control for one cell of the item.
		/// </summary>
		ITreeEditControl Create(IEditableTreeItem item, int column);
	}
}
