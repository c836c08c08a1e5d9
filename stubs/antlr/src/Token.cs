// Stands in for the ANTLR 2 C# runtime (antlr.runtime): tokens and token streams.
// Written from what the generated parsers and lexers of this project call.
using System;
using System.Collections;

namespace antlr
{
	/// <summary>A token: type, text and the position where it started.</summary>
	public class Token
	{
		public const int MIN_USER_TYPE = 4;
		public const int NULL_TREE_LOOKAHEAD = 3;
		public const int INVALID_TYPE = 0;
		public const int EOF_TYPE = 1;
		public const int SKIP = -1;

		int type_ = INVALID_TYPE;
		string text;
		int line;
		int col;

		public Token()
		{
		}

		public Token(int t)
		{
			type_ = t;
		}

		public Token(int t, string txt)
		{
			type_ = t;
			text = txt;
		}

		public int Type
		{
			get { return type_; }
			set { type_ = value; }
		}

		public virtual int getLine() { return line; }
		public virtual void setLine(int l) { line = l; }
		public virtual int getColumn() { return col; }
		public virtual void setColumn(int c) { col = c; }
		public virtual string getText() { return text; }
		public virtual void setText(string t) { text = t; }

		public override string ToString()
		{
			return "[\"" + getText() + "\",<" + type_ + ">,line=" + line + ",col=" + col + "]";
		}
	}

	/// <summary>Anything that hands out tokens one after the other.</summary>
	public interface TokenStream
	{
		Token nextToken();
	}

	/// <summary>
	/// Multiplexes several token streams (for example lexers sharing one input state) and hands
	/// out the tokens of the stream selected at the moment.
	/// </summary>
	public class TokenStreamSelector : TokenStream
	{
		protected Hashtable inputStreamNames = new Hashtable();
		protected TokenStream input;

		public TokenStreamSelector()
		{
		}

		public virtual void addInputStream(TokenStream stream, string key)
		{
			inputStreamNames[key] = stream;
		}

		public virtual TokenStream getCurrentStream()
		{
			return input;
		}

		public virtual TokenStream getStream(string sname)
		{
			TokenStream stream = (TokenStream)inputStreamNames[sname];
			if (stream == null)
				throw new ArgumentException("TokenStream " + sname + " not found");
			return stream;
		}

		public virtual Token nextToken()
		{
			return input.nextToken();
		}

		public virtual void select(TokenStream stream)
		{
			input = stream;
		}

		public virtual void select(string sname)
		{
			input = getStream(sname);
		}
	}

	/// <summary>
	/// Look-ahead buffer over a token stream. Tokens are fetched only when LA/LT asks for them,
	/// so a parser may switch the underlying stream between two consumes.
	/// </summary>
	public class TokenBuffer
	{
		protected internal TokenStream input;
		ArrayList queue = new ArrayList();
		int numToConsume = 0;

		public TokenBuffer(TokenStream input_)
		{
			input = input_;
		}

		void syncConsume()
		{
			while (numToConsume > 0)
			{
				queue.RemoveAt(0);
				numToConsume--;
			}
		}

		void fill(int amount)
		{
			syncConsume();
			while (queue.Count < amount)
				queue.Add(input.nextToken());
		}

		public virtual void consume()
		{
			numToConsume++;
		}

		public virtual int LA(int i)
		{
			fill(i);
			return ((Token)queue[i - 1]).Type;
		}

		public virtual Token LT(int i)
		{
			fill(i);
			return (Token)queue[i - 1];
		}

		public virtual TokenStream getInput()
		{
			return input;
		}
	}

	/// <summary>State a parser shares with others reading the same token buffer.</summary>
	public class ParserSharedInputState
	{
		protected internal TokenBuffer input;
		public int guessing = 0;
		protected internal string filename;

		public ParserSharedInputState()
		{
		}

		public ParserSharedInputState(TokenBuffer input_)
		{
			input = input_;
		}
	}
}
