using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Forms
{
	/// <summary>
	/// Children of a tree list view item, or the root items of a tree list view. Items added to a
	/// collection that is shown (the root, or the children of an expanded, visible item) get their
	/// rows in the list view at once, below the previous sibling and its open sub tree. A collection
	/// made with the public constructor belongs to no tree and only keeps the items.
	/// </summary>
	public class TreeListViewItemCollection : IEnumerable
	{
		#region TreeListViewItemEventArgs
		/// <summary>
		/// Names the item added to or removed from the collection.
		/// </summary>
		public class TreeListViewItemEventArgs : EventArgs
		{
			private TreeListViewItem item;

			public TreeListViewItemEventArgs( TreeListViewItem item )
			{
				this.item = item;
			}

			public TreeListViewItem Item
			{
				get { return item; }
			}
		}
		#endregion

		#region TreeListViewItemCollectionComparer
		/// <summary>
		/// Compares items by the text of one column. SortOrder None makes all items equal, so
		/// nothing is reordered.
		/// </summary>
		[Serializable]
		public class TreeListViewItemCollectionComparer : ITreeListViewItemComparer
		{
			private SortOrder sortOrder = SortOrder.Ascending;
			private int column;

			public TreeListViewItemCollectionComparer()
			{
			}

			public TreeListViewItemCollectionComparer( SortOrder sortOrder, int column )
			{
				this.sortOrder = sortOrder;
				this.column = column;
			}

			public SortOrder SortOrder
			{
				get { return sortOrder; }
				set { sortOrder = value; }
			}

			public int Column
			{
				get { return column; }
				set { column = value; }
			}

			public int Compare( object x, object y )
			{
				if( sortOrder == SortOrder.None )
					return 0;
				int result = string.Compare( GetText( (ListViewItem)x ), GetText( (ListViewItem)y ), StringComparison.CurrentCulture );
				return sortOrder == SortOrder.Ascending ? result : -result;
			}

			private string GetText( ListViewItem item )
			{
				if( column == 0 )
					return item.Text;
				// Items without that column sort as empty text.
				return column < item.SubItems.Count ? item.SubItems[column].Text : string.Empty;
			}
		}
		#endregion

		private List<TreeListViewItem> list = new List<TreeListViewItem>();
		private TreeListViewBase tree;
		private TreeListViewItem owner;

		public event EventHandler<TreeListViewItemEventArgs> ItemAdded;
		public event EventHandler<TreeListViewItemEventArgs> ItemRemoved;

		/// <summary>
		/// A plain list of items that belongs to no tree; adding items to it leaves their place in
		/// the tree as it is.
		/// </summary>
		public TreeListViewItemCollection()
		{
		}

		internal TreeListViewItemCollection( TreeListViewBase tree )
		{
			this.tree = tree;
		}

		internal TreeListViewItemCollection( TreeListViewItem owner )
		{
			this.owner = owner;
		}

		/// <summary>
		/// The tree the collection belongs to, null if it is not (yet) part of one.
		/// </summary>
		internal TreeListViewBase Tree
		{
			get { return tree != null ? tree : ( owner != null ? owner.Tree : null ); }
		}

		/// <summary>
		/// The item whose children these are; null for the root items of a tree.
		/// </summary>
		internal TreeListViewItem Owner
		{
			get { return owner; }
		}

		private bool Owned
		{
			get { return tree != null || owner != null; }
		}

		/// <summary>
		/// True while the items of this collection have rows in the list view.
		/// </summary>
		private bool ShowsRows
		{
			get { return tree != null || ( owner != null && owner.IsExpanded && owner.Visible ); }
		}

		public int Count
		{
			get { return list.Count; }
		}

		public TreeListViewItem this[int index]
		{
			get { return list[index]; }
		}

		/// <summary>
		/// Appends the item, or puts it in its sorted place while the tree sorts.
		/// </summary>
		public void Add( TreeListViewItem item )
		{
			int index = list.Count;
			TreeListViewBase t = Tree;
			if( t != null && t.Comparer != null && t.Comparer.SortOrder != SortOrder.None )
			{
				index = 0;
				while( index < list.Count && t.Comparer.Compare( list[index], item ) <= 0 )
					index++;
			}
			MyInsert( index, item );
		}

		public void AddRange( TreeListViewItem[] items )
		{
			foreach( TreeListViewItem item in items )
				Add( item );
		}

		public void Insert( int index, TreeListViewItem item )
		{
			MyInsert( index, item );
		}

		/// <summary>
		/// Inserts the item at index, whatever the sort order, and shows its row (and the rows of
		/// its expanded sub tree) when the collection is shown.
		/// </summary>
		public void MyInsert( int index, TreeListViewItem item )
		{
			if( Owned )
			{
				int row = -1;
				if( ShowsRows )
				{
					if( index > 0 )
						row = list[index - 1].RowAfterSubTree;
					else
						row = owner != null ? owner.Index + 1 : 0;
				}
				item.container = this;
				list.Insert( index, item );
				if( row >= 0 )
					Tree.InsertRows( item, row );
			}
			else
				list.Insert( index, item );

			if( ItemAdded != null )
				ItemAdded( this, new TreeListViewItemEventArgs( item ) );
		}

		public void Remove( TreeListViewItem item )
		{
			int index = list.IndexOf( item );
			if( index >= 0 )
				RemoveAt( index );
		}

		/// <summary>
		/// Takes the item and its sub tree out of the collection and off the list view. The
		/// item's own Remove is not called.
		/// </summary>
		public void RemoveAt( int index )
		{
			TreeListViewItem item = list[index];
			list.RemoveAt( index );
			if( Owned )
			{
				item.RemoveRows();
				if( item.container == this )
					item.container = null;
			}

			if( ItemRemoved != null )
				ItemRemoved( this, new TreeListViewItemEventArgs( item ) );
		}

		public void Clear()
		{
			TreeListViewItem[] items = list.ToArray();
			list.Clear();
			if( Owned )
			{
				// The root's rows are all rows of the list view.
				if( tree != null )
					tree.VisibleItems.Clear();
				foreach( TreeListViewItem item in items )
				{
					if( tree == null )
						item.RemoveRows();
					if( item.container == this )
						item.container = null;
				}
			}

			if( ItemRemoved != null )
				foreach( TreeListViewItem item in items )
					ItemRemoved( this, new TreeListViewItemEventArgs( item ) );
		}

		public int IndexOf( TreeListViewItem item )
		{
			return list.IndexOf( item );
		}

		/// <summary>
		/// Position of the item among its siblings, -1 if it is not in this collection.
		/// </summary>
		public int GetIndexOf( TreeListViewItem item )
		{
			return list.IndexOf( item );
		}

		public TreeListViewItem[] ToArray()
		{
			return list.ToArray();
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
