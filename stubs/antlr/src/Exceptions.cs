// Stands in for the ANTLR 2 C# runtime (antlr.runtime): the exceptions thrown by parsers,
// tree walkers and lexers.
using System;
using System.IO;
using antlr.collections;
using antlr.collections.impl;

namespace antlr
{
	public class ANTLRException : Exception
	{
		public ANTLRException() { }
		public ANTLRException(string s) : base(s) { }
		public ANTLRException(string s, Exception inner) : base(s, inner) { }
	}

	/// <summary>A syntax error, with the file, line and column where it was found (-1 = unknown).</summary>
	public class RecognitionException : ANTLRException
	{
		public string fileName;
		public int line = -1;
		public int column = -1;

		public RecognitionException() : base("parsing error") { }

		public RecognitionException(string s) : base(s) { }

		public RecognitionException(string s, string fileName_, int line_, int column_) : base(s)
		{
			fileName = fileName_;
			line = line_;
			column = column_;
		}

		public virtual string getFilename() { return fileName; }
		public virtual int getLine() { return line; }
		public virtual int getColumn() { return column; }

		public override string ToString()
		{
			string pos = fileName ?? "";
			if (line != -1)
				pos += "(" + line + (column != -1 ? "," + column : "") + ")";
			return (pos.Length > 0 ? pos + ": " : "") + Message;
		}
	}

	/// <summary>No alternative of a rule starts with the token (parser) or node (tree walker) found.</summary>
	public class NoViableAltException : RecognitionException
	{
		public Token token;
		public AST node;

		public NoViableAltException(AST t) : base("NoViableAlt", "<AST>", -1, -1)
		{
			node = t;
		}

		public NoViableAltException(Token t, string fileName_)
			: base("NoViableAlt", fileName_, t.getLine(), t.getColumn())
		{
			token = t;
		}

		public override string Message
		{
			get
			{
				if (token != null)
				{
					if (token.Type == Token.EOF_TYPE)
						return "unexpected end of file";
					return "unexpected token: " + token.getText();
				}
				if (node == null || node == TreeParser.ASTNULL)
					return "unexpected end of subtree";
				return "unexpected AST node: " + node.ToString();
			}
		}
	}

	/// <summary>A lexer found a character no token starts with.</summary>
	public class NoViableAltForCharException : RecognitionException
	{
		public char foundChar;

		public NoViableAltForCharException(char c, string fileName_, int line_, int column_)
			: base("NoViableAlt", fileName_, line_, column_)
		{
			foundChar = c;
		}

		public override string Message
		{
			get
			{
				if (foundChar == CharScanner.EOF_CHAR)
					return "unexpected end of file";
				return "unexpected char: " + CharText(foundChar);
			}
		}

		internal static string CharText(char c)
		{
			if (c >= ' ' && c < 0x7f)
				return "'" + c + "'";
			return "0x" + ((int)c).ToString("X");
		}
	}

	/// <summary>A lexer expected one character (or one of a set, or a range) and found another.</summary>
	public class MismatchedCharException : RecognitionException
	{
		public char foundChar;
		string expecting;

		/// <summary>
		/// The stub takes the expected characters as ready-made text. The ANTLR runtime's
		/// constructors instead take a character, a range or a BitSet, together with a match-not
		/// flag, and build the text themselves.
		/// </summary>
		public MismatchedCharException(char found, string expecting_, CharScanner scanner)
			: base("Mismatched char", scanner.getFilename(), scanner.getLine(), scanner.getColumn())
		{
			foundChar = found;
			expecting = expecting_;
		}

		public override string Message
		{
			get
			{
				string f = foundChar == CharScanner.EOF_CHAR ? "end of file" : NoViableAltForCharException.CharText(foundChar);
				return "expecting " + expecting + ", found " + f;
			}
		}
	}

	/// <summary>The parser or tree walker expected one token type (or a set) and found another.</summary>
	public class MismatchedTokenException : RecognitionException
	{
		public Token token;
		public AST node;
		protected string[] tokenNames;
		public int expecting;
		public BitSet bset;
		public bool mismatchNot;

		public MismatchedTokenException(string[] tokenNames_, Token token_, int expecting_, bool matchNot, string fileName_)
			: base("Mismatched Token", fileName_, token_.getLine(), token_.getColumn())
		{
			tokenNames = tokenNames_;
			token = token_;
			expecting = expecting_;
			mismatchNot = matchNot;
		}

		public MismatchedTokenException(string[] tokenNames_, AST node_, int expecting_, bool matchNot)
			: base("Mismatched Token", "<AST>", -1, -1)
		{
			tokenNames = tokenNames_;
			node = node_;
			expecting = expecting_;
			mismatchNot = matchNot;
		}

		public MismatchedTokenException(string[] tokenNames_, AST node_, BitSet set_, bool matchNot)
			: this(tokenNames_, node_, 0, matchNot)
		{
			bset = set_;
		}

		string tokenName(int t)
		{
			if (tokenNames != null && t >= 0 && t < tokenNames.Length)
				return tokenNames[t];
			return "<" + t + ">";
		}

		string Found
		{
			get
			{
				if (token != null)
					return token.Type == Token.EOF_TYPE ? "end of file" : "'" + token.getText() + "'";
				if (node == null || node == TreeParser.ASTNULL)
					return "<empty tree>";
				return "'" + node.getText() + "'";
			}
		}

		public override string Message
		{
			get
			{
				// For a set, this stub only says "one of the tokens in a set". The ANTLR runtime
				// lists the name of each token in the set.
				string what = bset != null ? "one of the tokens in a set" : tokenName(expecting);
				return (mismatchNot ? "expecting anything but " : "expecting ") + what + ", found " + Found;
			}
		}
	}

	public class TokenStreamException : ANTLRException
	{
		public TokenStreamException() { }
		public TokenStreamException(string s) : base(s) { }
	}

	/// <summary>Wraps a RecognitionException a lexer could not recover from.</summary>
	public class TokenStreamRecognitionException : TokenStreamException
	{
		public RecognitionException recog;

		public TokenStreamRecognitionException(RecognitionException re) : base(re.Message)
		{
			recog = re;
		}

		public override string ToString()
		{
			return recog.ToString();
		}
	}

	public class TokenStreamIOException : TokenStreamException
	{
		public IOException io;

		public TokenStreamIOException(IOException e) : base(e.Message)
		{
			io = e;
		}
	}

	public class CharStreamException : ANTLRException
	{
		public CharStreamException(string s) : base(s) { }
	}

	/// <summary>An IOException from a lexer's input.</summary>
	public class CharStreamIOException : CharStreamException
	{
		public IOException io;

		public CharStreamIOException(IOException e) : base(e.Message)
		{
			io = e;
		}
	}
}
