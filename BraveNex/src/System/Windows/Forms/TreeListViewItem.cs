using System;
using System.Drawing;

namespace System.Windows.Forms
{
	/// <summary>
	/// Item of a TreeListView. It has child items (Items) that have rows in the list view only
	/// while the item is expanded and shown itself.
	/// </summary>
	public class TreeListViewItem : ListViewItem
	{
		private TreeListViewItemCollection items;
		private bool expanded;
		/// <summary>
		/// The collection of the tree that holds this item; set by that collection.
		/// </summary>
		internal TreeListViewItemCollection container;

		public TreeListViewItem()
		{
			items = new TreeListViewItemCollection( this );
		}

		public TreeListViewItem( string text )
			: base( text )
		{
			items = new TreeListViewItemCollection( this );
		}

		public TreeListViewItem( string text, int imageIndex )
			: base( text, imageIndex )
		{
			items = new TreeListViewItemCollection( this );
		}

		/// <summary>
		/// The tree this item belongs to, also while its row is hidden under a collapsed parent;
		/// null while the item is in no tree.
		/// </summary>
		public new TreeListView ListView
		{
			get { return Tree as TreeListView; }
		}

		internal TreeListViewBase Tree
		{
			get { return container != null ? container.Tree : null; }
		}

		/// <summary>
		/// The item this one is a child of; null for a root item.
		/// </summary>
		public TreeListViewItem Parent
		{
			get { return container != null ? container.Owner : null; }
		}

		/// <summary>
		/// The collection holding this item: the parent's Items, or the tree's Items for a root item.
		/// </summary>
		public TreeListViewItemCollection Container
		{
			get { return container; }
		}

		public TreeListViewItemCollection Items
		{
			get { return items; }
		}

		/// <summary>
		/// Depth in the tree: 0 for a root item.
		/// </summary>
		public int Level
		{
			get { return Parent == null ? 0 : Parent.Level + 1; }
		}

		public bool IsExpanded
		{
			get { return expanded; }
		}

		/// <summary>
		/// True while the item has a row in the list view.
		/// </summary>
		public bool Visible
		{
			get { return base.ListView != null; }
		}

		/// <summary>
		/// Whether the plus/minus box is drawn; by default when the item has children.
		/// </summary>
		public virtual bool DrawPlus
		{
			get { return items.Count > 0; }
		}

		/// <summary>
		/// The picture of ImageIndex in the tree's SmallImageList; null when there is none.
		/// </summary>
		public Image Icon
		{
			get
			{
				TreeListViewBase tree = Tree;
				if( tree == null || tree.SmallImageList == null )
					return null;
				int index = ImageIndex;
				if( index < 0 || index >= tree.SmallImageList.Images.Count )
					return null;
				return tree.SmallImageList.Images[index];
			}
		}

		public virtual void DrawItemIcon( Graphics graphics, Image image, int x, int y )
		{
			graphics.DrawImage( image, x, y, image.Width, image.Height );
		}

		/// <summary>
		/// True if item lies anywhere below this item.
		/// </summary>
		public bool IsAParentOf( TreeListViewItem item )
		{
			for( TreeListViewItem parent = item.Parent; parent != null; parent = parent.Parent )
				if( parent == this )
					return true;
			return false;
		}

		/// <summary>
		/// Opens the item: OnBeforeExpand may still fill or cancel it, then the children's rows are
		/// shown below the item if the item is shown.
		/// </summary>
		public void Expand()
		{
			if( expanded )
				return;
			TreeListViewCancelEventArgs before = new TreeListViewCancelEventArgs( this, TreeListViewAction.Expand );
			OnBeforeExpand( before );
			if( before.Cancel )
				return;
			expanded = true;
			TreeListView tree = ListView;
			if( Visible && tree != null )
			{
				tree.BeginUpdate();
				try
				{
					int row = Index + 1;
					foreach( TreeListViewItem item in items )
						row = tree.InsertRows( item, row );
				}
				finally
				{
					tree.EndUpdate();
				}
			}
			OnAfterExpand( new TreeListViewEventArgs( this, TreeListViewAction.Expand ) );
		}

		/// <summary>
		/// Expands the item and every item below it that has a plus box.
		/// </summary>
		internal void ExpandAll()
		{
			Expand();
			if( !expanded )
				return;
			foreach( TreeListViewItem item in items.ToArray() )
				if( item.DrawPlus )
					item.ExpandAll();
		}

		/// <summary>
		/// Closes the item unless OnBeforeCollapse cancels it; the rows of its sub tree leave the
		/// list view, the children stay (OnAfterCollapse may drop them).
		/// </summary>
		public void Collapse()
		{
			if( !expanded )
				return;
			TreeListViewCancelEventArgs before = new TreeListViewCancelEventArgs( this, TreeListViewAction.Collapse );
			OnBeforeCollapse( before );
			if( before.Cancel )
				return;
			expanded = false;
			TreeListView tree = ListView;
			if( Visible && tree != null )
			{
				tree.BeginUpdate();
				try
				{
					foreach( TreeListViewItem item in items )
						item.RemoveRows();
				}
				finally
				{
					tree.EndUpdate();
				}
			}
			OnAfterCollapse( new TreeListViewEventArgs( this, TreeListViewAction.Collapse ) );
		}

		/// <summary>
		/// Takes the item out of its collection and its sub tree off the list view.
		/// </summary>
		public override void Remove()
		{
			if( container != null )
				container.Remove( this );
			else
				base.Remove();
		}

		/// <summary>
		/// Removes the rows of this item and of its sub tree from the list view.
		/// </summary>
		internal void RemoveRows()
		{
			if( base.ListView != null )
				base.Remove();
			foreach( TreeListViewItem item in items )
				item.RemoveRows();
		}

		/// <summary>
		/// The list view row just below the rows of this item and its open sub tree.
		/// </summary>
		internal int RowAfterSubTree
		{
			get
			{
				TreeListViewItem last = this;
				while( last.expanded && last.items.Count > 0 )
					last = last.items[last.items.Count - 1];
				return last.Index + 1;
			}
		}

		public virtual void OnBeforeExpand( TreeListViewCancelEventArgs e )
		{
		}

		public virtual void OnAfterExpand( TreeListViewEventArgs e )
		{
		}

		public virtual void OnBeforeCollapse( TreeListViewCancelEventArgs e )
		{
		}

		public virtual void OnAfterCollapse( TreeListViewEventArgs e )
		{
		}
	}
}
