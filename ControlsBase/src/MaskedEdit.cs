using System;
using System.Windows.Forms;

namespace ControlsBase
{
	/// <summary>
	/// TextBox that edits its text in overwrite mode along an input mask. In the mask 'X' takes a
	/// hex digit, '9' a decimal digit and 'C' any character; every other mask character is a
	/// fixed separator that the caret skips. Empty mask positions show InputChar. Without a mask
	/// the box is a plain TextBox. Text set by code is taken as it is.
	/// </summary>
	public class MaskedEdit : TextBox
	{
		/// <summary>
		/// Predefined masks; None uses InputMask as given.
		/// </summary>
		public enum InputMaskType { None }

		private string inputMask = string.Empty;
		private char inputChar = '_';
		private bool errorInvalid;
		private InputMaskType stdInputMask = InputMaskType.None;

		public string InputMask
		{
			get { return inputMask; }
			set { inputMask = value == null ? string.Empty : value; }
		}

		/// <summary>
		/// Character shown in mask positions not yet typed, and left by Backspace and Delete.
		/// </summary>
		public char InputChar
		{
			get { return inputChar; }
			set { inputChar = value; }
		}

		/// <summary>
		/// True: a key the mask does not take beeps. Such keys are never taken.
		/// </summary>
		public bool ErrorInvalid
		{
			get { return errorInvalid; }
			set { errorInvalid = value; }
		}

		public InputMaskType StdInputMask
		{
			get { return stdInputMask; }
			set { stdInputMask = value; }
		}

		private static bool IsInputPosition(char maskChar)
		{
			return maskChar == 'X' || maskChar == '9' || maskChar == 'C';
		}

		private static bool Accepts(char maskChar, char c)
		{
			switch (maskChar)
			{
				case 'X':
					return Uri.IsHexDigit(c);
				case '9':
					return char.IsDigit(c);
				default:
					return !char.IsControl(c);
			}
		}

		/// <summary>
		/// First input position at or after pos, inputMask.Length if none.
		/// </summary>
		private int NextInput(int pos)
		{
			while (pos < inputMask.Length && !IsInputPosition(inputMask[pos]))
				pos++;
			return pos;
		}

		/// <summary>
		/// The text padded to the mask's length, empty positions showing InputChar.
		/// </summary>
		private char[] FullText()
		{
			char[] text = new char[Math.Max(Text.Length, inputMask.Length)];
			for (int i = 0; i < text.Length; i++)
			{
				if (i < Text.Length)
					text[i] = Text[i];
				else
					text[i] = IsInputPosition(inputMask[i]) ? inputChar : inputMask[i];
			}
			return text;
		}

		private void Reject()
		{
			if (errorInvalid)
				System.Media.SystemSounds.Beep.Play();
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (inputMask.Length == 0)
			{
				base.OnKeyPress(e);
				return;
			}
			e.Handled = true;
			char c = e.KeyChar;
			if (c == '\b')
			{
				int pos = SelectionStart - 1;
				while (pos >= 0 && pos < inputMask.Length && !IsInputPosition(inputMask[pos]))
					pos--;
				if (pos < 0 || pos >= inputMask.Length)
					return;
				char[] text = FullText();
				text[pos] = inputChar;
				Text = new string(text);
				SelectionStart = pos;
				SelectionLength = 0;
				return;
			}
			if (char.IsControl(c))
			{
				// Ctrl+C, Ctrl+V and the like keep their usual meaning.
				e.Handled = false;
				base.OnKeyPress(e);
				return;
			}
			int at = NextInput(SelectionStart);
			if (at >= inputMask.Length || !Accepts(inputMask[at], c))
			{
				Reject();
				return;
			}
			if (inputMask[at] == 'X')
				c = char.ToUpperInvariant(c);
			char[] full = FullText();
			full[at] = c;
			Text = new string(full);
			SelectionStart = NextInput(at + 1);
			SelectionLength = 0;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (inputMask.Length > 0 && e.KeyCode == Keys.Delete)
			{
				e.Handled = true;
				int pos = NextInput(SelectionStart);
				if (pos < inputMask.Length)
				{
					char[] text = FullText();
					text[pos] = inputChar;
					int start = SelectionStart;
					Text = new string(text);
					SelectionStart = start;
				}
				return;
			}
			base.OnKeyDown(e);
		}
	}
}
