// Stands in for the parts of ScintillaNET 2.x that the EDS text editor (012) and the C# script
// editor (008) reach through the Scintilla control: the native message interface, caret,
// margins, folding, language configuration, GoTo, UndoRedo, styles and the event arguments.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ScintillaNET
{
	/// <summary>Scintilla's messages; lines and positions are zero-based.</summary>
	public interface INativeScintilla
	{
		void SetTabWidth(int widthInChars);
		void SetIndent(int widthInChars);
		void SetTabIndents(bool tabIndents);
		void SetBackSpaceUnIndents(bool bsUnIndents);
		void EmptyUndoBuffer();
		void GotoLine(int line);
		void GotoPos(int position);
		int PositionFromLine(int line);
		int LineFromPosition(int pos);
		void SetFocus(bool focus);
		void GrabFocus();
		bool CanUndo();
		bool CanRedo();
		void Undo();
		void Redo();
		bool GetModify();
		void SetSavePoint();
		event EventHandler<NativeScintillaEventArgs> SavePointLeft;
		void MarkerSetFore(int markerNumber, int colour);
		int MarkerAdd(int line, int markerNumber);
		void MarkerDeleteAll(int markerNumber);
		void StartStyling(int position, int mask);
		void SetStyling(int length, int style);
	}

	public class NativeScintillaEventArgs : EventArgs
	{
	}

	/// <summary>A text range from Start to End (positions).</summary>
	public class Range
	{
		private readonly int start, end;

		public Range(int start, int end)
		{
			this.start = start;
			this.end = end;
		}

		public int Start { get { return start; } }
		public int End { get { return end; } }
	}

	public class StyleNeededEventArgs : EventArgs
	{
		private readonly Range range;

		public StyleNeededEventArgs(Range range)
		{
			this.range = range;
		}

		/// <summary>The changed text that needs styling.</summary>
		public Range Range { get { return range; } }
	}

	public class Caret
	{
		private readonly Scintilla scintilla;

		internal Caret(Scintilla scintilla)
		{
			this.scintilla = scintilla;
		}

		/// <summary>Kept only: the text box draws its own caret.</summary>
		public int Width { get; set; }

		public int LineNumber
		{
			get { return scintilla.NativeInterface.LineFromPosition(scintilla.CurrentPos); }
		}
	}

	/// <summary>Margin settings are kept only: the text box has no margins.</summary>
	public class Margin
	{
		public int Width { get; set; }
		public int AutoToggleMarkerNumber { get; set; }
		public bool IsClickable { get; set; }
	}

	public class MarginCollection
	{
		private readonly Margin margin1 = new Margin(), margin2 = new Margin();

		public Margin Margin1 { get { return margin1; } }
		public Margin Margin2 { get { return margin2; } }
	}

	public enum FoldMarkerScheme { BoxPlusMinus }

	[Flags]
	public enum FoldFlag { LineAfterContracted = 16 }

	/// <summary>Folding settings are kept only: the text box does not fold.</summary>
	public class Folding
	{
		public bool IsEnabled { get; set; }
		public FoldMarkerScheme MarkerScheme { get; set; }
		public bool UseCompactFolding { get; set; }
		public FoldFlag Flags { get; set; }
	}

	/// <summary>The language's lexer only colours text; its name is kept.</summary>
	public class ConfigurationManager
	{
		public string Language { get; set; }
	}

	public class GoTo
	{
		private readonly Scintilla scintilla;

		internal GoTo(Scintilla scintilla)
		{
			this.scintilla = scintilla;
		}

		public void Line(int number)
		{
			scintilla.NativeInterface.GotoLine(number);
		}
	}

	public class UndoRedo
	{
		private readonly Scintilla scintilla;

		internal UndoRedo(Scintilla scintilla)
		{
			this.scintilla = scintilla;
		}

		public void EmptyUndoBuffer()
		{
			scintilla.NativeInterface.EmptyUndoBuffer();
		}
	}

	/// <summary>A style's text colour; empty is the control's own.</summary>
	public class Style
	{
		public Color ForeColor { get; set; }
	}

	public class StyleCollection
	{
		private readonly Dictionary<int, Style> styles = new Dictionary<int, Style>();

		public Style this[int index]
		{
			get
			{
				Style style;
				if (!styles.TryGetValue(index, out style))
					styles[index] = style = new Style();
				return style;
			}
		}
	}
}
