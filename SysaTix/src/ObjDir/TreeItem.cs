using System;
using System.Windows.Forms;
using BraveNex.TreeListInplaceEdit;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// Summary description for TreeItem.
	/// </summary>
	public class TreeItem : TreeListViewItem, IEditableTreeItem
	{
		//ctor
		public TreeItem(string text) : base(text)
		{
		}

		//ctor
		public TreeItem(string text, int imageindex) : base(text, imageindex)
		{
		}

		/// <summary>
		/// Gets the factory for the ITreeListInplaceEdit object used to
		/// edit columns of this tree item.
		/// Default is null.
		/// </summary>
		public ITreeEditControlFactory EditControlFactory
		{
			// Null means no in-place editor is offered for any column.
			get { return null;}
		}

		/// <summary>
		/// Called when the the Sub item at 'column' gets edited
		/// Default is sub item will not be edited.
		/// </summary>
		/// <param name="column">Index of column to edit</param>
		/// <returns>True if editing can start</returns>
		public bool Edit(int column)
		{
			// Returning false refuses editing of every column.
			return false;
		}

		/// <summary>
		/// Called when an column edit is finished
		/// Default does nothing.
		/// </summary>
		/// <param name="column">Index of edited column</param>
		/// <param name="text">Text to set the subitem to</param>
		public void OnEndEdit(int column, string text)
		{
		}

		/// <summary>
		/// Gets the tree ListView for downcasing convenience
		/// </summary>
		public ObjDirTree ListView
		{
			// Throws InvalidCastException if the item sits in a list view that is not an
			// ObjDirTree.
			get {	return (ObjDirTree)base.ListView;}
		}

		/// <summary>
		/// Called when an item gets removed from the list.
		/// Releases all acquired references to the ObjectInfoBase derived
		/// object it is representing.
		/// </summary>
		public override void Remove()
		{
			// OnRemove runs first, while the item is still attached, so derived classes can
			// unsubscribe before removal.
			OnRemove();
			base.Remove();
		}

		/// <summary>
		/// virtual OnRemove() method to override for derived classes
		/// </summary>
		public virtual void OnRemove()
		{
		}
	}
}
