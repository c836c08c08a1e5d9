using System;
using System.Drawing;

namespace System.Windows.Forms
{
	/// <summary>
	/// ListView holding a tree. Items are the root items; the rows of the list view (VisibleItems)
	/// are the items whose parents are all expanded, in tree order. Mouse and key input is turned
	/// into OnLButtonDown, KeyPressed and OnItemDblHit, which derived trees override.
	/// </summary>
	public class TreeListViewBase : ListView
	{
		private const int WM_KEYDOWN = 0x100;
		private const int WM_LBUTTONDOWN = 0x201;
		private const int WM_LBUTTONDBLCLK = 0x203;

		private TreeListViewItemCollection items;
		private TreeListViewExpandMethod expandMethod = TreeListViewExpandMethod.EntireItemDbleClick;
		private ITreeListViewItemComparer comparer;
		/// <summary>
		/// Set while WndProc hands a mouse message to the list view, so the OnMouseDown and
		/// OnMouseDoubleClick calls made from it are not handled a second time.
		/// </summary>
		private bool inMouseMessage;

		/// <summary>
		/// Raised on a double-click below the rows, where no item is hit.
		/// </summary>
		public event EventHandler CreateEntryDblClicked;

		public TreeListViewBase()
		{
			items = new TreeListViewItemCollection( this );
			comparer = new TreeListViewItemCollection.TreeListViewItemCollectionComparer( SortOrder.None, 0 );
			View = View.Details;
		}

		/// <summary>
		/// The rows shown: every item whose parents are all expanded, in tree order.
		/// </summary>
		public ListView.ListViewItemCollection VisibleItems
		{
			get { return base.Items; }
		}

		/// <summary>
		/// The root items of the tree.
		/// </summary>
		public new TreeListViewItemCollection Items
		{
			get { return items; }
		}

		public new TreeListViewItem FocusedItem
		{
			get { return base.FocusedItem as TreeListViewItem; }
			set { base.FocusedItem = value; }
		}

		/// <summary>
		/// The selected rows at the time of the call.
		/// </summary>
		public new SelectedTreeListViewItemCollection SelectedItems
		{
			get
			{
				ListView.SelectedListViewItemCollection selected = base.SelectedItems;
				TreeListViewItem[] result = new TreeListViewItem[selected.Count];
				for( int i = 0; i < result.Length; i++ )
					result[i] = (TreeListViewItem)selected[i];
				return new SelectedTreeListViewItemCollection( result );
			}
		}

		/// <summary>
		/// Which mouse gesture expands and collapses items.
		/// </summary>
		public TreeListViewExpandMethod ExpandMethod
		{
			get { return expandMethod; }
			set { expandMethod = value; }
		}

		/// <summary>
		/// Orders the items that Add puts into the tree while its SortOrder is not None.
		/// </summary>
		public ITreeListViewItemComparer Comparer
		{
			get { return comparer; }
			set { comparer = value; }
		}

		/// <summary>
		/// The sort order of the Comparer; the rows of the list view itself are never sorted, as
		/// they follow the tree.
		/// </summary>
		public new SortOrder Sorting
		{
			get { return comparer != null ? comparer.SortOrder : SortOrder.None; }
			set
			{
				if( comparer != null )
					comparer.SortOrder = value;
			}
		}

		/// <summary>
		/// Removes all items and columns.
		/// </summary>
		public new void Clear()
		{
			items.Clear();
			base.Clear();
		}

		/// <summary>
		/// Row of VisibleItems at the point (client coordinates), -1 if none.
		/// </summary>
		public int ItemHit( Point pt )
		{
			ListViewItem top = TopItem;
			for( int i = top != null ? top.Index : 0; i < base.Items.Count; i++ )
			{
				Rectangle bounds = GetItemRect( i );
				if( bounds.Top > pt.Y )
					break;
				if( pt.Y < bounds.Bottom )
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Makes the row at index the only selected row and the focused one, and scrolls it into view.
		/// </summary>
		public void SingleSelect( int index )
		{
			ListView.SelectedListViewItemCollection selected = base.SelectedItems;
			ListViewItem[] old = new ListViewItem[selected.Count];
			selected.CopyTo( old, 0 );
			foreach( ListViewItem item in old )
				item.Selected = false;

			ListViewItem row = base.Items[index];
			row.Selected = true;
			row.Focused = true;
			// Scrolling needs the list shown in a window; before that there is nothing to scroll
			// (Mono's list view, not laid out yet, throws then).
			if( IsHandleCreated && Visible && Parent != null )
				row.EnsureVisible();
		}

		/// <summary>
		/// Shows item at row and, if it is expanded, the rows of its sub tree below it. Returns
		/// the row after the last one inserted.
		/// </summary>
		internal int InsertRows( TreeListViewItem item, int row )
		{
			base.Items.Insert( row++, item );
			if( item.IsExpanded )
				foreach( TreeListViewItem child in item.Items )
					row = InsertRows( child, row );
			return row;
		}

		/// <summary>
		/// Left button pressed at pt (client coordinates). Returns true when the click was used up
		/// and the list view must not handle it.
		/// </summary>
		protected virtual bool OnLButtonDown( Point pt )
		{
			return false;
		}

		/// <summary>
		/// A key went down. Returns false when the key was handled and must not be passed on to the
		/// list view. The base opens the focused item with Right or +, and closes it with Left or -.
		/// </summary>
		protected virtual bool KeyPressed( Keys key )
		{
			TreeListViewItem item = FocusedItem;
			if( item == null )
				return true;
			switch( key )
			{
				case Keys.Right:
				case Keys.Add:
					if( item.DrawPlus && !item.IsExpanded )
					{
						item.Expand();
						return false;
					}
					break;
				case Keys.Left:
				case Keys.Subtract:
					if( item.IsExpanded )
					{
						item.Collapse();
						return false;
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// An item was double-clicked; called after it was expanded or collapsed by ExpandMethod.
		/// </summary>
		protected virtual void OnItemDblHit( TreeListViewItem item )
		{
		}

		protected virtual void OnCreateEntryDblClicked( EventArgs e )
		{
			if( CreateEntryDblClicked != null )
				CreateEntryDblClicked( this, e );
		}

		/// <summary>
		/// Hands the message to the list view itself, past the tree's own handling.
		/// </summary>
		protected void InvokeTreeListViewWndProc( ref Message m )
		{
			base.WndProc( ref m );
		}

		protected override void WndProc( ref Message m )
		{
			switch( m.Msg )
			{
				case WM_KEYDOWN:
					if( !KeyPressed( (Keys)(int)m.WParam ) )
						return;
					break;
				case WM_LBUTTONDOWN:
					if( LButtonDown( PointFromLParam( m.LParam ) ) )
						return;
					inMouseMessage = true;
					try
					{
						base.WndProc( ref m );
					}
					finally
					{
						inMouseMessage = false;
					}
					return;
				case WM_LBUTTONDBLCLK:
					inMouseMessage = true;
					try
					{
						base.WndProc( ref m );
					}
					finally
					{
						inMouseMessage = false;
					}
					DblClick( PointFromLParam( m.LParam ) );
					return;
			}
			base.WndProc( ref m );
		}

		/// <summary>
		/// Where the rows are a child window of the list view (Mono), their clicks reach the tree
		/// only as OnMouseDown calls.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
			if( !inMouseMessage && e.Button == MouseButtons.Left && e.Clicks == 1 )
				LButtonDown( e.Location );
			base.OnMouseDown( e );
		}

		protected override void OnMouseDoubleClick( MouseEventArgs e )
		{
			if( !inMouseMessage && e.Button == MouseButtons.Left )
				DblClick( e.Location );
			base.OnMouseDoubleClick( e );
		}

		private static Point PointFromLParam( IntPtr lParam )
		{
			int value = (int)(long)lParam;
			return new Point( (short)( value & 0xFFFF ), (short)( ( value >> 16 ) & 0xFFFF ) );
		}

		private bool LButtonDown( Point pt )
		{
			if( OnLButtonDown( pt ) )
				return true;
			if( expandMethod == TreeListViewExpandMethod.SingleClick )
			{
				int index = ItemHit( pt );
				if( index != -1 )
				{
					TreeListViewItem item = (TreeListViewItem)base.Items[index];
					// The click still selects the item.
					if( item.DrawPlus )
						Toggle( item, false );
				}
			}
			return false;
		}

		private void DblClick( Point pt )
		{
			int index = ItemHit( pt );
			if( index == -1 )
			{
				OnCreateEntryDblClicked( EventArgs.Empty );
				return;
			}
			TreeListViewItem item = (TreeListViewItem)base.Items[index];
			bool toggle;
			switch( expandMethod )
			{
				case TreeListViewExpandMethod.IconDbleClick:
					toggle = GetItemRect( index, ItemBoundsPortion.Icon ).Contains( pt );
					break;
				case TreeListViewExpandMethod.EntireItemDbleClick:
				case TreeListViewExpandMethod.AllLevels:
					toggle = true;
					break;
				case TreeListViewExpandMethod.ItemOnlyDbleClick:
					toggle = Columns.Count == 0 || pt.X < item.Bounds.Left + Columns[0].Width;
					break;
				default:
					toggle = false;
					break;
			}
			if( toggle && item.DrawPlus )
				Toggle( item, expandMethod == TreeListViewExpandMethod.AllLevels );
			OnItemDblHit( item );
		}

		private void Toggle( TreeListViewItem item, bool allLevels )
		{
			if( item.IsExpanded )
				item.Collapse();
			else if( allLevels )
				item.ExpandAll();
			else
				item.Expand();
		}
	}
}
