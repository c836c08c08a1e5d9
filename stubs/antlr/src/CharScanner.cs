// Stands in for the ANTLR 2 C# runtime (antlr.runtime): character input buffers, the
// input state lexers share, and CharScanner, the base class of lexers.
using System;
using System.Collections;
using System.IO;
using System.Text;
using antlr.collections.impl;

namespace antlr
{
	/// <summary>
	/// Characters of an input with look-ahead and marks: while a mark is set, consumed characters
	/// are kept so rewind can go back to it.
	/// </summary>
	public abstract class InputBuffer
	{
		protected int nMarkers = 0;
		protected int markerOffset = 0;
		protected int numToConsume = 0;
		protected StringBuilder queue = new StringBuilder();

		/// <summary>Reads characters until amount are available past the consume point.</summary>
		public abstract void fill(int amount);

		protected void syncConsume()
		{
			markerOffset += numToConsume;
			numToConsume = 0;
			if (nMarkers == 0 && markerOffset > 0)
			{
				// nothing to go back to: drop what was consumed
				queue.Remove(0, markerOffset);
				markerOffset = 0;
			}
		}

		public virtual char LA(int i)
		{
			fill(i);
			return queue[markerOffset + i - 1];
		}

		public virtual void consume()
		{
			numToConsume++;
		}

		public virtual int mark()
		{
			syncConsume();
			nMarkers++;
			return markerOffset;
		}

		public virtual void rewind(int mark)
		{
			syncConsume();
			markerOffset = mark;
			if (nMarkers > 0)
				nMarkers--;
		}

		/// <summary>Drops the oldest mark; with none left, the characters before the consume point are freed.</summary>
		public virtual void commit()
		{
			if (nMarkers > 0)
				nMarkers--;
			syncConsume();
		}

		public virtual bool isMarked()
		{
			return nMarkers != 0;
		}
	}

	/// <summary>Characters from a TextReader; past the end LA gives CharScanner.EOF_CHAR.</summary>
	public class CharBuffer : InputBuffer
	{
		protected TextReader input;

		public CharBuffer(TextReader input_)
		{
			input = input_;
		}

		public override void fill(int amount)
		{
			try
			{
				syncConsume();
				while (queue.Length < amount + markerOffset)
				{
					int c = input.Read();
					queue.Append(c < 0 ? CharScanner.EOF_CHAR : (char)c);
				}
			}
			catch (IOException io)
			{
				throw new CharStreamIOException(io);
			}
		}
	}

	/// <summary>Bytes from a Stream, each taken as one character (0-255).</summary>
	public class ByteBuffer : InputBuffer
	{
		protected Stream input;

		public ByteBuffer(Stream input_)
		{
			input = input_;
		}

		public override void fill(int amount)
		{
			try
			{
				syncConsume();
				while (queue.Length < amount + markerOffset)
				{
					int c = input.ReadByte();
					queue.Append(c < 0 ? CharScanner.EOF_CHAR : (char)c);
				}
			}
			catch (IOException io)
			{
				throw new CharStreamIOException(io);
			}
		}
	}

	/// <summary>
	/// Input and position shared by lexers that read the same text in turns (through a
	/// TokenStreamSelector).
	/// </summary>
	public class LexerSharedInputState
	{
		protected internal int column = 1;
		protected internal int line = 1;
		protected internal int tokenStartColumn = 1;
		protected internal int tokenStartLine = 1;
		protected internal InputBuffer input;
		protected internal string filename;
		public int guessing = 0;

		public LexerSharedInputState(InputBuffer inbuf)
		{
			input = inbuf;
		}

		public LexerSharedInputState(Stream inStream) : this(new ByteBuffer(inStream))
		{
		}

		public LexerSharedInputState(TextReader inReader) : this(new CharBuffer(inReader))
		{
		}

		public virtual InputBuffer getInput()
		{
			return input;
		}
	}

	/// <summary>
	/// Base class of lexers: character look-ahead and matching, the text of the token being read,
	/// line and column counting, tokens made at the token's start position.
	/// </summary>
	public abstract class CharScanner : TokenStream
	{
		public const char EOF_CHAR = (char)0xFFFF;

		protected internal StringBuilder text = new StringBuilder();
		protected bool saveConsumedInput = true;
		protected bool caseSensitive = true;
		protected bool caseSensitiveLiterals = true;
		protected Hashtable literals;
		protected internal int tabsize = 8;
		protected internal Token returnToken_ = null;
		protected internal LexerSharedInputState inputState;
		protected internal bool commitToPath = false;

		public CharScanner()
		{
			text = new StringBuilder();
		}

		public CharScanner(InputBuffer cb) : this()
		{
			inputState = new LexerSharedInputState(cb);
		}

		public CharScanner(LexerSharedInputState sharedState) : this()
		{
			inputState = sharedState;
		}

		public abstract Token nextToken();

		public virtual char LA(int i)
		{
			char c = inputState.input.LA(i);
			if (caseSensitive || c == EOF_CHAR)
				return c;
			return char.ToLower(c);
		}

		/// <summary>Adds the next character to the token text (unless it is EOF), moves the column on.</summary>
		public virtual void consume()
		{
			if (inputState.guessing == 0)
			{
				char c = LA(1);
				if (saveConsumedInput && c != EOF_CHAR)
					text.Append(caseSensitive ? c : inputState.input.LA(1));
				if (c == '\t')
					tab();
				else
					inputState.column++;
			}
			inputState.input.consume();
		}

		public virtual void tab()
		{
			int c = getColumn();
			int nc = (((c - 1) / tabsize) + 1) * tabsize + 1;
			setColumn(nc);
		}

		public virtual void match(char c)
		{
			if (LA(1) != c)
				throw new MismatchedCharException(LA(1), NoViableAltForCharException.CharText(c), this);
			consume();
		}

		public virtual void match(BitSet b)
		{
			if (!b.member(LA(1)))
				throw new MismatchedCharException(LA(1), "a character of a set", this);
			consume();
		}

		public virtual void match(string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				if (LA(1) != s[i])
					throw new MismatchedCharException(LA(1), NoViableAltForCharException.CharText(s[i]), this);
				consume();
			}
		}

		public virtual void matchNot(char c)
		{
			if (LA(1) == c)
				throw new MismatchedCharException(LA(1), "anything but " + NoViableAltForCharException.CharText(c), this);
			consume();
		}

		public virtual void matchRange(char c1, char c2)
		{
			if (LA(1) < c1 || LA(1) > c2)
				throw new MismatchedCharException(LA(1), NoViableAltForCharException.CharText(c1) + ".." + NoViableAltForCharException.CharText(c2), this);
			consume();
		}

		public virtual int mark()
		{
			return inputState.input.mark();
		}

		public virtual void rewind(int pos)
		{
			inputState.input.rewind(pos);
		}

		public virtual void commit()
		{
			inputState.input.commit();
		}

		public virtual void setCommitToPath(bool commit)
		{
			commitToPath = commit;
		}

		public virtual bool getCommitToPath()
		{
			return commitToPath;
		}

		/// <summary>Empties the token text; the token starts at the current position.</summary>
		public virtual void resetText()
		{
			text.Length = 0;
			inputState.tokenStartColumn = inputState.column;
			inputState.tokenStartLine = inputState.line;
		}

		public virtual void newline()
		{
			inputState.line++;
			inputState.column = 1;
		}

		/// <summary>Called when the lexer reaches the end of input, before the EOF token is made.</summary>
		public virtual void uponEOF()
		{
		}

		public virtual Token makeToken(int t)
		{
			Token tok = new Token(t);
			tok.setLine(inputState.tokenStartLine);
			tok.setColumn(inputState.tokenStartColumn);
			return tok;
		}

		public virtual string getFilename() { return inputState.filename; }
		public virtual void setFilename(string f) { inputState.filename = f; }
		public virtual int getLine() { return inputState.line; }
		public virtual void setLine(int line) { inputState.line = line; }
		public virtual int getColumn() { return inputState.column; }
		public virtual void setColumn(int c) { inputState.column = c; }
		public virtual void setTabSize(int size) { tabsize = size; }
		public virtual int getTabSize() { return tabsize; }
		public virtual string getText() { return text.ToString(); }
		public virtual LexerSharedInputState getInputState() { return inputState; }

		public virtual void setCaseSensitive(bool t)
		{
			caseSensitive = t;
		}

		public virtual bool getCaseSensitive()
		{
			return caseSensitive;
		}

		public virtual void reportError(RecognitionException ex)
		{
			Console.Error.WriteLine(ex);
		}

		public virtual void reportError(string s)
		{
			if (getFilename() == null)
				Console.Error.WriteLine("error: " + s);
			else
				Console.Error.WriteLine(getFilename() + ": error: " + s);
		}
	}
}
