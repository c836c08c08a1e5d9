// $ANTLR 2.7.5 (20050128): "EnumParser.g" -> "EnumParser.cs"$

namespace DeviceNetEdsEditor.Items
{

using antlr;
/// <summary>
/// Reads the lexer's tokens with one token of lookahead and builds an EnumEntry from them.
/// </summary>
public class EnumParser : antlr.LLkParser	{
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int NUMBER = 4;
	public const int EQUALS = 5;
	public const int STRING = 6;
	public const int WS = 7;
	public const int NEWLINE = 8;
	
	public TokenStreamSelector selector;
	
	/// <summary>
	/// Rethrowing makes a syntax error leave the parse as an exception instead of yielding a
	/// partial entry.
	/// </summary>
	public override void reportError(antlr.RecognitionException ex) {
		throw ex;
	}
	
	protected void initialize()
	{
		
		tokenNames = tokenNames_;
	}
	
	
	public string fileName = string.Empty;
	
	protected EnumParser(TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
	{
		initialize();
	}
	
	public EnumParser(TokenBuffer tokenBuf) : this(tokenBuf,1)
	{
	}
	
	protected EnumParser(TokenStream lexer, int k) : base(lexer,k)
	{
		initialize();
	}
	
	public EnumParser(TokenStream lexer) : this(lexer,1)
	{
	}
	
	public EnumParser(ParserSharedInputState state) : base(state,1)
	{
		initialize();
	}
	
/** This is the entry point rule for the parser */
	public Eds.DeviceNet.EnumEntry  enum_string() 
{
		
		// Each "NUMBER = STRING" pair adds an element with a value and a text. For example, 2 =
		// "High" gives Element(2, "High"). A STRING on its own adds a text-only element. The loop
		// stops at the first token that starts neither form, such as EOF. A NUMBER not followed by
		// EQUALS and STRING throws.
		Eds.DeviceNet.EnumEntry enumEntry = new Eds.DeviceNet.EnumEntry(0);
		
		antlr.Token  val = null;
		antlr.Token  txt = null;
		antlr.Token  defTxt = null;
	
	try {      // for error handling
			for (;;) {
				if ((LA(1)==NUMBER)) {
					val = LT(1);
					match(NUMBER);
					match(EQUALS);
					txt = LT(1);
					match(STRING);
					enumEntry.Elements.Add(new Eds.DeviceNet.EnumEntry.Element(int.Parse(val.getText()), txt.getText()));
				}
				else if ((LA(1)==STRING)) {
					defTxt = LT(1);
					match(STRING);
					enumEntry.Elements.Add(new Eds.DeviceNet.EnumEntry.Element(defTxt.getText()));
				}
				else {
					break;
				}
				
			}
		}
		catch (antlr.RecognitionException ex) {
			reportError(ex);
			consume();
			consumeUntil(tokenSet_0_);
		}
		return enumEntry ;
	}
	
	
	private void initializeFactory()
	{
	}
	
	
	/// <summary>
	/// Display names indexed by token type, so type 4 appears in error messages as "Enumeration
	/// value".
	/// </summary>
	public static readonly string[] tokenNames_ = new string[] {
		@"""<0>""",
		@"""EOF""",
		@"""<2>""",
		@"""NULL_TREE_LOOKAHEAD""",
		@"""Enumeration value""",
		@"""Equals""",
		@"""Enumeration text""",
		@"""WS""",
		@"""NEWLINE"""
	};
	
	private static long[] mk_tokenSet_0_() {
		long[] data = { 2L, 0L};
		return data;
	}
	/// <summary>
	/// This is the set that consumeUntil skips ahead to after an error.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_0_ = new antlr.collections.impl.BitSet(mk_tokenSet_0_());
	
}
}
