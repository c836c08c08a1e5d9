using System;
using System.Windows.Forms;
using System.Drawing;

namespace BraveNex.TreeListInplaceEdit
{
	/// <summary>
	/// Summary description for EditableTree.
    /// Now allows you to add a ITreeEditControlFactory to control
    /// what control is used to edit this Tree's items.
	/// </summary>
	public abstract class EditableTree : TreeListView
	{
		public ITreeEditControl InPlaceEditControl;
		private Timer DblClkTimer = new Timer();
		private int ClkColumn;
		private int ClkX;

		public EditableTree()
		{
			DblClkTimer.Tick += new EventHandler(DblClkTimeElapsed);
			DblClkTimer.Interval = SystemInformation.DoubleClickTime;
		}

		/// <summary>
		/// A click on the focused item's cell starts the double-click timer; the edit box opens
		/// only if no double-click arrives before it fires. A click on the cell already being
		/// edited reopens at once.
		/// </summary>
		protected override bool OnLButtonDown(Point pt)
		{
			int nItem;
			int nSub;
			DblClkTimer.Stop();
			if(base.OnLButtonDown(pt))
			{
				return true;
			}
			if(!ColumnHit(pt,out nSub))
				return false;
			nItem = ItemHit(pt);
			if(nItem==-1)
				return false;
			if(nSub>=VisibleItems[nItem].SubItems.Count)
				return false;
			IEditableTreeItem item = (IEditableTreeItem)VisibleItems[nItem];
			bool sameControl = false;
			if(InPlaceEditControl!=null)
			{
				// If the user clicks on the same box of the item that's
				// already in edit mode, we don't have to close it
				// and restart it.  We only need to move the caret.
                ITreeEditControl box = InPlaceEditControl;
				// Compare before closing, because Close clears InPlaceEditControl on the tree.
				sameControl = box.Item == item;
				// Close the editbox with the current text
				box.Close(false);
			}
			// Only a second click on an already focused item starts editing; the first click just
			// focuses it.
			if(!((TreeListViewItem)item).Focused)
				return false;
			// Remember the properties of the click.  We'll need them in
			// the timer event.
			ClkColumn = nSub;
			ClkX = pt.X;
			if(sameControl)
			{
				OpenEditBox();
				return true;
			}
			else
			{
				DblClkTimer.Start();
			}
			return false;
		}

		/// <summary>
		/// Fires once per click, since it stops itself before opening the box.
		/// </summary>
		private void DblClkTimeElapsed(object sender,EventArgs e)
		{
			DblClkTimer.Stop();
			OpenEditBox();
		}

		protected void OpenEditBox()
		{
			// Editing needs exactly one selected item; none or several does nothing.
			if(SelectedItems.Count!=1)
				return;
            ((IEditableTreeItem)SelectedItems[0]).Edit(ClkColumn);
			if(InPlaceEditControl!=null && InPlaceEditControl is EditableTreeItem.InplaceEditBox)
			{
				// Position the edit box caret at the click
				((EditableTreeItem.InplaceEditBox)InPlaceEditControl).SetCaretX(
					ClkX - ((Control)InPlaceEditControl).Left);
			}
		}

		protected override void WndProc(ref Message m)
		{
			// A double-click cancels the pending edit so it can reach the base control instead.
			if(m.Msg==0x203/*WM_LBUTTONDBLCLK*/)
			{
				DblClkTimer.Stop();
			}
			base.WndProc (ref m);
		}

		protected void StopDblClkTimer()
		{
			DblClkTimer.Stop();
		}

		protected bool ColumnHit(Point pt,out int column)
		{
			column = 0;
			// Columns are laid out from the left edge shifted by the horizontal scroll. Example:
			// scroll 30 with widths 100 and 80 gives column 0 at -30..70 and column 1 at 70..150.
			int scrollXOffset = -GetScrollPos();
			for(int i=0;i<Columns.Count;i++)
			{
				// Points exactly on a column border match no column.
				if(pt.X>scrollXOffset && pt.X<scrollXOffset+Columns[i].Width)
				{
					column = i;
					return true;
				}
				scrollXOffset += Columns[i].Width;
			}
			return false;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
            // Close the editbox without updating
			if(InPlaceEditControl!=null)
				InPlaceEditControl.Close(false);
			base.OnMouseWheel (e);
		}

        public abstract ITreeEditControlFactory EditControlFactory { get; }
	}
}
