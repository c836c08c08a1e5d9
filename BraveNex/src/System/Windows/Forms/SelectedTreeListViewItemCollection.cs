using System;
using System.Collections;

namespace System.Windows.Forms
{
	/// <summary>
	/// The selected rows of a tree list view, taken when the collection is made. Changing the
	/// selection afterwards does not change it; read SelectedItems again for the new selection.
	/// </summary>
	public class SelectedTreeListViewItemCollection : IEnumerable
	{
		private TreeListViewItem[] items;

		internal SelectedTreeListViewItemCollection( TreeListViewItem[] items )
		{
			this.items = items;
		}

		public int Count
		{
			get { return items.Length; }
		}

		public TreeListViewItem this[int index]
		{
			get { return items[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
