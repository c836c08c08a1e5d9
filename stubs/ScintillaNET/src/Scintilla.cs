// Stands in for the Scintilla control of ScintillaNET 2.x: a plain RichTextBox that keeps its
// own undo/redo history and save point, does Scintilla's line and position arithmetic, shows
// styles as text colours and markers as line highlights. StyleNeeded is raised for the lines in
// view whenever the text, the view or the caret changed, while the caret is in view (the text box
// can only colour through its selection, which scrolls to the caret). Caret width, margins,
// folding, tab settings and the language are kept as set but not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
	public class Scintilla : RichTextBox, INativeScintilla
	{
		private readonly Caret caret;
		private readonly MarginCollection margins = new MarginCollection();
		private readonly Folding folding = new Folding();
		private readonly ConfigurationManager configurationManager = new ConfigurationManager();
		private readonly GoTo goTo;
		private readonly UndoRedo undoRedo;
		private readonly StyleCollection styles = new StyleCollection();

		// Each change replaced Removed by Inserted at Position; State names the text after it.
		private class Change
		{
			public int Position;
			public string Removed;
			public string Inserted;
			public int State;
		}
		private readonly Stack<Change> undoStack = new Stack<Change>();
		private readonly Stack<Change> redoStack = new Stack<Change>();
		private int baseState;	// state of the text below the undo history
		private int savePoint;
		private int nextState = 1;
		private string lastText = string.Empty;
		private bool replaying;		// undo/redo: the change is not recorded
		private bool settingText;	// Text set: colours and markers are reset
		private int styling;		// selection moves of styling are not reported
		private bool selectionMoved;
		private bool stylingPosted;
		private int stylingPos;
		// The text colour shown for each character (0: not known).
		private readonly List<int> colours = new List<int>();

		private readonly Dictionary<int, Color> markerColors = new Dictionary<int, Color>();
		private readonly List<KeyValuePair<int, int>> markers = new List<KeyValuePair<int, int>>(); // line, marker
		private int nextMarkerHandle;

		private int tabWidth = 8, indent;
		private bool tabIndents, backSpaceUnIndents;

		public Scintilla()
		{
			caret = new Caret(this);
			goTo = new GoTo(this);
			undoRedo = new UndoRedo(this);
			Multiline = true;
			WordWrap = false;
			AcceptsTab = true;
			DetectUrls = false;
			HideSelection = false;
			ScrollBars = RichTextBoxScrollBars.Both;
			Font = new Font(FontFamily.GenericMonospace, 10f);
		}

		public event EventHandler<StyleNeededEventArgs> StyleNeeded;
		public event EventHandler<NativeScintillaEventArgs> SavePointLeft;

		public INativeScintilla NativeInterface { get { return this; } }
		public Caret Caret { get { return caret; } }
		public MarginCollection Margins { get { return margins; } }
		public Folding Folding { get { return folding; } }
		public ConfigurationManager ConfigurationManager { get { return configurationManager; } }
		public GoTo GoTo { get { return goTo; } }
		public UndoRedo UndoRedo { get { return undoRedo; } }
		public StyleCollection Styles { get { return styles; } }

		/// <summary>Control characters typed with Ctrl (other than tab, return, backspace) are not inserted.</summary>
		public bool SupressControlCharacters { get; set; }

		/// <summary>The caret: the end of the selection.</summary>
		public int CurrentPos { get { return SelectionStart + SelectionLength; } }

		public override string Text
		{
			get { return base.Text; }
			set
			{
				settingText = true;
				try { base.Text = value; }
				finally { settingText = false; }
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			string text = base.Text;
			int start = 0, end = 0;
			int max = Math.Min(text.Length, lastText.Length);
			while (start < max && text[start] == lastText[start])
				start++;
			while (end < max - start && text[text.Length - 1 - end] == lastText[lastText.Length - 1 - end])
				end++;
			string removed = lastText.Substring(start, lastText.Length - start - end);
			string inserted = text.Substring(start, text.Length - start - end);
			lastText = text;

			if (removed.Length > 0 || inserted.Length > 0)
			{
				if (settingText)
				{
					// The text box drops all formats with its text.
					markers.Clear();
					colours.Clear();
					colours.AddRange(new int[text.Length]);
					for (int i = 0; i < text.Length; i++)
						colours[i] = ForeColor.ToArgb();
				}
				else
				{
					colours.RemoveRange(start, removed.Length);
					colours.InsertRange(start, new int[inserted.Length]);
				}
				if (!replaying)
				{
					bool wasModified = NativeInterface.GetModify();
					Record(start, removed, inserted);
					RaiseSavePointLeft(wasModified);
				}
				RequestStyling();
			}
			base.OnTextChanged(e);
		}

		// Raises StyleNeeded for the lines in view.
		private void RequestStyling()
		{
			if (StyleNeeded == null || !IsHandleCreated || styling > 0 || lastText.Length == 0)
				return;
			int firstLine = NativeInterface.LineFromPosition(GetCharIndexFromPosition(new Point(0, 0)));
			int lastLine = NativeInterface.LineFromPosition(GetCharIndexFromPosition(new Point(ClientSize.Width - 1, ClientSize.Height - 1))) + 1;
			int caretLine = NativeInterface.LineFromPosition(SelectionStart);
			if (caretLine < firstLine || caretLine > lastLine)
				return;
			int end = NativeInterface.PositionFromLine(lastLine + 1);
			Batch(() => StyleNeeded(this, new StyleNeededEventArgs(new Range(NativeInterface.PositionFromLine(firstLine), end < 0 ? lastText.Length : end))));
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			RequestStyling();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			PostStyling();
		}

		protected override void OnVScroll(EventArgs e)
		{
			base.OnVScroll(e);
			PostStyling();
		}

		// The view and the selection may move before the text change is reported: styling waits
		// until the current message is done.
		private void PostStyling()
		{
			if (stylingPosted || StyleNeeded == null || !IsHandleCreated)
				return;
			stylingPosted = true;
			BeginInvoke(new Action(() =>
			{
				stylingPosted = false;
				RequestStyling();
			}));
		}

		private void Record(int position, string removed, string inserted)
		{
			redoStack.Clear();
			// Typing on one line joins into one undo step, as in Scintilla.
			if (undoStack.Count > 0 && !settingText && removed.Length == 0 && inserted.Length == 1 && !IsLineEnd(inserted[0]))
			{
				Change top = undoStack.Peek();
				if (top.State != savePoint && top.Removed.Length == 0 && top.Inserted.Length > 0
					&& position == top.Position + top.Inserted.Length && top.Inserted.IndexOfAny(new char[] { '\r', '\n' }) < 0)
				{
					top.Inserted += inserted;
					return;
				}
			}
			undoStack.Push(new Change { Position = position, Removed = removed, Inserted = inserted, State = nextState++ });
		}

		private int CurrentState
		{
			get { return undoStack.Count == 0 ? baseState : undoStack.Peek().State; }
		}

		private void RaiseSavePointLeft(bool wasModified)
		{
			if (!wasModified && NativeInterface.GetModify() && SavePointLeft != null)
				SavePointLeft(this, new NativeScintillaEventArgs());
		}

		// Replaces length characters at position without recording it.
		private void Replace(int position, int length, string text)
		{
			replaying = true;
			try
			{
				Select(position, length);
				SelectedText = text;
			}
			finally
			{
				replaying = false;
			}
			Select(position + text.Length, 0);
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			if (styling > 0)
				return;
			base.OnSelectionChanged(e);
			PostStyling();
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (SupressControlCharacters && e.KeyChar < ' ' && e.KeyChar != '\t' && e.KeyChar != '\r' && e.KeyChar != '\n' && e.KeyChar != '\b')
				e.Handled = true;
			base.OnKeyPress(e);
		}

		/// <summary>Undo and redo keys use this control's history unless a menu shortcut took them.</summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (base.ProcessCmdKey(ref msg, keyData))
				return true;
			switch (keyData)
			{
				case Keys.Control | Keys.Z:
					NativeInterface.Undo();
					return true;
				case Keys.Control | Keys.Y:
				case Keys.Control | Keys.Shift | Keys.Z:
					NativeInterface.Redo();
					return true;
			}
			return false;
		}

		private static bool IsLineEnd(char c)
		{
			return c == '\r' || c == '\n';
		}

		// A line ends at "\r\n", "\n" or a lone "\r".
		private bool EndsLineAt(int i)
		{
			char c = lastText[i];
			return c == '\n' || (c == '\r' && (i + 1 >= lastText.Length || lastText[i + 1] != '\n'));
		}

		// Runs an action that moves the selection to format text; the user's selection is put back.
		private void Batch(Action action)
		{
			if (styling > 0)
			{
				action();
				return;
			}
			styling++;
			selectionMoved = false;
			int selStart = SelectionStart, selLength = SelectionLength;
			try
			{
				action();
				if (selectionMoved)
					Select(selStart, selLength);
			}
			finally
			{
				styling--;
			}
		}

		// Applies a format to a text range, line by line: Mono's text box draws part of a line twice
		// when its format was set together with the line break before it.
		private void Format(int start, int length, Action apply)
		{
			for (int end = start + length; start < end; start++)
			{
				int from = start;
				while (start < end && !IsLineEnd(lastText[start]))
					start++;
				int count = start - from;
				if (count > 0)
					Batch(() =>
					{
						selectionMoved = true;
						Select(from, count);
						apply();
					});
			}
		}

		private void HighlightLine(int line, int marker)
		{
			Color color;
			if (!markerColors.TryGetValue(marker, out color))
				color = Color.Black;
			Color back = BackColor;
			Color tint = Color.FromArgb((color.R + 3 * back.R) / 4, (color.G + 3 * back.G) / 4, (color.B + 3 * back.B) / 4);
			int start = NativeInterface.PositionFromLine(line);
			int end = NativeInterface.PositionFromLine(line + 1);
			if (end < 0)
				end = lastText.Length;
			Format(start, end - start, () => SelectionBackColor = tint);
		}

		#region INativeScintilla

		void INativeScintilla.SetTabWidth(int widthInChars) { tabWidth = widthInChars; }
		void INativeScintilla.SetIndent(int widthInChars) { indent = widthInChars; }
		void INativeScintilla.SetTabIndents(bool tabIndents) { this.tabIndents = tabIndents; }
		void INativeScintilla.SetBackSpaceUnIndents(bool bsUnIndents) { backSpaceUnIndents = bsUnIndents; }

		void INativeScintilla.EmptyUndoBuffer()
		{
			undoStack.Clear();
			redoStack.Clear();
			baseState = nextState++;
			savePoint = baseState;
		}

		void INativeScintilla.GotoLine(int line)
		{
			int lines = NativeInterface.LineFromPosition(lastText.Length) + 1;
			line = Math.Max(0, Math.Min(line, lines - 1));
			NativeInterface.GotoPos(NativeInterface.PositionFromLine(line));
		}

		void INativeScintilla.GotoPos(int position)
		{
			Select(Math.Max(0, Math.Min(position, lastText.Length)), 0);
			ScrollToCaret();
		}

		/// <summary>Start of a line; a negative line is the line of the selection start; -1 past the last line.</summary>
		int INativeScintilla.PositionFromLine(int line)
		{
			if (line < 0)
				line = NativeInterface.LineFromPosition(SelectionStart);
			if (line == 0)
				return 0;
			int count = 0;
			for (int i = 0; i < lastText.Length; i++)
			{
				if (EndsLineAt(i) && ++count == line)
					return i + 1;
			}
			return line == count + 1 ? lastText.Length : -1;
		}

		int INativeScintilla.LineFromPosition(int pos)
		{
			pos = Math.Max(0, Math.Min(pos, lastText.Length));
			int line = 0;
			for (int i = 0; i < pos; i++)
			{
				if (EndsLineAt(i))
					line++;
			}
			return line;
		}

		void INativeScintilla.SetFocus(bool focus)
		{
			if (focus)
				Focus();
		}

		void INativeScintilla.GrabFocus()
		{
			Focus();
		}

		bool INativeScintilla.CanUndo() { return undoStack.Count > 0; }
		bool INativeScintilla.CanRedo() { return redoStack.Count > 0; }

		void INativeScintilla.Undo()
		{
			if (undoStack.Count == 0)
				return;
			bool wasModified = NativeInterface.GetModify();
			Change change = undoStack.Pop();
			redoStack.Push(change);
			Replace(change.Position, change.Inserted.Length, change.Removed);
			RaiseSavePointLeft(wasModified);
		}

		void INativeScintilla.Redo()
		{
			if (redoStack.Count == 0)
				return;
			bool wasModified = NativeInterface.GetModify();
			Change change = redoStack.Pop();
			undoStack.Push(change);
			Replace(change.Position, change.Removed.Length, change.Inserted);
			RaiseSavePointLeft(wasModified);
		}

		bool INativeScintilla.GetModify()
		{
			return CurrentState != savePoint;
		}

		void INativeScintilla.SetSavePoint()
		{
			savePoint = CurrentState;
		}

		/// <summary>The colour is Scintilla's BGR value (0x0000ff is red).</summary>
		void INativeScintilla.MarkerSetFore(int markerNumber, int colour)
		{
			markerColors[markerNumber] = Color.FromArgb(colour & 0xff, (colour >> 8) & 0xff, (colour >> 16) & 0xff);
		}

		/// <summary>Highlights the line in the marker's colour; -1 for a line that does not exist.</summary>
		int INativeScintilla.MarkerAdd(int line, int markerNumber)
		{
			if (line < 0 || line > NativeInterface.LineFromPosition(lastText.Length))
				return -1;
			markers.Add(new KeyValuePair<int, int>(line, markerNumber));
			HighlightLine(line, markerNumber);
			return nextMarkerHandle++;
		}

		/// <summary>Removes a marker (-1: every marker) from all lines.</summary>
		void INativeScintilla.MarkerDeleteAll(int markerNumber)
		{
			markers.RemoveAll(m => markerNumber == -1 || m.Value == markerNumber);
			Format(0, lastText.Length, () => SelectionBackColor = BackColor);
			foreach (KeyValuePair<int, int> m in markers)
				HighlightLine(m.Key, m.Value);
		}

		void INativeScintilla.StartStyling(int position, int mask)
		{
			stylingPos = position;
		}

		/// <summary>Colours the text in the style's colour; only characters shown in another colour are changed.</summary>
		void INativeScintilla.SetStyling(int length, int style)
		{
			Color color = styles[style].ForeColor;
			if (color.IsEmpty)
				color = ForeColor;
			int argb = color.ToArgb();
			int end = Math.Min(stylingPos + length, colours.Count);
			int i = stylingPos;
			while (i < end)
			{
				if (colours[i] == argb)
				{
					i++;
					continue;
				}
				int from = i;
				while (i < end && colours[i] != argb)
					colours[i++] = argb;
				Format(from, i - from, () => SelectionColor = color);
			}
			stylingPos += length;
		}

		#endregion
	}
}
