using System;

namespace System.Windows.Forms
{
	/// <summary>
	/// Tells which item was expanded or collapsed and what caused it.
	/// </summary>
	public class TreeListViewEventArgs : EventArgs
	{
		private TreeListViewItem item;
		private TreeListViewAction action;

		public TreeListViewEventArgs( TreeListViewItem item, TreeListViewAction action )
		{
			this.item = item;
			this.action = action;
		}

		public TreeListViewItem Item
		{
			get { return item; }
		}

		public TreeListViewAction Action
		{
			get { return action; }
		}
	}

	/// <summary>
	/// Raised before an item expands or collapses; setting Cancel stops it.
	/// </summary>
	public class TreeListViewCancelEventArgs : TreeListViewEventArgs
	{
		private bool cancel;

		public TreeListViewCancelEventArgs( TreeListViewItem item, TreeListViewAction action )
			: base( item, action )
		{
		}

		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}
	}
}
