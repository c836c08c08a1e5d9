// $ANTLR 2.7.5 (20050128): "EnumParser.g" -> "EnumLexer.cs"$

namespace DeviceNetEdsEditor.Items
{

using antlr;

/// <summary>
/// Splits enumeration text into NUMBER, EQUALS and STRING tokens, and skips whitespace and line
/// breaks. The token type constants below must keep the same values as those in EnumParser and
/// EnumParserTokenTypes.
/// </summary>
public 	class EnumLexer : antlr.CharScanner, TokenStream
 {
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int NUMBER = 4;
	public const int EQUALS = 5;
	public const int STRING = 6;
	public const int WS = 7;
	public const int NEWLINE = 8;
	
	/// <summary>
	/// Rethrowing instead of recording the error means malformed input stops lexing with an
	/// exception.
	/// </summary>
	public override void reportError(antlr.RecognitionException ex) {
		throw ex;
	}
	
	public override void reportError(string s) {
		throw new System.ApplicationException(s);
	}
	/// <summary>
	/// Each constructor wraps its input in a buffer and ends at the shared-state constructor, which
	/// calls initialize.
	/// </summary>
	public EnumLexer(System.IO.Stream ins) : this(new ByteBuffer(ins)) {
	}
	
	public EnumLexer(System.IO.TextReader r) : this(new CharBuffer(r)) {
	}
	
	public EnumLexer(InputBuffer ib) : this(new LexerSharedInputState(ib)) {
	}
	
	public EnumLexer(LexerSharedInputState state) : base(state)
	{
		initialize();
	}
	private void initialize()
	{
		caseSensitiveLiterals = true;
		setCaseSensitive(true);
		// The literals table is created empty, so no text is turned into a keyword token.
		literals = new System.Collections.Hashtable(100, (float) 0.4, null, System.Collections.Comparer.Default);
	}
	
	/// <summary>
	/// Picks a rule from the next character: '=' gives EQUALS, and '-' or a digit gives NUMBER. A
	/// character in tokenSet_0_ gives STRING, and end of input gives an EOF token. Anything else is
	/// taken as whitespace and skipped, so the parser never sees WS or NEWLINE. For example, 1 =
	/// "On" yields NUMBER "1", then EQUALS "=", then STRING "On".
	/// </summary>
	public override Token nextToken()
	{
		Token theRetToken = null;
		for (;;) {
			Token _token = null;
			int _ttype = Token.INVALID_TYPE;
			setCommitToPath(false);
			int _m;
			// The position is marked so a failed rule that has not committed can be rewound.
			_m = mark();
			resetText();
			try {   // for char stream error handling
				try {   // for lexical error handling
					switch ( LA(1) )
					{
					case (char) '=':
					{
						mEQUALS(true);
						theRetToken = returnToken_;
						break;
					}
					case (char) '-':  case (char) '0':  case (char) '1':  case (char) '2':
					case (char) '3':  case (char) '4':  case (char) '5':  case (char) '6':
					case (char) '7':  case (char) '8':  case (char) '9':
					{
						mNUMBER(true);
						theRetToken = returnToken_;
						break;
					}
					default:
						if ((tokenSet_0_.member(LA(1)))) {
							mSTRING(true);
							theRetToken = returnToken_;
						}
					else {
						if ((LA(1)==EOF_CHAR)) {uponEOF(); returnToken_ = makeToken(Token.EOF_TYPE);}
						else {
							commit(); try {mWS(false);}
							catch (RecognitionException e) {
								// catastrophic failure
								reportError(e);
								consume();
							}
							continue;
						}
					}
					break; }
					commit();
					// A null token means the rule created none, so the loop reads on.
					if ( returnToken_==null ) continue; // found SKIP token
					_ttype = returnToken_.Type;
					returnToken_.Type = _ttype;
					return returnToken_;
				}
				catch (RecognitionException e) {
					// A failure before commit rewinds to the mark and retries the same characters
					// as whitespace. When that also fails, reportError throws.
					if (!getCommitToPath()) {
						rewind(_m);
						resetText();
						try {mWS(false);}
						catch (RecognitionException ee) {
							// catastrophic failure
							reportError(ee);
							consume();
						}
						continue;
					}
					throw new TokenStreamRecognitionException(e);
				}
			}
			catch (CharStreamException cse) {
				// Input read errors and other character-stream errors are wrapped as token-stream
				// exceptions for the parser.
				if ( cse is CharStreamIOException ) {
					throw new TokenStreamIOException(((CharStreamIOException)cse).io);
				}
				else {
					throw new TokenStreamException(cse.Message);
				}
			}
		}
	}
	
	public void mEQUALS(bool _createToken) {
		int _ttype; Token _token=null; int _begin=text.Length;
		_ttype = EQUALS;
		{
			match('=');
		}
		if ( _createToken && _token==null && _ttype!=Token.SKIP ) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
	}	
	
	/// <summary>
	/// A quoted string has its quote marks matched and then cut from the token text, while the
	/// spaces inside are kept. For example, "Low speed" gives Low speed. An unquoted string is one
	/// or more characters from tokenSet_2_ and ends at the first character outside that set.
	/// </summary>
	public void mSTRING(bool _createToken) {
		int _ttype; Token _token=null; int _begin=text.Length;
		_ttype = STRING;
		{
			if ((LA(1)=='"')) {
				{
					int _saveIndex;
					_saveIndex = text.Length;
					match('"');
					// Cutting text back to the saved length drops the quote just matched, and the
					// closing quote below is dropped the same way.
					text.Length = _saveIndex;
				}
				{    // ( ... )*
					for (;;) {
						// Everything except a quote from tokenSet_1_ is taken into the string.
						// Input that ends before a closing quote makes the match below fail.
						if ((tokenSet_1_.member(LA(1)))) {
							{
								matchNot('"');
							}
						}
						else {
							break;
						}
						
					}
				}    // ( ... )*
				{
					int _saveIndex;
					_saveIndex = text.Length;
					match('"');
					text.Length = _saveIndex;
				}
			}
			else if ((tokenSet_2_.member(LA(1)))) {
				{    // ( ... )+
					int _cnt421=0;
					for (;;) {
						if ((tokenSet_2_.member(LA(1)))) {
							match(tokenSet_2_);
						}
						else {
							// An unquoted string must have at least one character, so a first
							// character outside tokenSet_2_ throws.
							if ( _cnt421 >= 1 ) { break; } else { throw new NoViableAltForCharException((char)LA(1), getFilename(), getLine(), getColumn());; }
						}
						
						_cnt421++;
					}
				}    // ( ... )+
			}
			else {
				throw new NoViableAltForCharException((char)LA(1), getFilename(), getLine(), getColumn());
			}
			
		}
		if ( _createToken && _token==null && _ttype!=Token.SKIP ) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
	}
	
	/// <summary>
	/// One optional leading '-' followed by at least one digit. For example, "-12" gives the token
	/// text "-12", while "-" alone or "-a" throws.
	/// </summary>
	public void mNUMBER(bool _createToken) {
		int _ttype; Token _token=null; int _begin=text.Length;
		_ttype = NUMBER;
		{
			switch ( LA(1) )
			{
			case (char) '-':
			{
				match('-');
				break;
			}
			case (char) '0':  case (char) '1':  case (char) '2':  case (char) '3':
			case (char) '4':  case (char) '5':  case (char) '6':  case (char) '7':
			case (char) '8':  case (char) '9':
			{
				break;
			}
			default:
			{
				throw new NoViableAltForCharException((char)LA(1), getFilename(), getLine(), getColumn());
			}
			 }
		}
		{    // ( ... )+
			int _cnt424=0;
			for (;;) {
				if (((LA(1) >= (char) '0' && LA(1) <= (char) '9'))) {
					matchRange('0','9');
				}
				else {
					if ( _cnt424 >= 1 ) { break; } else { throw new NoViableAltForCharException((char)LA(1), getFilename(), getLine(), getColumn());; }
				}
				
				_cnt424++;
			}
		}    // ( ... )+
		if ( _createToken && _token==null && _ttype!=Token.SKIP ) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
	}
	
	/// <summary>
	/// Consumes one or more spaces, tabs, form feeds or line breaks. nextToken calls it with false,
	/// so no token is made.
	/// </summary>
	protected void mWS(bool _createToken) {
		int _ttype; Token _token=null; int _begin=text.Length;
		_ttype = WS;
		{
			int _cnt429=0;
			bool _more429 = true;
			while (_more429) {
				switch ( LA(1) )
				{
				case ' ':
				{
					match(' ');
					break;
				}
				case '\t':
				{
					match('\t');
					break;
				}
				case '\f':
				{
					match('\f');
					break;
				}
				case '\n':  case '\r':
				{
					mNEWLINE(false);
					break;
				}
				default:
				{
					if ( _cnt429 >= 1 ) { _more429 = false; } else { throw new NoViableAltForCharException((char)LA(1), getFilename(), getLine(), getColumn()); }
					break;
				}
				 }
				_cnt429++;
			}
		}    // ( ... )+
		if ( _createToken && _token==null && _ttype!=Token.SKIP ) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
	}
	
	protected void mNEWLINE(bool _createToken) {
		int _ttype; Token _token=null; int _begin=text.Length;
		_ttype = NEWLINE;
		{
			// "\r\n" is matched as one line break, so it advances the line count once, the same as
			// a lone '\r' or '\n'.
			if ((LA(1)=='\r') && (LA(2)=='\n')) {
				match("\r\n");
			}
			else if ((LA(1)=='\r')) {
				match('\r');
			}
			else if ((LA(1)=='\n')) {
				match('\n');
			}
			else {
				throw new NoViableAltForCharException((char)LA(1), getFilename(), getLine(), getColumn());
			}
			
		}
		// newline() advances the line counter that getLine reports in error positions.
		newline();
		if ( _createToken && _token==null && _ttype!=Token.SKIP ) {
			_token = makeToken(_ttype);
			_token.setText(text.ToString(_begin, text.Length-_begin));
		}
		returnToken_ = _token;
	}
	
	
	private static long[] mk_tokenSet_0_() {
		long[] data = new long[8];
		data[0]=-2593827099055765000L;
		for (int i = 1; i<=3; i++) { data[i]=-1L; }
		for (int i = 4; i<=7; i++) { data[i]=0L; }
		return data;
	}
	/// <summary>
	/// The set of first characters that start a STRING token in nextToken.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_0_ = new antlr.collections.impl.BitSet(mk_tokenSet_0_());
	private static long[] mk_tokenSet_1_() {
		long[] data = new long[8];
		data[0]=-17179869192L;
		for (int i = 1; i<=3; i++) { data[i]=-1L; }
		for (int i = 4; i<=7; i++) { data[i]=0L; }
		return data;
	}
	/// <summary>
	/// The characters allowed between quotes in a quoted STRING.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_1_ = new antlr.collections.impl.BitSet(mk_tokenSet_1_());
	private static long[] mk_tokenSet_2_() {
		long[] data = new long[8];
		data[0]=-2593827116235634184L;
		for (int i = 1; i<=3; i++) { data[i]=-1L; }
		for (int i = 4; i<=7; i++) { data[i]=0L; }
		return data;
	}
	/// <summary>
	/// The characters that make up an unquoted STRING.
	/// </summary>
	public static readonly antlr.collections.impl.BitSet tokenSet_2_ = new antlr.collections.impl.BitSet(mk_tokenSet_2_());
	
}
}
