/*
 * Lists messages tied to file positions in a two-column tree list and jumps to the source location
 * of a chosen one. Print wraps each message in a MessageItem, selects it and shows the Content
 * dock container. Double-click, Enter, GotoPrevError and GotoNextError all lead into ShowError,
 * which looks up the document through the IDocumentContainer, falls back to GetClosedDocument for
 * DeviceNet files, then calls ActivateDocument and the document's own ShowError. Subclasses supply
 * those two virtual hooks; the base versions find nothing and do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ApplicationSettings;


namespace ControlsBase
{
    public class MessageWindow : System.Windows.Forms.TreeListView, IMessageWindow
    {
        IDocumentContainer documents;
        private System.Windows.Forms.HelpProvider helpProvider1 = new System.Windows.Forms.HelpProvider();
        /// <summary>
        /// Each Print calls Show on this container, and it starts null, so it must be assigned
        /// before the first message is printed.
        /// </summary>
        public DockContainer Content = null;

        public MessageWindow(IDocumentContainer documents)
        {
            this.documents = documents;
            Init();
        }

        private void Init()
        {
            Clear();


            ColumnHeader pHeader = new ColumnHeader();
            pHeader.Text = RM.GetString("msg.file");
            pHeader.Width = 180;
            Columns.Add(pHeader);
            pHeader = new ColumnHeader();
            pHeader.Text = RM.GetString("msg.message");
            pHeader.Width = 800;
            Columns.Add(pHeader);
            HeaderStyle = ColumnHeaderStyle.Nonclickable;
            BorderStyle = BorderStyle.None;
            ShowPlusMinus = false;

            //  Help
            this.helpProvider1.HelpNamespace = App.Help;
            this.helpProvider1.SetHelpKeyword(this, "messagewindow.html");
            this.helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
        }

        protected override void OnItemDblHit(TreeListViewItem item)
        {
            ShowError();
        }

        protected override bool KeyPressed(Keys key)
        {
            // The base handling runs first and its result is returned unchanged; Enter
            // additionally opens the focused message.
            bool result = base.KeyPressed(key);

            switch (key)
            {
                case Keys.Enter:
                    ShowError();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Works on the focused item, not the selection, and returns silently when nothing is
        /// focused or no document can be found for the message's file.
        /// </summary>
        void ShowError()
        {
            if (FocusedItem == null)
                return;
            MessageItem msg = (MessageItem)FocusedItem;
            IDocument doc = documents.GetDocument(msg.File);
            if (doc == null)
            {
                // Only DeviceNet messages get a second lookup through GetClosedDocument; a message
                // of any other type whose file has no open document is dropped.
                if (msg.FileType == MessageFileType.DeviceNet)
                {
                    doc = this.GetClosedDocument(msg.File);
                    if (doc == null)
                        return;
                }
                else
                    return;
            }

            // The document is activated first, then asked to mark the stored line, column and
            // message text.
            ActivateDocument(doc);
            doc.ShowError(msg.Line, msg.Column, msg.Message);
        }

        /// <summary>
        /// The base version returns null, so without an override DeviceNet messages for unopened
        /// files are ignored as well.
        /// </summary>
        protected virtual IDocument GetClosedDocument(string file)
        {
            return null;
        }
        protected virtual void ActivateDocument(IDocument document)
        {
        }

        #region Utility Classes

        class MessageItem : TreeListViewItem
        {
            public MessageFileType FileType;
            public string File;
            public string Message;
            public int Line;
            public int Column;
            public MessageItem(MessageFileType fileType, string file, int line, int column, string message)
                : base("")
            {
                FileType = fileType;
                File = file;
                Line = line;
                Column = column;
                Message = message;
                string[] s = file.Split(new char[] { '\\', '/' });
                string str = s[s.GetUpperBound(0)];
                if (line != -1)
                {
                    str += " (" + line.ToString();
                    if (column != -1)
                        str += ", " + column.ToString();
                    str += "): ";
                }
                Text = str;
                SubItems.Add(new ListViewItem.ListViewSubItem(this, message));

            }
        }

        #endregion

        #region Implements IMessageWindow

        public void Print(MessageFileType fileType, string file, int line, int column, string message)
        {
            MessageItem item = new MessageItem(fileType, file, line, column, message);
            Items.Add(item);
            // The newest message is selected and the window shown on every call.
            SingleSelect(item.Index);
            Content.Show();
        }
        public void Print(string file, int line, int column, string message)
        {
            Print(MessageFileType.Unknown, file, line, column, message);
        }
        public void ClearAllMessages()
        {
            Items.Clear();
        }

        public void GotoPrevError()
        {
            if (Items.Count == 0)
                return;
            // Stepping back from the first item, or with nothing focused, wraps to the last item;
            // with 3 items and focus on index 0, index 2 is chosen.
            if ((FocusedItem == null) || (FocusedItem.Index == 0))
                SingleSelect(Items.Count - 1);
            else
                SingleSelect(FocusedItem.Index - 1);

            ShowError();
        }

        public void GotoNextError()
        {
            if (Items.Count == 0)
                return;
            // Stepping forward wraps from the last item to index 0, and with nothing focused it
            // starts at index 0.
            if (FocusedItem == null)
                SingleSelect(0);
            else if (FocusedItem.Index < Items.Count - 1)
                SingleSelect(FocusedItem.Index + 1);
            else
                SingleSelect(0);

            ShowError();
        }

        #endregion
        /// <summary>
        /// A new context menu with Copy and Clear Window is built on every right-button release and
        /// shown at the pointer.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
            {
                // Create the ContextMenuStrip menu.
                System.Windows.Forms.ToolStripMenuItem copy = new ToolStripMenuItem(RM.GetString("command.copy"));
                copy.Tag = "Copy";
                copy.Click += OnCopy;

                System.Windows.Forms.ToolStripMenuItem clear = new ToolStripMenuItem(RM.GetString("menu.clearWindow"));
                clear.Tag = "Clear Window";
                clear.Click += OnClear;
                ContextMenuStrip cms = new ContextMenuStrip();
                cms.Items.AddRange(new ToolStripItem[] { copy, clear });
                cms.Show(this.PointToScreen(new Point(e.X, e.Y)));
            }
        }
        /// <summary>
        /// Copies every selected row as one line ending in CRLF; a row's subitems, which in a
        /// ListView include the item text itself, are joined by tabs, so a message row becomes
        /// "b.cs (12, 5): " tab message.
        /// </summary>
        private void OnCopy(object sender, EventArgs e)
        {
            if (Items.Count > 0)
            {
                string contents = "";
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Selected)
                    {
                        string itemStr = Items[i].Text;
                        if (Items[i].SubItems.Count > 0)
                        {
                            itemStr = "";
                            for (int x = 0; x < Items[i].SubItems.Count; x++)
                            {
                                itemStr += Items[i].SubItems[x].Text;
                                if ((x + 1) < Items[i].SubItems.Count)
                                    itemStr += "\t";
                            }
                        }
                        contents += itemStr;
                        contents += "\r\n";
                    }
                }
                // Passing true keeps the copied text on the clipboard after the application exits.
                Clipboard.SetDataObject(contents, true);
            }

        }
        /// <summary>
        /// Removes only the items; the two columns stay.
        /// </summary>
        private void OnClear(object sender, EventArgs e)
        {
            ClearAllMessages();
        }
    }
}
