using System.Drawing;
using ScintillaNET;

namespace DeviceNetEdsTextEditor
{
	/// <summary>
	/// Colours EDS text, which is laid out like an INI file: [sections], keywords before '=',
	/// "strings", numbers (decimal, 0x.., dates, times), the separators = , ; { } and '$'
	/// comments to the end of the line. Lines are styled one by one; a value may go on over
	/// several lines.
	/// </summary>
	public static class IniLexer
	{
		private const int Default = 0, Comment = 1, Section = 2, Key = 3, Operator = 4, String = 5, Number = 6;

		public static void Init(Scintilla scintilla)
		{
			scintilla.Styles[Default].ForeColor = Color.Black;
			scintilla.Styles[Comment].ForeColor = Color.Green;
			scintilla.Styles[Section].ForeColor = Color.Blue;
			scintilla.Styles[Key].ForeColor = Color.DarkRed;
			scintilla.Styles[Operator].ForeColor = Color.DimGray;
			scintilla.Styles[String].ForeColor = Color.Purple;
			scintilla.Styles[Number].ForeColor = Color.Teal;
		}

		/// <summary>
		/// Styles the whole lines the range touches.
		/// </summary>
		public static void StyleNeeded(Scintilla scintilla, Range range)
		{
			INativeScintilla native = scintilla.NativeInterface;
			string text = scintilla.Text;
			int start = native.PositionFromLine(native.LineFromPosition(range.Start));
			int end = native.PositionFromLine(native.LineFromPosition(range.End) + 1);
			if (end < 0)
				end = text.Length;

			int[] styles = new int[end - start];
			int pos = start;
			while (pos < end)
			{
				int lineEnd = pos;
				while (lineEnd < end && text[lineEnd] != '\r' && text[lineEnd] != '\n')
					lineEnd++;
				StyleLine(text, pos, lineEnd, styles, start);
				pos = lineEnd + 1;
			}

			// White space keeps the colour before it, so fewer runs are coloured.
			for (int i = 1; i < styles.Length; i++)
			{
				if (styles[i] == Default && char.IsWhiteSpace(text[start + i]))
					styles[i] = styles[i - 1];
			}

			native.StartStyling(start, 0x1f);
			for (int i = 0; i < styles.Length; )
			{
				int from = i;
				while (i < styles.Length && styles[i] == styles[from])
					i++;
				native.SetStyling(i - from, styles[from]);
			}
		}

		private static void StyleLine(string text, int from, int to, int[] styles, int offset)
		{
			// A '$' outside a string starts the comment; the first '=' ends the keyword.
			int comment = to, equals = -1;
			bool quoted = false;
			for (int i = from; i < to; i++)
			{
				char c = text[i];
				if (c == '"')
					quoted = !quoted;
				else if (!quoted && c == '$')
				{
					comment = i;
					break;
				}
				else if (!quoted && c == '=' && equals < 0)
					equals = i;
			}
			Fill(styles, offset, comment, to, Comment);

			int pos = from;
			while (pos < comment && char.IsWhiteSpace(text[pos]))
				pos++;
			if (pos < comment && text[pos] == '[')
			{
				int close = text.IndexOf(']', pos, comment - pos);
				Fill(styles, offset, pos, close < 0 ? comment : close + 1, Section);
				return;
			}
			if (equals >= 0)
			{
				Fill(styles, offset, pos, equals, Key);
				pos = equals;
			}
			while (pos < comment)
			{
				char c = text[pos];
				if (c == '"')
				{
					int close = text.IndexOf('"', pos + 1, comment - pos - 1);
					int stop = close < 0 ? comment : close + 1;
					Fill(styles, offset, pos, stop, String);
					pos = stop;
				}
				else if (c == '=' || c == ',' || c == ';' || c == '{' || c == '}')
				{
					Fill(styles, offset, pos, pos + 1, Operator);
					pos++;
				}
				else if (char.IsDigit(c) && (pos == from || !char.IsLetterOrDigit(text[pos - 1])))
				{
					int stop = pos;
					while (stop < comment && (char.IsLetterOrDigit(text[stop]) || text[stop] == '.' || text[stop] == ':' || text[stop] == '-'))
						stop++;
					Fill(styles, offset, pos, stop, Number);
					pos = stop;
				}
				else
					pos++;
			}
		}

		private static void Fill(int[] styles, int offset, int from, int to, int style)
		{
			for (int i = from; i < to; i++)
				styles[i - offset] = style;
		}
	}
}
