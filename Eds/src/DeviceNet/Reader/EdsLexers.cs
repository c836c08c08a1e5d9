using System;
using System.IO;
using System.Text;
using antlr;
using ControlsBase;

namespace Eds.DeviceNet.Reader
{
	/// <summary>
	/// What the two EDS lexers share: white space, line ends and "$" comments are skipped (the
	/// comments go to the CommentManager), and lexical errors go to the message window as errors
	/// of fileName with their line and column. Both lexers read one input state, so the parser can
	/// switch between them through a TokenStreamSelector without losing the position.
	/// </summary>
	public abstract class EdsLexerBase : CharScanner, TokenStream
	{
		public string fileName = string.Empty;
		public IMessageWindow MessageWindow;

		protected EdsLexerBase(LexerSharedInputState state) : base(state)
		{
			setCaseSensitive(true);
		}

		public override void reportError(RecognitionException ex)
		{
			MessageWindow.Print(MessageFileType.DeviceNet, fileName, ex.line, ex.column, ex.Message);
		}

		public override void reportError(string s)
		{
			MessageWindow.Print(MessageFileType.DeviceNet, fileName, getLine(), getColumn(), s);
		}

		/// <summary>
		/// Skips blanks, line ends and comments up to the next significant character.
		/// </summary>
		protected void SkipWhiteSpace()
		{
			for (;;)
			{
				char c = LA(1);
				if (c == ' ' || c == '\t' || c == '\f')
					consume();
				else if (c == '\r' || c == '\n')
					Newline();
				else if (c == '$')
					Comment();
				else
					return;
			}
		}

		/// <summary>
		/// "\r\n", "\r" and "\n" each count as one line end.
		/// </summary>
		private void Newline()
		{
			if (LA(1) == '\r' && LA(2) == '\n')
				consume();
			consume();
			newline();
			CommentManager.Instance.NewLine();
		}

		/// <summary>
		/// A comment runs from "$" to the end of the line; its text (without "$") is kept with the
		/// position of the "$".
		/// </summary>
		private void Comment()
		{
			int line = getLine();
			int col = getColumn();
			consume();
			StringBuilder comment = new StringBuilder();
			while (LA(1) != '\r' && LA(1) != '\n' && LA(1) != EOF_CHAR)
			{
				comment.Append(LA(1));
				consume();
			}
			CommentManager.Instance.AddComment(comment.ToString(), line, col);
		}

		protected Token MakeToken(int type, string tokenText)
		{
			Token token = makeToken(type);
			token.setText(tokenText);
			return token;
		}

		/// <summary>
		/// Reports a character no token starts with and steps over it.
		/// </summary>
		protected void SkipBadChar()
		{
			reportError(new NoViableAltForCharException(LA(1), getFilename(), getLine(), getColumn()));
			consume();
		}

		/// <summary>
		/// Reads the next token; the token classes give the token at LA(1) after white space.
		/// </summary>
		public override Token nextToken()
		{
			for (;;)
			{
				try
				{
					SkipWhiteSpace();
					resetText();
					if (LA(1) == EOF_CHAR)
					{
						uponEOF();
						return makeToken(Token.EOF_TYPE);
					}
					Token token = ReadToken();
					if (token != null)
						return token;
				}
				catch (RecognitionException e)
				{
					reportError(e);
				}
				catch (CharStreamException cse)
				{
					if (cse is CharStreamIOException)
						throw new TokenStreamIOException(((CharStreamIOException)cse).io);
					throw new TokenStreamException(cse.Message);
				}
			}
		}

		/// <summary>
		/// One token starting at LA(1); null after a skipped bad character.
		/// </summary>
		protected abstract Token ReadToken();

		protected static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		protected static bool IsLetter(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
		}
	}

	/// <summary>
	/// Lexer of the EDS lines outside values: "[Section]" gives SECTION with the name between the
	/// brackets, a keyword gives ENTRY_KEYWORD (it may start with a digit, as in 1_QuerySingle),
	/// "=" gives EQUALS. The parser switches to the FieldLexer after EQUALS.
	/// </summary>
	public class EdsReaderLexer : EdsLexerBase
	{
		public EdsReaderLexer(TextReader r) : this(new CharBuffer(r))
		{
		}

		public EdsReaderLexer(InputBuffer ib) : this(new LexerSharedInputState(ib))
		{
		}

		public EdsReaderLexer(LexerSharedInputState state) : base(state)
		{
		}

		protected override Token ReadToken()
		{
			char c = LA(1);
			if (c == '[')
			{
				consume();
				StringBuilder name = new StringBuilder();
				while (LA(1) != ']')
				{
					if (LA(1) == '\r' || LA(1) == '\n' || LA(1) == EOF_CHAR)
						throw new MismatchedCharException(LA(1), "']'", this);
					name.Append(LA(1));
					consume();
				}
				consume();
				return MakeToken(EdsReaderParserTokenTypes.SECTION, name.ToString().Trim());
			}
			if (c == '=')
			{
				consume();
				return MakeToken(EdsReaderParserTokenTypes.EQUALS, "=");
			}
			if (IsKeywordChar(c))
			{
				StringBuilder key = new StringBuilder();
				while (IsKeywordChar(LA(1)))
				{
					key.Append(LA(1));
					consume();
				}
				return MakeToken(EdsReaderParserTokenTypes.ENTRY_KEYWORD, key.ToString());
			}
			SkipBadChar();
			return null;
		}

		static bool IsKeywordChar(char c)
		{
			return IsLetter(c) || IsDigit(c) || c == '-' || c == '.';
		}
	}

	/// <summary>
	/// Lexer of the values after "=" up to ";": numbers (INT, XINT 0x.., BINT 0b.., FLOAT), DATE
	/// mm-dd-yyyy, TIME hh:mm:ss, STRING (quotes removed, escapes resolved, adjacent strings
	/// joined), references (AssemN, ProxyAssemN, ParamN), the reserved words and the separators.
	/// "{" and "}" also tell the CommentManager that a nested level starts or ends.
	/// </summary>
	public class FieldLexer : EdsLexerBase
	{
		public FieldLexer(TextReader r) : this(new CharBuffer(r))
		{
		}

		public FieldLexer(InputBuffer ib) : this(new LexerSharedInputState(ib))
		{
		}

		public FieldLexer(LexerSharedInputState state) : base(state)
		{
		}

		protected override Token ReadToken()
		{
			char c = LA(1);
			switch (c)
			{
				case ',':
					consume();
					return MakeToken(EdsReaderParserTokenTypes.COMMA, ",");
				case ';':
					consume();
					return MakeToken(EdsReaderParserTokenTypes.SEMI, ";");
				case '{':
					consume();
					CommentManager.Instance.PushNextItem();
					return MakeToken(EdsReaderParserTokenTypes.O_CURLY, "{");
				case '}':
					consume();
					CommentManager.Instance.PopItem();
					return MakeToken(EdsReaderParserTokenTypes.C_CURLY, "}");
				case '"':
					return ReadString();
			}
			if (IsDigit(c) || ((c == '-' || c == '+' || c == '.') && (IsDigit(LA(2)) || LA(2) == '.')))
				return ReadNumber();
			if (IsLetter(c))
				return ReadWord();
			SkipBadChar();
			return null;
		}

		/// <summary>
		/// "a" "b" separated only by white space, line ends or comments make one string "ab".
		/// </summary>
		private Token ReadString()
		{
			StringBuilder value = new StringBuilder();
			Token token = makeToken(EdsReaderParserTokenTypes.STRING);
			do
			{
				consume();
				for (;;)
				{
					char c = LA(1);
					if (c == '"')
						break;
					if (c == '\r' || c == '\n' || c == EOF_CHAR)
						throw new MismatchedCharException(c, "'\"'", this);
					if (c == '\\')
					{
						consume();
						c = LA(1);
						switch (c)
						{
							case 'n': value.Append('\n'); break;
							case 'r': value.Append('\r'); break;
							case 't': value.Append('\t'); break;
							case '"': value.Append('"'); break;
							case '\\': value.Append('\\'); break;
							default:
								// Unknown escapes stay as they were written.
								value.Append('\\');
								continue;
						}
						consume();
						continue;
					}
					value.Append(c);
					consume();
				}
				consume();
				SkipWhiteSpace();
			}
			while (LA(1) == '"');
			token.setText(value.ToString());
			return token;
		}

		private Token ReadNumber()
		{
			int line = getLine();
			int col = getColumn();
			StringBuilder word = new StringBuilder();
			word.Append(LA(1));
			consume();
			while (IsLetter(LA(1)) || IsDigit(LA(1)) || LA(1) == '.' || LA(1) == ':' || LA(1) == '-' || LA(1) == '+')
			{
				word.Append(LA(1));
				consume();
			}
			string text = word.ToString();
			int type = NumberType(text);
			if (type == Token.INVALID_TYPE)
				throw new RecognitionException("invalid value \"" + text + "\"", getFilename(), line, col);
			return MakeToken(type, text);
		}

		/// <summary>
		/// The token type of a value that starts like a number; INVALID_TYPE when it is none.
		/// </summary>
		internal static int NumberType(string text)
		{
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^[+-]?[0-9]+$"))
				return EdsReaderParserTokenTypes.INT;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^0[xX][0-9a-fA-F]+$"))
				return EdsReaderParserTokenTypes.XINT;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^0[bB][01]+$"))
				return EdsReaderParserTokenTypes.BINT;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^[0-9]{1,2}-[0-9]{1,2}-[0-9]{4}$"))
				return EdsReaderParserTokenTypes.DATE;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^[0-9]{1,2}:[0-9]{1,2}(:[0-9]{1,2})?$"))
				return EdsReaderParserTokenTypes.TIME;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^[+-]?([0-9]+\.[0-9]*|\.[0-9]+|[0-9]+(?=[eE]))([eE][+-]?[0-9]+)?$"))
				return EdsReaderParserTokenTypes.FLOAT;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^[0-9]+_[A-Za-z0-9_]+$"))
				return EdsReaderParserTokenTypes.VendorSpecificField;
			return Token.INVALID_TYPE;
		}

		private Token ReadWord()
		{
			int line = getLine();
			int col = getColumn();
			StringBuilder word = new StringBuilder();
			while (IsLetter(LA(1)) || IsDigit(LA(1)))
			{
				word.Append(LA(1));
				consume();
			}
			string text = word.ToString();
			int type = WordType(text);
			if (type == Token.INVALID_TYPE)
				throw new RecognitionException("unexpected word \"" + text + "\"", getFilename(), line, col);
			return MakeToken(type, text);
		}

		/// <summary>
		/// The token type of a bare word; INVALID_TYPE when it is no reference or reserved word.
		/// </summary>
		internal static int WordType(string text)
		{
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^Assem[0-9]+$"))
				return EdsReaderParserTokenTypes.ASSEM_N;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^ProxyAssem[0-9]+$"))
				return EdsReaderParserTokenTypes.PROXYASSEM_N;
			if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^Param[0-9]+$"))
				return EdsReaderParserTokenTypes.PARAM_N;
			switch (text)
			{
				case "Module": return EdsReaderParserTokenTypes.MODULE;
				case "ModuleMemberList": return EdsReaderParserTokenTypes.MODULE_MEMBER_LIST;
				case "ExternalID": return EdsReaderParserTokenTypes.ExternalID;
				case "InputSlotMask0": return EdsReaderParserTokenTypes.InputSlotMask0;
				case "InputSlotMask1": return EdsReaderParserTokenTypes.InputSlotMask1;
				case "OutputSlotMask0": return EdsReaderParserTokenTypes.OutputSlotMask0;
				case "OutputSlotMask1": return EdsReaderParserTokenTypes.OutputSlotMask1;
				case "ConfigSlotMask0": return EdsReaderParserTokenTypes.ConfigSlotMask0;
				case "ConfigSlotMask1": return EdsReaderParserTokenTypes.ConfigSlotMask1;
				case "ControlNet": return EdsReaderParserTokenTypes.ControlNet;
				case "DeviceNet": return EdsReaderParserTokenTypes.DeviceNet;
				case "EtherNetIP": return EdsReaderParserTokenTypes.EtherNetIP;
			}
			switch (text.ToLower())
			{
				case "yes": return EdsReaderParserTokenTypes.YES;
				case "no": return EdsReaderParserTokenTypes.NO;
				case "nan":
				case "inf": return EdsReaderParserTokenTypes.FLOAT_NAN;
			}
			return Token.INVALID_TYPE;
		}
	}
}
