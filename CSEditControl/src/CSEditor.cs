/*
 * Wraps a ScintillaNET editor in a WinForms control, set up for C# highlighting, code folding and
 * four-column indentation. The constructor creates the single inner editor, and every public
 * member delegates to it. Selection changes in the inner editor are raised again as
 * CurrentLineChanged from the wrapper, and focus given to the wrapper is passed inward.
 */
using System;

using System.Windows.Forms;

namespace CSEditControl
{
    class CSScintilla : ScintillaNET.Scintilla
    {
        public CSScintilla()
            :base()
        {

        }
    }

    ///<summary>Simple code editor component that is capable of syntax highlighting C# scripts </summary>
    public class CSEditor : Control
    {
        public event EventHandler<EventArgs> CurrentLineChanged;

        ///<summary>The text displayed in the code editor box </summary>
        public string Text
        {
            get
            {
                return scintilla.Text;
            }
            set
            {
                scintilla.Text = value;
                // Emptying the undo history after loading new text stops the user from undoing
                // back into the previous document.
                scintilla.UndoRedo.EmptyUndoBuffer();
            }
        }

        public int CurrentLineNumber => scintilla.Caret.LineNumber;

        public void GotoLine(int line)
        {
            scintilla.GoTo.Line(line);
        }

        //Scintilla control for editing and syntax highlighting
        CSScintilla scintilla = null;

        ///<summary>Construcor </summary>
        public CSEditor()
            :base()
        {
            scintilla = new CSScintilla();
            scintilla.ConfigurationManager.Language = "cs";
            ScintillaNET.INativeScintilla iscintilla = scintilla.NativeInterface;

            scintilla.SupressControlCharacters = true;
            scintilla.Caret.Width = 2;
            scintilla.SelectionChanged += Scintilla_SelectionChanged;

            scintilla.Margins.Margin2.Width = 20;
            scintilla.Folding.IsEnabled = true;
            scintilla.Folding.MarkerScheme = ScintillaNET.FoldMarkerScheme.BoxPlusMinus;
            scintilla.Folding.UseCompactFolding = false;
            scintilla.Folding.Flags = ScintillaNET.FoldFlag.LineAfterContracted;

            iscintilla.SetTabWidth(4);
            iscintilla.SetTabIndents(true);
            iscintilla.SetIndent(4);
            iscintilla.SetBackSpaceUnIndents(true);

            // Marker 0 is the marker that MarkError adds and ClearMarks removes, so this sets how
            // error lines look.
            iscintilla.MarkerSetFore(0, 0x0000ff);

            // Docking to fill makes the inner editor resize along with the wrapper.
            scintilla.Dock = DockStyle.Fill;
            Controls.Add(scintilla);
        }

        private void Scintilla_SelectionChanged(object sender, EventArgs e)
        {
            // This fires on every selection change, even when the caret stays on the same line, so
            // handlers should compare CurrentLineNumber themselves.
            CurrentLineChanged?.Invoke(this, EventArgs.Empty); 
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Keyboard input goes to the inner editor, not the wrapper, so focus is handed on
            // here.
            scintilla.Focus();
            scintilla.NativeInterface.SetFocus(true);
            scintilla.NativeInterface.GrabFocus();
        }

        public void MarkError(int line)
        {
            scintilla.NativeInterface.MarkerAdd(line, 0);
        }

        public void ClearMarks()
        {
            scintilla.NativeInterface.MarkerDeleteAll(0);
        }
    }
}
