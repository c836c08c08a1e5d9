/*
 * Lets the user edit a node's column text in place by laying a per-column TextBox over the cell. A
 * left click on an already selected item starts a timer that runs for the system double-click
 * time. If no second click arrives before the tick, editing starts; otherwise the clicks go to the
 * base tree. Enter, validation, focus loss or a click on empty space ends the edit, and Escape
 * cancels it.
 */
#region using...
using System;
using System.Windows.Forms;
using System.Drawing;
#endregion

namespace BravoVel {

    public class BradanorEditTree: Tree {

		#region private fields...
		/// <summary>
		/// Set when a second hit arrives while waiting, so the pending tick will not start an edit.
		/// </summary>
		private bool dblClk;
		/// <summary>
		/// True from the first qualifying click until the timer ticks.
		/// </summary>
		private bool waitForDblClk;

		/// <summary>
		/// One box per column, created on first edit; a null entry means that column cannot be
		/// edited.
		/// </summary>
		private TextBox[] textBox;
		private TextBox actTextBox;

		protected bool editing;
		private INode editingItem;
		private int editingColumn;

		private Timer DblClkTimer=new Timer();

		private const int WM_LBUTTONDOWN=0x201;  //513
		private const int WM_LBUTTONUP=0x202;    //514

        /// <summary>
        /// Keeps the first click's arguments so the timer tick can start the edit later with the
        /// same position and cell.
        /// </summary>
        struct EditParams {
         public int x, y, column;
         public bool dbl;
         public INode [] hitPath;
         public Rectangle rcColumn;

         public void Set(int x,int y, bool dbl, INode [] hitPath, int column, Rectangle rcColumn) {
            this.x=x;
            this.y=y;
            this.dbl=dbl;
            this.hitPath=hitPath;
            this.column=column;
            this.rcColumn=rcColumn;
         }

        };

        EditParams editParams;

		[System.Runtime.InteropServices.DllImport("user32.dll")]

        static private extern int SendMessage(
                IntPtr hWnd, // handle to destination window
                int Msg, // message
                int wParam, // first message parameter
                int lParam // second message parameter
                );

        #endregion

        public BradanorEditTree() {
            DblClkTimer.Tick += new EventHandler(DblClkTimer_Tick);
            // Because the interval equals the system double-click time, a tick means no second
            // click came in time.
            DblClkTimer.Interval=SystemInformation.DoubleClickTime;
        }

		#region item hit handler...
		protected override void OnHitItem(int x,int y, bool dbl, bool hitPlusMinus, INode[] hitPath, int column, Rectangle rcColumn, MouseButtons button) {

			// A hit while waiting counts as a double click and goes to the base tree, never to
			// editing.
			if(waitForDblClk) {
				dblClk=true;
				base.OnHitItem(x, y, dbl, hitPlusMinus, hitPath, column, rcColumn, button);
			}
			else {
                // Any open edit is ended before the new click is handled.
                if(editing) EndEdit();

				// Only a single left click on an already selected node, outside the plus/minus
				// box, can lead to editing; every other hit goes to the base tree.
				if(!IsSelected(hitPath) | dbl | hitPlusMinus | button != MouseButtons.Left) {
					base.OnHitItem(x,y,dbl,hitPlusMinus, hitPath, column, rcColumn, button);
				}
				else
					if (!waitForDblClk) {
					dblClk=false;
					waitForDblClk=true;
                    editParams.Set(x,y,dbl, hitPath, column,rcColumn);
                    DblClkTimer.Start();
                }
                else {
					OnEdit(x,y,hitPath, column,rcColumn);
					base.OnHitItem(x,y,dbl,hitPlusMinus, hitPath, column, rcColumn, button);
				}
			}
		}
		#endregion

		protected override void OnNoneItemHit () {
			EndEdit();
			base.OnNoneItemHit();
		}

		#region public void set text editing idiom...
		public virtual void OnEdit(int x, int y, INode[] hitPath, int column, Rectangle rcColumn) {
			OnEdit(hitPath,column, rcColumn);
            if(actTextBox == null) return;
			// Sends lParam as x in the box's own coordinates with y as 0, so the caret lands where
			// the user clicked; a click at x=120 on a box with Left=52 sends 68.
			SendMessage(actTextBox.Handle, WM_LBUTTONDOWN, 0, x-actTextBox.Left);
			SendMessage(actTextBox.Handle, WM_LBUTTONUP, 0, x-actTextBox.Left); 
		}

		public virtual void OnEdit(INode[] hitPath, int column, int caretPos) {
		}

        void OnEdit(INode[] hitPath, int column, Rectangle rcColumn) {
			if(textBox==null) 
				CreateTextBoxes();

            // A column with no box is not editable, so the click is ignored.
            if(textBox[column] == null) return;

			editing=true;

			actTextBox=textBox[column];
            string[] s = new string [Columns.Count];

            // The last element of the hit path is the node that was clicked.
            editingItem=hitPath[hitPath.Length-1];
            editingColumn=column;
			editingItem.GetText(s);
			actTextBox.Text=s[column];
		
			actTextBox.Bounds=rcColumn;
			// The box moves 2 pixels right and loses 2 pixels of width, so its right edge stays on
			// the column's edge.
			actTextBox.Left+=2;
			actTextBox.Width-=2;
			
            ModifyTextBox(actTextBox,hitPath, column);

			actTextBox.Show();
			actTextBox.BringToFront();
			actTextBox.Focus();
			Invalidate();
		}
		#endregion 

		#region protected virtual void ModifyTextBox...
		protected virtual void ModifyTextBox(TextBox textBox, INode[] hitPath, int column) {
		}
		#endregion

		void CreateTextBoxes() {
			textBox=new TextBox[Columns.Count];
			for(int i=0;i<Columns.Count;i++) {
				textBox[i]=CreateTextBox(i);
				if(textBox[i] != null) {
					textBox[i].CausesValidation=true;
					textBox[i].AutoSize=false;
					textBox[i].BorderStyle=BorderStyle.None;
					textBox[i].BackColor=Color.LightBlue;
					textBox[i].Validated+=new EventHandler(textBox_Validated);
					textBox[i].KeyDown+=new KeyEventHandler(textBox_KeyDown);
                    textBox[i].LostFocus += new EventHandler(EditBox_LostFocus);
                    textBox[i].Font=GetColumnEditFont(i);
					textBox[i].Show();
					textBox[i].BringToFront();
					textBox[i].Focus();
					// The box ends hidden and focus goes back to the tree until an edit shows it.
					textBox[i].Hide();
					this.Focus();
					this.Invalidate();
					Controls.Add(textBox[i]);
				}
			};
		}

		#region protected virtual TextBox CreateTextBox...
		protected virtual TextBox CreateTextBox(int column) {
			return new TextBox();
		}

		protected virtual Font GetColumnEditFont(int column) {
			return Font;
		}
		#endregion
		
		/// <summary>
		/// Does nothing when no edit is open, so it can be called freely from click and key
		/// handlers.
		/// </summary>
		void EndEdit() {
			if (editing)
                EndEdit(editingItem, editingColumn);
		}
		
		protected virtual void EndEdit(INode editingItem, int editingColumn) {
                actTextBox.Hide();
                // Clearing the active box makes later LostFocus and Validated events from it be
                // ignored.
                actTextBox=null;

				editing=false;
				editingItem=null;
				editingColumn=-1;
				BringToFront();
				Focus();
				Invalidate();
		}
		
		#region protected virtual void CancelEdit...
		/// <summary>
		/// Neither this method nor EndEdit writes the text back, so derived classes can override
		/// them to commit or discard it.
		/// </summary>
		protected virtual void CancelEdit(INode editingItem, int column) {
			actTextBox.Hide();
			editing=false;
			editingItem=null;
			editingColumn=-1;
			BringToFront();
			Focus();
			Invalidate();			
		}
		#endregion

		#region public properties TextBox TextBox...
		public TextBox TextBox {
			get {
				return actTextBox;
			}
		}
		#endregion

		public INode EditingItem {
			get { 
				return editingItem;
			}
		}
		
		#region private void textBox_Validated...
		private void textBox_Validated (object sender, System.EventArgs e) {
			// Events from boxes that are not the active one are ignored.
			if (sender != actTextBox) return;

			EndEdit();
		}
		#endregion

		#region private void textBox_KeyDown...
		private void textBox_KeyDown (object sender, System.Windows.Forms.KeyEventArgs e) {
			if (sender != actTextBox) return;

			if (e.KeyCode == Keys.Enter) {
				EndEdit();
				// Marking the key handled stops the TextBox from processing Enter further.
				e.Handled=true;
                return;
            }

            if(e.KeyCode == Keys.Escape) {
				CancelEdit(editingItem, editingColumn);
				e.Handled=true;
			}
		}
		#endregion

        #region private void DblClkTimer_Tick...
        private void DblClkTimer_Tick (object sender, System.EventArgs e) {
            // Stopping first makes the timer fire only once per click.
            DblClkTimer.Stop();
            waitForDblClk=false;
            if (dblClk) return;
            OnEdit(editParams.x, editParams.y, editParams.hitPath, editParams.column, editParams.rcColumn);

        }
		#endregion

        #region private void EditBox_LostFocus...
        private void EditBox_LostFocus(object sender, EventArgs e) {
            // Ignores focus loss once the edit has ended, when the box is hidden or already
            // cleared, and from other boxes.
            if(actTextBox==null || !actTextBox.Visible || actTextBox != sender) return;
            EndEdit();
        }
        #endregion

	}
}
