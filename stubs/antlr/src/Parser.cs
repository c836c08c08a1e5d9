// Stands in for the ANTLR 2 C# runtime (antlr.runtime): the base classes of generated
// token parsers (LLkParser) and tree walkers (TreeParser).
using System;
using antlr.collections;
using antlr.collections.impl;

namespace antlr
{
	/// <summary>Recursive-descent parser over a token buffer with k tokens of look-ahead.</summary>
	public abstract class LLkParser
	{
		protected internal ParserSharedInputState inputState;
		protected internal string[] tokenNames;
		protected internal AST returnAST;
		protected internal ASTFactory astFactory;
		protected int k;

		public LLkParser(int k_)
		{
			k = k_;
			inputState = new ParserSharedInputState();
		}

		public LLkParser(ParserSharedInputState state, int k_)
		{
			k = k_;
			inputState = state;
		}

		public LLkParser(TokenBuffer tokenBuf, int k_)
		{
			k = k_;
			inputState = new ParserSharedInputState(tokenBuf);
		}

		public LLkParser(TokenStream lexer, int k_)
			: this(new TokenBuffer(lexer), k_)
		{
		}

		/// <summary>Type of the i-th token ahead (1 = next).</summary>
		public virtual int LA(int i)
		{
			return inputState.input.LA(i);
		}

		public virtual Token LT(int i)
		{
			return inputState.input.LT(i);
		}

		public virtual void consume()
		{
			inputState.input.consume();
		}

		/// <summary>Consumes the next token when it has type t, else throws MismatchedTokenException.</summary>
		public virtual void match(int t)
		{
			if (LA(1) != t)
				throw new MismatchedTokenException(tokenNames, LT(1), t, false, getFilename());
			consume();
		}

		/// <summary>Skips tokens up to (not including) one in set, or end of file.</summary>
		public virtual void consumeUntil(BitSet bset)
		{
			while (LA(1) != Token.EOF_TYPE && !bset.member(LA(1)))
				consume();
		}

		public virtual void consumeUntil(int tokenType)
		{
			while (LA(1) != Token.EOF_TYPE && LA(1) != tokenType)
				consume();
		}

		public virtual string getFilename()
		{
			return inputState.filename;
		}

		public virtual void setFilename(string f)
		{
			inputState.filename = f;
		}

		public virtual string[] getTokenNames()
		{
			return tokenNames;
		}

		public virtual AST getAST()
		{
			return returnAST;
		}

		public virtual ASTFactory getASTFactory()
		{
			return astFactory;
		}

		public virtual void setASTFactory(ASTFactory f)
		{
			astFactory = f;
		}

		/// <summary>Node class (full type name) the factory makes from now on.</summary>
		public virtual void setASTNodeClass(string cl)
		{
			astFactory.setASTNodeType(cl);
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

	/// <summary>Walks a tree built by a parser; rules get their start node and leave the next one in retTree_.</summary>
	public class TreeParser
	{
		public static ASTNULLType ASTNULL = new ASTNULLType();

		protected internal AST retTree_;
		protected internal string[] tokenNames;
		protected internal AST returnAST;
		protected internal ASTFactory astFactory = new ASTFactory();

		public TreeParser()
		{
		}

		public virtual AST getAST()
		{
			return returnAST;
		}

		public virtual string[] getTokenNames()
		{
			return tokenNames;
		}

		protected virtual void match(AST t, int ttype)
		{
			if (t == null || t == ASTNULL || t.Type != ttype)
				throw new MismatchedTokenException(getTokenNames(), t, ttype, false);
		}

		public virtual void match(AST t, BitSet b)
		{
			if (t == null || t == ASTNULL || !b.member(t.Type))
				throw new MismatchedTokenException(getTokenNames(), t, b, false);
		}

		protected virtual void matchNot(AST t, int ttype)
		{
			if (t == null || t == ASTNULL || t.Type == ttype)
				throw new MismatchedTokenException(getTokenNames(), t, ttype, true);
		}

		public virtual void reportError(RecognitionException ex)
		{
			Console.Error.WriteLine(ex);
		}

		public virtual void reportError(string s)
		{
			Console.Error.WriteLine("error: " + s);
		}
	}
}
