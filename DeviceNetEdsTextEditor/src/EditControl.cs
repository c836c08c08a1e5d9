/*
 * Wraps a Scintilla text editor as a document control for DeviceNet EDS files. It loads and saves
 * text in the EDS encoding, styles the text through IniLexer, and reports the modified state,
 * caret position and command availability to the host UI. Undo and redo go straight to Scintilla's
 * own history, while the command-processor members hand back one placeholder command. Saving
 * writes the file, clears the message window and then re-reads the file with the EDS reader, so
 * its findings show there. The modified state follows Scintilla's save point.
 */
using System;
using ScintillaNET;
using Eds.DeviceNet;
using System.IO;
using System.Windows.Forms;
using Command;
using static ControlsBase.UI;
using ControlsBase;

namespace DeviceNetEdsTextEditor
{
	public class EditControl : Control, ControlsBase.IDocument, ControlsBase.IStatusBarText, ICommandProcessor
	{
		private EdsScintilla scintilla = new EdsScintilla();

        private string fileName = string.Empty;
        /// <summary>
        /// Placeholder returned by every undo, redo and stack member, because Scintilla keeps the
        /// real edit history itself.
        /// </summary>
        private DummyCommand undoCommand;

		public EditControl()
		{
            undoCommand = new DummyCommand();
            INativeScintilla functions = scintilla.NativeInterface;

			scintilla.SupressControlCharacters = true;
			scintilla.Caret.Width = 2;

			// 'Breakpoint' margin
			scintilla.Margins.Margin1.AutoToggleMarkerNumber = 0;
			scintilla.Margins.Margin1.IsClickable = true;
	
			// Line number margin
			scintilla.Margins.Margin2.Width = 16;
		
			scintilla.StyleNeeded += scintilla_StyleNeeded;
			IniLexer.Init(scintilla);

			functions.SetTabWidth(4);
			functions.SetIndent(4);
			functions.SetTabIndents(true);
			functions.SetBackSpaceUnIndents(true);


            (scintilla as Control).Dock = DockStyle.Fill;
			this.Controls.Add(scintilla);

			scintilla.NativeInterface.SavePointLeft += NativeInterface_SavePointLeft;
		}

		public string Text
		{
			get { return scintilla.Text; }
			set 
			{ 
				scintilla.Text = value; 
				// Clearing the undo buffer stops undo from stepping back into the previous
				// document's content.
				scintilla.NativeInterface.EmptyUndoBuffer();
				IniLexer.Init(scintilla);
			}
		}
        public void Goto(int line)
		{
			scintilla.NativeInterface.GotoLine(line -1); // Goto is Zero index based.
		}

		public void Goto(int line, int column)
		{
			scintilla.NativeInterface.GotoPos(scintilla.NativeInterface.PositionFromLine(line-1) + column-1);
		}


		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus is passed on to the inner editor so that typing reaches it.
			scintilla.NativeInterface.SetFocus(true);
			scintilla.NativeInterface.GrabFocus();
		}

		private void scintilla_StyleNeeded(object sender, StyleNeededEventArgs e)
		{
			IniLexer.StyleNeeded((Scintilla)sender, e.Range);
		}

		private void NativeInterface_SavePointLeft(object sender, NativeScintillaEventArgs e)
		{
            // Only leaving the save point is hooked, so this fires when the text first becomes
            // modified after a load or save.
            if (ModifiedChanged != null)
                ModifiedChanged(this, new EventArgs());
		}

		#region IDocument
		public void EditPaste()
		{
		}

        public void EditCopy()
		{
		}
        public string SaveFilter { get { return null; } }
        public override bool Focused
        {
            get { return base.Focused; }
        }
        public string FileName { get { return fileName; } }

        public void EditCut()
		{
		}

        /// <summary>
        /// "&amp;Save" matches a menu caption with its accelerator. Any other name, including cut,
        /// copy and paste, reports Disabled.
        /// </summary>
        public UI.Status UpdateUI(string UIElement)
		{
			switch (UIElement)
			{
				case "&Save":
					return this.Modified ? UI.Status.Enabled : UI.Status.Disabled;
				case "Undo":
					return scintilla.NativeInterface.CanUndo() ? UI.Status.Enabled : UI.Status.Disabled;
				case "Redo":
					return scintilla.NativeInterface.CanRedo() ? UI.Status.Enabled : UI.Status.Disabled;
			}
			return UI.Status.Disabled;
		}

		public bool Modified
		{
			get { return scintilla.NativeInterface.GetModify(); }
            // Setting false marks the current text as the save point. Setting true does nothing,
            // so the document can't be forced into the modified state.
            set { if (!value) scintilla.NativeInterface.SetSavePoint(); }
        }
        public event EventHandler ModifiedChanged;

		public void UpdatePropertyEditor()
		{
		}
        #endregion

        public ControlsBase.DocumentType Type
		{
			get { return DocumentType.NotAssigned; }
		}
        public bool Load(string fileName)
        {
            try
            {
                using (StreamReader f = new StreamReader(fileName, DnEds.Encoding))
                {
                    string text = f.ReadToEnd();

                    // An empty file counts as a failed load, and the current text and file name
                    // stay as they were.
                    if (text.Length == 0)
                        return false;   // File is empty??

                    Text = text;
                }
            }
            catch (Exception)
            {
                // Read errors fail silently here, unlike Save, which shows the error message.
                return false;
            }
            this.fileName = fileName;
            Modified = false;
            return true;
        }
		public bool Save(string fileName)
		{
			try
            {
                using (StreamWriter f = new StreamWriter(fileName, false, DnEds.Encoding))
                {
                    f.Write(scintilla.Text);
                }
                // If the reader throws, the file has already been written, yet Save returns false
                // and keeps the old file name.
                ControlsBase.CommonWindows.Instance.MessageWindow.ClearAllMessages();
                Eds.DeviceNet.Reader.Reader r = new Eds.DeviceNet.Reader.Reader();
                r.Read(fileName, ControlsBase.CommonWindows.Instance.MessageWindow);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
            this.fileName = fileName;
			this.Modified = false;

			return true;
		}

        public void ShowError(int line, int column, string message)
        {
            // A column of -1 means no column is known, so the caret goes to the start of the line.
            if (column != -1)
                Goto(line, column);
            else
                Goto(line);
            Focus();
        }

        public ICommand[] Undo(int commands)
		{
			// The count argument is ignored, and each call undoes exactly one Scintilla step.
			scintilla.NativeInterface.Undo();
			return new ICommand[] {undoCommand};
		}

		public ICommand[] UndoStack
		{
			get { return new ICommand[] { undoCommand }; }
		}

		public ICommand[] RedoStack
		{
			get { return new ICommand[] { undoCommand }; }
		}

		public bool Do(ICommand command)
		{
			return false;
		}

		public ICommand[] Redo(int commands)
		{
			scintilla.NativeInterface.Redo();
			return new ICommand[] { undoCommand };
		}

		/// <summary>
		/// Every operation returns false. The instance only stands in for Scintilla's internal
		/// history.
		/// </summary>
		private class DummyCommand : ICommand
		{
			public DummyCommand()
			{
			}

			public bool Reversible
			{
				get { return true; }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get { return string.Empty; }
			}

			public bool Do()
			{
				return false;
			}
		}

		public string StatusText
		{
			get
			{
				int line = scintilla.NativeInterface.LineFromPosition(scintilla.CurrentPos);

				// Both values are shown 1-based. For example, a caret at position 12 on line index
				// 1, which starts at position 10, shows "2, 3".
				return string.Format("{0}, {1}", line + 1, scintilla.CurrentPos - scintilla.NativeInterface.PositionFromLine(line) + 1);
			}
		}
	}


}
