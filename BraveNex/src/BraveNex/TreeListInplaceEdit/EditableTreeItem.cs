using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BraveNex.TreeListInplaceEdit
{
	/// <summary>
	/// Summary description for EditableTreeItem.
	/// </summary>
	public class EditableTreeItem : TreeListViewItem,IEditableTreeItem
	{

        public EditableTreeItem(string text) : 
            base(text)
		{
		}
        public EditableTreeItem(string text, int imageindex) : 
            base(text, imageindex)
        { 
        }
		public bool Edit(int column)
		{
			return Edit(column,0);
		}
		public virtual bool Edit(int column,int caretPos)
		{
			// Hidden selection keeps the item's highlight from showing through the borderless box.
			ListView.HideSelection = true;
			// Unselect all other items
			foreach (TreeListViewItem item in ListView.SelectedItems)
			{
				item.Selected = false;
			}
			Selected = true;
			Focused = true;
			// The edit box is based on a singleline textbox.
			// The only difference is that's it's borderless and
			// overlaps the item's text.
			InplaceEditBox box = CreateEditBox(column);
			// Caret position is set before the box is added and shown.
			box.Select(caretPos,0);
			ListView.Controls.Add(box);
			((EditableTree)ListView).InPlaceEditControl = box;
			box.Visible = true;
			box.Focus();
			return true;
		}

		/// <summary>
		/// Any factory result that is not an InplaceEditBox makes the final cast throw.
		/// </summary>
		private InplaceEditBox CreateEditBox(int nSub)
		{
            // Get the rect for the edit control for this subitem.
			Rectangle rect = GetEditRect(nSub);
            // Generate an ITreeEditControl for that rect.
            ITreeEditControl box = EditControlFactory.Create(this, nSub);
            // The interface defines all we really need but we use extra properties
            // of an InPlaceEditBox so we cast to that.
			if(box is InplaceEditBox)
			{
                InplaceEditBox box2 = (InplaceEditBox)box;
                // To match the size of the item text, we need to resize.
				box2.AutoSize = false;
				// The TextBox looks better without borders
				box2.BorderStyle = BorderStyle.None;

                // Set its font to the font of this control
				if (nSub == 0)
					box2.Font = Font;
				else
					box2.Font = SubItems[nSub].Font;

                // Re-size the position of the edit control to fit the subitem rectangle.
				box2.Left = rect.Left + 1;
				box2.Top = rect.Top + 1;
                box2.Width = rect.Width - 2;
                // Change the height too.
				box2.Height = rect.Height - 2;
			}
            // Return the InPlaceEditBox.
            return (InplaceEditBox)box;
		}

        protected virtual Rectangle GetEditRect(int nSub)
        {
            // The text rect is shifted one pixel right and up; CreateEditBox then insets a further
            // pixel on each side.
            Rectangle rect = ListView.GetTextRect(this, nSub);
            return new Rectangle(rect.Left + 1, rect.Top - 1, rect.Width, rect.Height);
        }

		#region IEditable Members
		public virtual void OnEndEdit(int column,string text)
		{
		}
		#endregion

		/// <summary>
		/// Summary description for InplaceEditBox.
		/// </summary>
		public class InplaceEditBox : TextBox,ITreeEditControl
		{
            #region Event Handling "consts"
            private const int WM_LBUTTONDOWN = 0x201;
            private const int WM_LBUTTONUP = 0x202;
            #endregion
			private EditableTreeItem item;
			private int Column = 0;
			/// <summary>
			/// Guards Close(bool) so losing focus during close does not run it twice.
			/// </summary>
			private bool closed = false;

            #region ITreeEditControl Members
            public string Text
            {
                get { return base.Text; }
            }

            public IEditableTreeItem Item
            {
                get { return item; }
            }
            #endregion
            protected string origText = string.Empty;
            public InplaceEditBox(EditableTreeItem item, int column, string text)
            {
                this.item = item;
                this.Column = column;
                origText = text;
                base.Text = text;
            }
            protected void SetText(string text)
            {
                base.Text = text;
            }
            //The SendMessage function sends the specified message to a window or windows.
            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
            /// <summary>
            /// Later calls do nothing, so OnEndEdit fires at most once per box.
            /// </summary>
            public void Close(bool discard)
			{
				if(closed)
					return;
				closed = true;
                Close(discard, this.Text);
			}
			public virtual void Close(bool discard, string text)
			{
				// Test for detached editbox
				if(this.Parent==null)
					return;
				// Only the box the tree currently tracks detaches itself and restores selection
				// display.
				if(((EditableTree)Parent).InPlaceEditControl==this) //Test for detached editbox
				{
					System.Diagnostics.Trace.Write("Close\n");
					// Detach it from the application
					((EditableTree)Parent).HideSelection = false;
					((EditableTree)Parent).InPlaceEditControl = null;
					Parent.Controls.Remove(this);
				}

				// Call the application because finally the editing is over.
				if(!discard && text != origText)
				{
					// Call the application, catch any exceptions and drop them.
					try
					{
						Item.OnEndEdit(Column,text);
					}
					catch(Exception)
					{
					}
				}
			}
			#region Overrides
			/// <summary>
			/// Clicking elsewhere commits the edit instead of discarding it.
			/// </summary>
			protected override void OnLostFocus(EventArgs e)
			{
				Close(false);
			}

			/// <summary>
			/// x is relative to the box's left edge; lParam carries x with y zero.
			/// </summary>
			public void SetCaretX(int x)
			{
				//Dispatch a left-mouse down message to put the caret where we want it.
				SendMessage(this.Handle,WM_LBUTTONDOWN,0,x);
				//Dispatch an up message to finalize the setting.
				SendMessage(this.Handle,WM_LBUTTONUP,0,x);
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				Keys key = (Keys)e.KeyCode;
				switch(key)
				{
					case Keys.Enter:
					{
						// Marked handled so Enter does not reach the default key processing as a
						// key press.
						e.Handled = true;
						Close(false);
						base.OnKeyDown(e);
						break;
					}
					case Keys.Escape:
					{
						Close(true);
						break;
					}
					case Keys.Up:
					{
						System.Windows.Forms.ListView.ListViewItemCollection items = item.ListView.VisibleItems;
						int i = items.IndexOf(item);
						// The first visible row, or one not found, has no row above.
						if(i<=0)
							break;
						EditableTreeItem prev = (EditableTreeItem)items[i-1];
						// Skip rows that lack this column instead of moving to another column.
						if(Column>=prev.SubItems.Count)
							break;
						item.ListView.EnsureVisible(i-1);
						//Stop the repaint on the control to disable flashing
						((EditableTree)item.ListView).BeginUpdate(); 
						Close(false);
						// Caret index carries over to the new row's box.
						prev.Edit(Column,this.SelectionStart);
						((EditableTree)item.ListView).EndUpdate(); //reaenable repainting
						break;
					}
					case Keys.Down:
					{
						System.Windows.Forms.ListView.ListViewItemCollection items = item.ListView.VisibleItems;
						int i = items.IndexOf(item);
						if(i<0 || i+1>=items.Count)
							break;
						EditableTreeItem next = (EditableTreeItem)items[i+1];
						if(Column>=next.SubItems.Count)
							break;
						item.ListView.EnsureVisible(i+1);
						//Stop the repaint on the control to disable flashing
						((EditableTree)item.ListView).BeginUpdate(); 
						Close(false);
						next.Edit(Column,this.SelectionStart);
						((EditableTree)item.ListView).EndUpdate(); //reaenable repainting
						break;
					}
					case Keys.Tab:
					{
						e.Handled = true;
						// With a single cell Tab has nowhere to go.
						if(item.SubItems.Count<=1)
							break;
						//Stop the repaint on the ListView to disable flashing
						((EditableTree)item.ListView).BeginUpdate(); 
						try
						{
							if((ModifierKeys & Keys.Shift) == Keys.Shift)
							{
								int prev = Column;
								// Walks the columns backward, wrapping from 0 to the last; stops
								// after one full cycle or the first successful Edit.
								while((prev=prev-1) != Column)
								{
									if(prev<0)
										prev = item.SubItems.Count-1;
									Close(false);
									if(item.Edit(prev))
										break;
								}
							}
							else
							{
								int next = Column;
								// Walks forward, wrapping past the last column to 0.
								while((next=next+1) != Column)
								{
									if(next>=item.SubItems.Count)
										next = 0;
									Close(false);
									if(item.Edit(next))
										break;
								}
							}
						}
						finally
						{
							((EditableTree)item.ListView).EndUpdate(); //reaenable repainting
						}
						break;
					}
					default:
                    {
                        base.OnKeyDown(e);
                        break;
                    }
				}
			}
			protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
			{
                // Tab is caught here because the form would otherwise use it to move focus away
                // before OnKeyDown sees it.
                if(keyData==Keys.Tab ||
					keyData ==(Keys.Tab | Keys.Shift)) 
				{
					// Shift is read again from ModifierKeys inside OnKeyDown, so both keys arrive
					// as plain Tab.
					OnKeyDown(new KeyEventArgs(Keys.Tab));
					return true;
				}
				return base.ProcessCmdKey (ref msg, keyData);
			}
			#endregion
		}

		/// <summary>
		/// This class replaces NUL characters with a substitute character while
		/// editing and restores them when the edit is closed.
		/// </summary>
		public class ASCIIInplaceEditBox : InplaceEditBox
		{
			/// <summary>
			/// Base constructor already set the text; it is replaced here with NULs substituted.
			/// </summary>
			public ASCIIInplaceEditBox(EditableTreeItem item, int column, string text)
				: base(item,column,text)
            {
				// Limit the input to 8 characters.
				this.MaxLength = 8;
				SetText(text.Replace('\0',GetReplaceChar()));
			}
			/// <summary>
			/// The same replacement char is found again from origText, so the mapping is reversed
			/// exactly.
			/// </summary>
			public override void Close(bool discard,string text)
			{
				// Restore the original data.
				base.Close (discard,text.Replace(GetReplaceChar(),'\0'));
			}
			// Internal method to change some 0's to some other char and back again
			private char GetReplaceChar()
			{
				char ch = '\0';
				bool ok = false;
				while(!ok)
				{
					ch++;
					ok = true;
					// Look for a character that does not exist in the string.
                    for (int i = 0; i < this.origText.Length; i++)
                    {
                        if (this.origText[i] == ch)
                        {
							ok = false;
							break;
						}
					}
				}
				return ch;
			}
		}

        /// <summary>
        /// Generic way to return an ITreeEditControlFactory so each item knows how to edit itself
        /// </summary>
        public ITreeEditControlFactory EditControlFactory
        {
            get { return ((EditableTree)this.ListView).EditControlFactory; }
        }
    }
}
