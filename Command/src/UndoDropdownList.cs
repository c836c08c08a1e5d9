/*
 * Shows a borderless popup that lists command names with the newest first, and lets the mouse
 * choose how many commands to undo or redo. Hovering selects every row from the top down to the
 * pointer and stores that count in undoCount, which the label and GetUndoCount report. While the
 * pointer is outside the list, the list holds mouse capture so moves and releases there still
 * reach it. A release that is not on the scroll bar strip sets DialogResult and ends the popup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Command
{
        /// <summary>
        /// Popup list for choosing how many commands to undo or redo.
        /// </summary>
    public class UndoDropdownList : System.Windows.Forms.Form
    {
        private ICommand[] Commands;
        private System.Windows.Forms.ListBox UndoList;
        private System.Windows.Forms.Label UndoCount;
        /// <summary>
        /// Cleared by the first mouse-down or mouse-up, so only later releases choose a count.
        /// </summary>
        private bool ignoreFirstUp = true;
        /// <summary>
        /// Number of rows chosen, counted from the top row; 0 means nothing is chosen.
        /// </summary>
        private int undoCount = 0;
        private bool redo = false;

        private void InitializeComponent()
        {
            this.UndoCount = new System.Windows.Forms.Label();
            this.UndoList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // UndoCount
            // 
            this.UndoCount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.UndoCount.Location = new System.Drawing.Point(0, 272);
            this.UndoCount.Name = "UndoCount";
            this.UndoCount.Size = new System.Drawing.Size(320, 40);
            this.UndoCount.TabIndex = 0;
            this.UndoCount.Text = "Undo x Action(s)";
            this.UndoCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UndoList
            // 
            this.UndoList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.UndoList.ItemHeight = 16;
            this.UndoList.Location = new System.Drawing.Point(0, 0);
            this.UndoList.Name = "UndoList";
            this.UndoList.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.UndoList.Size = new System.Drawing.Size(320, 274);
            this.UndoList.TabIndex = 1;
            this.UndoList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UndoList_MouseDown);
            this.UndoList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.UndoList_MouseUp);
            this.UndoList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.UndoList_MouseMove);
            this.UndoList.MouseLeave += new System.EventHandler(this.UndoList_MouseLeave);
            // 
            // UndoDropdownList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(320, 312);
            this.Controls.Add(this.UndoList);
            this.Controls.Add(this.UndoCount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "UndoDropdownList";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.UndoDropdownList_Load);
            this.ResumeLayout(false);

        }

        public UndoDropdownList(ICommand[] commands, bool redo)
        {
            Commands = commands;
            this.redo = redo;

            InitializeComponent();

            UndoList.BeginUpdate();
            // Added in reverse, so the last array element becomes the top row and choosing n rows
            // picks the last n commands.
            for (int i = Commands.Length - 1; i >= 0; i--)
            {
                UndoList.Items.Add(Commands[i].Name);
            }
            UndoList.EndUpdate();
            UpdateUndoCount();
        }

        private void UndoDropdownList_Load(object sender, System.EventArgs e)
        {
            UndoList.Focus();
            // Capture makes pointer events outside the popup still arrive at the list.
            UndoList.Capture = true;
        }

        public int GetUndoCount()
        {
            return undoCount;
        }

        private void UndoList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateUndoCount();
        }

        private void UpdateUndoCount()
        {
            if (redo)
                UndoCount.Text = string.Format("Redo {0} Action(s)", GetUndoCount());
            else
                UndoCount.Text = string.Format("Undo {0} Action(s)", GetUndoCount());
        }

        private void UndoList_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            Point ScreenPoint = UndoList.PointToScreen(p);

            UndoList.BeginUpdate();
            UndoList.Focus();
            UndoList.ClearSelected();

            // Mouse outside the list box
            if (!UndoList.Bounds.Contains(p))
            {
                // Leaving the list drops the choice to 0, and capture is taken again so outside
                // events keep arriving.
                undoCount = 0;
                UndoList.EndUpdate();
                UpdateUndoCount();
                UndoList.Capture = true;
            }
            else
            {

                UndoList.Capture = false;

                // Mouse over the scroll bar
                if (p.X > UndoList.Bounds.Right - 20)
                {
                    // The 20-pixel strip at the right edge is treated as the scroll bar and
                    // selects nothing.
                    UndoList.EndUpdate();

                }
                else
                {
                    // Example with ItemHeight 16, TopIndex 0 and the pointer at Y=40: rows 0, 1
                    // and 2 have tops 0, 16 and 32, which are below 40, so they are selected; row
                    // 3 at 48 stops the loop, and undoCount becomes 3.
                    for (int i = UndoList.TopIndex; i < UndoList.Items.Count; i++)
                    {
                        if (UndoList.GetItemRectangle(i).Top < e.Y)
                        {
                            UndoList.SetSelected(i, true);
                            // Counts from index 0, so rows scrolled above TopIndex are included in
                            // the count even though they are not selected.
                            undoCount = i + 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                    UndoList.EndUpdate();
                    UpdateUndoCount();
                }
            }
        }

        private void UndoList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (ignoreFirstUp)
            {
                ignoreFirstUp = false;
            }
            else
            {
                Point p = new Point(e.X, e.Y);
                if (!UndoList.Bounds.Contains(p))
                {
                    undoCount = 0;
                    this.DialogResult = DialogResult.Cancel;
                }

                // Mouse over the scroll bar
                if (p.X > UndoList.Bounds.Right - 20)
                {
                    // A release on the scroll bar strip keeps the popup open.
                    return;
                }

                // Setting DialogResult closes a form shown with ShowDialog, after which
                // GetUndoCount gives the chosen number.
                this.DialogResult = DialogResult.OK;
            }
        }

        private void UndoList_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (ignoreFirstUp)
                ignoreFirstUp = false;
        }

        private void UndoList_MouseLeave(object sender, System.EventArgs e)
        {
            // Taking capture when the pointer leaves keeps move and release events coming to the
            // list.
            UndoList.Capture = true;
        }
    }
}
