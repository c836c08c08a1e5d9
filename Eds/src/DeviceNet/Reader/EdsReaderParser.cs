// $ANTLR 2.7.6 (2011-12-20): EdsReader.g -> EdsReaderParser.cs$

// Templates for Microsoft .Net: 25/2/2005
// <resolve syntax = 'System.' />
// <resolvedef syntax = '::' />
// <conditionaloperator syntax = '?:' />
// <stringliteral syntax = '@"'>
//	<split size = '80' axis = "0">
//		<escape from = '"' to = '""' />
//	</split>
//	<tail syntax = '"' />
// </stringliteral>
// <singlelineprefix syntax = '//!' />
// <commentstart syntax = '/*' />
// <commentend syntax = '*/' />
// <include syntax = ''>
//	<escape from = '\r' to = '\\r' />
//	<escape from = '\n' to = '\\n' />
//	<escape from = '\\' to = '\\' />
//	<escape from = '"' to = '\"' />
// </include>

// Generate header specific to EdsReaderParser
namespace Eds.DeviceNet.Reader
{

using System;
using antlr;

using Token			 = antlr.Token;
using TokenStream	 = antlr.TokenStream;
using TokenBuffer	 = antlr.TokenBuffer;
using AST			 = antlr.collections.AST;
using BitSet		 = antlr.collections.impl.BitSet;

/// <summary>
/// Parses sectioned key/value text into a tree, looking at one token at a time. file reads one or
/// more sections, section reads a SECTION token and any entries after it, and entry reads a key,
/// EQUALS, a comma-separated value list and SEMI. Each value is either one token or a brace group
/// holding a nested list. Each rule leaves its subtree in returnAST for its caller to attach. On a
/// syntax error a rule reports through MessageWindow, skips ahead and returns null, so selector and
/// MessageWindow must be set before file is called.
/// </summary>
public 	class EdsReaderParser : antlr.LLkParser
{
	/// <summary>
	/// Each value equals its index in tokenNames_ and the same-named constant in
	/// EdsReaderParserTokenTypes, so all three must change together.
	/// </summary>
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int FLOAT = 4;
	public const int TIME = 5;
	public const int DATE = 6;
	public const int InputSlotMask0 = 7;
	public const int InputSlotMask1 = 8;
	public const int OutputSlotMask0 = 9;
	public const int OutputSlotMask1 = 10;
	public const int ConfigSlotMask0 = 11;
	public const int ConfigSlotMask1 = 12;
	public const int VendorSpecificField = 13;
	public const int COMMA = 14;
	public const int SEMI = 15;
	public const int O_CURLY = 16;
	public const int C_CURLY = 17;
	public const int Ziffer = 18;
	public const int INT = 19;
	public const int Identifier = 20;
	public const int FLOAT_TAIL = 21;
	public const int EXPONENT = 22;
	public const int HEX_DIGIT = 23;
	public const int XINT = 24;
	public const int BINT = 25;
	public const int FLOAT_NAN = 26;
	public const int ESC = 27;
	public const int LSTRING = 28;
	public const int STRING = 29;
	public const int ASSEM_N = 30;
	public const int PROXYASSEM_N = 31;
	public const int PARAM_N = 32;
	public const int MODULE = 33;
	public const int MODULE_MEMBER_LIST = 34;
	public const int ExternalID = 35;
	public const int InputSlotMask = 36;
	public const int OutputSlotMask = 37;
	public const int ConfigSlotMask = 38;
	public const int YES = 39;
	public const int NO = 40;
	public const int ControlNet = 41;
	public const int DeviceNet = 42;
	public const int EtherNetIP = 43;
	public const int SL_COMMENT = 44;
	public const int WS = 45;
	public const int NEWLINE = 46;
	/// <summary>
	/// No rule matches EMPTY from input; AddEmpty puts it on placeholder nodes for blank fields.
	/// </summary>
	public const int EMPTY = 47;
	public const int SECTION = 48;
	public const int ENTRY_KEYWORD = 49;
	public const int EQUALS = 50;
	
	/// <summary>
	/// entry switches this between the lexers registered as "FieldLexer" and "EdsReaderLexer", so
	/// it must be assigned before file() runs or the first entry throws a null reference.
	/// </summary>
	public antlr.TokenStreamSelector	 selector;
	/// <summary>
	/// Receives every syntax error through reportError, so it must be non-null whenever a rule can
	/// fail.
	/// </summary>
	public ControlsBase.IMessageWindow  MessageWindow;  	
	/// <summary>
	/// Sends recognition errors to MessageWindow as Error messages, tagged with fileName and the
	/// exception's line and column.
	/// </summary>
	public override void reportError(antlr.RecognitionException ex) 
	{
		MessageWindow.Print(ControlsBase.MessageFileType.Error, fileName,
			ex.line, ex.column,	ex.Message);
	}

	/// <summary>
	/// Used only as the file label in reported errors; NoViableAltException is built with the base
	/// parser's getFilename(), which is a separate value.
	/// </summary>
	public string fileName = string.Empty;

	/// <summary>
	/// Adds an EMPTY node for a field position that holds no value, without consuming tok, so the
	/// separator is still there for the loop in fields or the caller's match. Example: for "A =
	/// 1,,3;" the children become INT, EMPTY, INT, and for "A = 1,;" the trailing EMPTY is added
	/// while SEMI is next, which also sets MyAST.bNextIsEmpty.
	/// </summary>
	void AddEmpty(ASTPair currentAST, antlr.Token tok)
	{
		// If next SEMI then lastfield empty
		if(LA(1) == SEMI)
			MyAST.bNextIsEmpty = true;

		antlr.collections.AST	tmp184_AST = null;
		tmp184_AST = astFactory.create(EMPTY);
		// initialize copies tok's text and type, so the type is set back to EMPTY on the next
		// line; the node keeps the separator's text.
		tmp184_AST.initialize(tok);
		tmp184_AST.Type = EMPTY;
		// Added as a sibling in the caller's currentAST, so it takes the place of a value in the
		// list that fields is building.
		astFactory.addASTChild(ref currentAST, (AST)tmp184_AST);
	}
  
	/// <summary>
	/// Every constructor runs this exactly once, because the public one-argument forms chain to the
	/// k-taking ones. It installs the token names used in error messages and prepares the AST
	/// factory before any rule runs.
	/// </summary>
	protected void initialize() {
		tokenNames = tokenNames_;
		initializeFactory();
	}


  /// <summary>
  /// k is the lookahead depth; the rules only ever test LA(1), and the public constructors fix k at
  /// 1.
  /// </summary>
  protected EdsReaderParser(TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
  {
    initialize();
  }
  
  public EdsReaderParser(TokenBuffer tokenBuf) : this(tokenBuf,1)
  {
  }
  
  protected EdsReaderParser(TokenStream lexer, int k) : base(lexer,k)
  {
    initialize();
  }
  
  public EdsReaderParser(TokenStream lexer) : this(lexer,1)
  {
  }
  
  /// <summary>
  /// Takes its token source and position from shared input state, with lookahead fixed at 1.
  /// </summary>
  public EdsReaderParser(ParserSharedInputState state) : base(state,1)
  {
    initialize();
  }
  
	/// <summary>
	/// Top-level rule that needs at least one section and returns the sections as a sibling list
	/// with no common root.
	/// </summary>
	public void file() //throws RecognitionException, TokenStreamException
 {
  // Cleared first so that a failed rule hands null, not a stale tree, to its caller.
  returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
  antlr.collections.AST file_AST = null;
  
  try {      // for error handling
   {	// ( ... )+
    // Counts sections so that a first token other than SECTION throws, while a non-SECTION token
    // after at least one section just ends the loop.
    int _cnt=0;
    for (;;) {
     if ((LA(1)==SECTION)) {
      section();
      astFactory.addASTChild(ref currentAST, (AST)returnAST);
     }
     else {
      if (_cnt >= 1) { break; } else {throw new antlr.NoViableAltException(LT(1), getFilename());}
     }
     
     _cnt++;
    }
   }  // ( ... )+
   file_AST = currentAST.root;
  }
  catch (antlr.RecognitionException ex) {
   // Recovery: drop the offending token, then skip tokens until one in tokenSet_0_; consumeUntil
   // also stops at EOF.
   reportError(ex);
   consume();
   consumeUntil(tokenSet_0_);
  }
  returnAST = file_AST;
 }
	
	/// <summary>
	/// Makes the SECTION token the root and hangs each following entry under it as a child; with no
	/// entries the section node has no children.
	/// </summary>
	public void section() //throws RecognitionException, TokenStreamException
    {
    returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
    antlr.collections.AST section_AST = null;
    
    try {      // for error handling
      antlr.collections.AST tmp185_AST = null;
      // The node is built from LT(1) before match consumes it, so it keeps the section token's
      // text.
      tmp185_AST = astFactory.create(LT(1));
      astFactory.makeASTRoot(ref currentAST, (AST)tmp185_AST);
      match(SECTION);
      {    // ( ... )*
        for(;;)
        {
          // The loop stops at the first token that is not ENTRY_KEYWORD and leaves it for file to
          // test as the next SECTION.
          if ((LA(1)==ENTRY_KEYWORD)) {
            entry();
            astFactory.addASTChild(ref currentAST, (AST)returnAST);
          }
          else
          {
            break;
          }
        }
      }  // ( ... )*
      section_AST = currentAST.root;
    }
    catch (antlr.RecognitionException ex) {
      reportError(ex);
      consume();
      // Resumes at a token in tokenSet_1_, the set section uses to skip past a damaged entry.
      consumeUntil(tokenSet_1_);
    }
    returnAST = section_AST;
  }
  
	/// <summary>
	/// Builds a tree rooted at the key token, whose children are the value fields; EQUALS and SEMI
	/// are matched but not added. With one token of lookahead the buffer only fetches the next
	/// token when it is next asked for. That is why the lexer is switched after EQUALS and again
	/// after SEMI: the first value and the next key are then read by the right lexer.
	/// </summary>
	public void entry() //throws RecognitionException, TokenStreamException
   {
    returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
    antlr.collections.AST entry_AST = null;
    
    try {      // for error handling
      antlr.collections.AST tmp186_AST = null;
      tmp186_AST = astFactory.create(LT(1));
      astFactory.makeASTRoot(ref currentAST, (AST)tmp186_AST);
      match(ENTRY_KEYWORD);
      match(EQUALS);
      			// Must come after match(EQUALS) and before fields reads LA(1), so the first value
      			// token comes from the field lexer.
      			selector.select("FieldLexer"); 
      fields();
      // fields returns a sibling list, so every field and EMPTY placeholder becomes a direct child
      // of the key node.
      astFactory.addASTChild(ref currentAST, (AST)returnAST);
      match(SEMI);
      				// Switches back only after SEMI is consumed, so the next key or SECTION token
      				// is read by the top-level lexer.
      				selector.select("EdsReaderLexer");
      entry_AST = currentAST.root;
    }
    catch (antlr.RecognitionException ex) {
      reportError(ex);
      consume();
      // Resumes at a token in tokenSet_2_, the set entry uses after an error.
      consumeUntil(tokenSet_2_);
    }
    returnAST = entry_AST;
  }
  
	/// <summary>
	/// Reads one or more comma-separated fields and returns them as a flat sibling list with no
	/// root node. A position whose next token is COMMA, SEMI or C_CURLY gets an EMPTY node instead
	/// of a value. On well-formed input the list therefore always has one more node than there are
	/// commas at this level: "A = ;" yields one EMPTY, and "1,,3" yields three nodes. The list ends
	/// at the first token after a field that is not COMMA, and the caller matches SEMI or C_CURLY.
	/// </summary>
	public void fields() //throws RecognitionException, TokenStreamException
 {
  returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
  antlr.collections.AST fields_AST = null;
  
  try {      // for error handling
   // The tokens that lead to field() are exactly those that field and item accept, so any change
   // to the value tokens must be made in all three switches.
   switch ( LA(1) )    {
    case FLOAT       : 
    case TIME       : 
    case DATE       : 
    case InputSlotMask0       : 
    case InputSlotMask1       : 
    case OutputSlotMask0       : 
    case OutputSlotMask1       : 
    case ConfigSlotMask0       : 
    case ConfigSlotMask1       : 
    case VendorSpecificField       : 
    case O_CURLY       : 
    case INT       : 
    case XINT       : 
    case BINT       : 
    case FLOAT_NAN       : 
    case STRING       : 
    case ASSEM_N       : 
    case PROXYASSEM_N       : 
    case PARAM_N       : 
    case MODULE       : 
    case MODULE_MEMBER_LIST       : 
    case ExternalID       : 
    case YES       : 
    case NO       : 
    case ControlNet       : 
    case DeviceNet       : 
    case EtherNetIP       : 
    {
     field();
     astFactory.addASTChild(ref currentAST, (AST)returnAST);
     break;
    }
    case C_CURLY:
    case COMMA:
    case SEMI:
    {
     // AddEmpty does not consume, so this separator stays next for the loop below or for the
     // caller.
     AddEmpty(currentAST, LT(1));
     break;
    }
    default:
    {
     // Any other token, such as EOF, cannot start a value list at all.
     throw new antlr.NoViableAltException(LT(1), getFilename());
    }
   }
   {    // ( ... )*
    for (;;) {
     if ((LA(1)==COMMA)) {
      // Each COMMA adds exactly one more node, either a field or an EMPTY placeholder.
      match(COMMA);
      switch ( LA(1) )      {
       case FLOAT       : 
       case TIME       : 
       case DATE       : 
       case InputSlotMask0       : 
       case InputSlotMask1       : 
       case OutputSlotMask0       : 
       case OutputSlotMask1       : 
       case ConfigSlotMask0       : 
       case ConfigSlotMask1       : 
       case VendorSpecificField       : 
       case O_CURLY       : 
       case INT       : 
       case XINT       : 
       case BINT       : 
       case FLOAT_NAN       : 
       case STRING       : 
       case ASSEM_N       : 
       case PROXYASSEM_N       : 
       case PARAM_N       : 
       case MODULE       : 
       case MODULE_MEMBER_LIST       : 
       case ExternalID       : 
       case YES       : 
       case NO       : 
       case ControlNet       : 
       case DeviceNet       : 
       case EtherNetIP       : 
       {
        field();
        astFactory.addASTChild(ref currentAST, (AST)returnAST);
        break;
       }
       case C_CURLY:
       case COMMA:
       case SEMI:
       {
        // A comma directly followed by another separator marks a blank field; for "1,}" the EMPTY
        // is added here and C_CURLY is left for field to match.
        AddEmpty(currentAST, LT(1));
        break;
       }
       default:
       {
        throw new antlr.NoViableAltException(LT(1), getFilename());
       }
      }
     }
     else
     {
      break;
     }
     
    }
   }    // ( ... )*
   fields_AST = currentAST.root;
  }
  catch (antlr.RecognitionException ex) {
   reportError(ex);
   consume();
   // Resumes at a token in tokenSet_3_, the set fields uses after an error.
   consumeUntil(tokenSet_3_);
  }
  returnAST = fields_AST;
 }
	
	/// <summary>
	/// A field is either a single value token read by item, or a brace group. In a group, O_CURLY
	/// becomes the root, the nested list becomes its children, and C_CURLY is matched but left out
	/// of the tree. Example: "{1,2}" yields O_CURLY with INT and INT children, and "{}" yields
	/// O_CURLY with one EMPTY child because fields sees C_CURLY first. Groups nest to any depth
	/// through the recursion between field and fields.
	/// </summary>
	public void field() //throws RecognitionException, TokenStreamException
    {
    returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
    antlr.collections.AST field_AST = null;
    
    try {      // for error handling
      switch ( LA(1) )
      {
        case FLOAT:
        case TIME:
        case DATE:
        case InputSlotMask0:
        case InputSlotMask1:
        case OutputSlotMask0:
        case OutputSlotMask1:
        case ConfigSlotMask0:
        case ConfigSlotMask1:
        case VendorSpecificField:
        case INT:
        case XINT:
        case BINT:
        case FLOAT_NAN:
        case STRING:
        case ASSEM_N:
        case PROXYASSEM_N:
        case PARAM_N:
        case MODULE:
        case MODULE_MEMBER_LIST:
        case ExternalID:
        case YES:
        case NO:
        case ControlNet:
        case DeviceNet:
        case EtherNetIP:
        {
          item();
          astFactory.addASTChild(ref currentAST, (AST)returnAST);
          // item's node is the only one added, so it becomes the root that is returned.
          field_AST = currentAST.root;
          break;
        }
        case O_CURLY:
        {
          antlr.collections.AST tmp196_AST = null;
          tmp196_AST = astFactory.create(LT(1));
          // The brace token itself becomes the group's root, so later code finds nested values as
          // children of an O_CURLY node.
          astFactory.makeASTRoot(ref currentAST, (AST)tmp196_AST);
          match(O_CURLY);
          fields();
          astFactory.addASTChild(ref currentAST, (AST)returnAST);
          // Reached only after the nested list has stopped at a token other than COMMA; anything
          // but C_CURLY raises the error handled below.
          match(C_CURLY);
          field_AST = currentAST.root;
          break;
        }
      default:
      {
        throw new antlr.NoViableAltException(LT(1), getFilename());
      }
    }
    }
    catch (antlr.RecognitionException ex) {
      reportError(ex);
      consume();
      // Resumes at a token in tokenSet_4_, the set that field and item share.
      consumeUntil(tokenSet_4_);
    }
    returnAST = field_AST;
  }
  
	/// <summary>
	/// Turns the current value token into a single leaf node that carries that token's type and
	/// text. Every case works the same way and differs only in the token type it matches. The node
	/// is built from LT(1) before match consumes the token.
	/// </summary>
	public void item() //throws RecognitionException, TokenStreamException
    {
    returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
    antlr.collections.AST item_AST = null;
    
    try {      // for error handling
      switch ( LA(1) )
      {
        case INT:
        {
          antlr.collections.AST tmp199_AST = null;
          tmp199_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp199_AST);
          match(INT);
          item_AST = currentAST.root;
          break;
        }
        case FLOAT:
        {
          antlr.collections.AST tmp200_AST = null;
          tmp200_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp200_AST);
          match(FLOAT);
          item_AST = currentAST.root;
          break;
        }
        case DATE:
        {
          antlr.collections.AST tmp201_AST = null;
          tmp201_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp201_AST);
          match(DATE);
          item_AST = currentAST.root;
          break;
        }
        case TIME:
        {
          antlr.collections.AST tmp202_AST = null;
          tmp202_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp202_AST);
          match(TIME);
          item_AST = currentAST.root;
          break;
        }
        case XINT:
        {
          antlr.collections.AST tmp203_AST = null;
          tmp203_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp203_AST);
          match(XINT);
          item_AST = currentAST.root;
          break;
        }
        case BINT:
        {
          antlr.collections.AST tmp204_AST = null;
          tmp204_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp204_AST);
          match(BINT);
          item_AST = currentAST.root;
          break;
        }
        case STRING:
        {
          antlr.collections.AST tmp205_AST = null;
          tmp205_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp205_AST);
          match(STRING);
          item_AST = currentAST.root;
          break;
        }
        case FLOAT_NAN:
        {
          antlr.collections.AST tmp206_AST = null;
          tmp206_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp206_AST);
          match(FLOAT_NAN);
          item_AST = currentAST.root;
          break;
        }
        case ASSEM_N:
        {
          antlr.collections.AST tmp207_AST = null;
          tmp207_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp207_AST);
          match(ASSEM_N);
          item_AST = currentAST.root;
          break;
        }
        case PROXYASSEM_N:
        {
          antlr.collections.AST tmp208_AST = null;
          tmp208_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp208_AST);
          match(PROXYASSEM_N);
          item_AST = currentAST.root;
          break;
        }
        case PARAM_N:
        {
          antlr.collections.AST tmp209_AST = null;
          tmp209_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp209_AST);
          match(PARAM_N);
          item_AST = currentAST.root;
          break;
        }
        case MODULE:
        {
          antlr.collections.AST tmp210_AST = null;
          tmp210_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp210_AST);
          match(MODULE);
          item_AST = currentAST.root;
          break;
        }
        case MODULE_MEMBER_LIST:
        {
          antlr.collections.AST tmp211_AST = null;
          tmp211_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp211_AST);
          match(MODULE_MEMBER_LIST);
          item_AST = currentAST.root;
          break;
        }
        case YES:
        {
          antlr.collections.AST tmp212_AST = null;
          tmp212_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp212_AST);
          match(YES);
          item_AST = currentAST.root;
          break;
        }
        case NO:
        {
          antlr.collections.AST tmp213_AST = null;
          tmp213_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp213_AST);
          match(NO);
          item_AST = currentAST.root;
          break;
        }
        case ExternalID:
        {
          antlr.collections.AST tmp214_AST = null;
          tmp214_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp214_AST);
          match(ExternalID);
          item_AST = currentAST.root;
          break;
        }
        case InputSlotMask0:
        {
          antlr.collections.AST tmp215_AST = null;
          tmp215_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp215_AST);
          match(InputSlotMask0);
          item_AST = currentAST.root;
          break;
        }
        case InputSlotMask1:
        {
          antlr.collections.AST tmp216_AST = null;
          tmp216_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp216_AST);
          match(InputSlotMask1);
          item_AST = currentAST.root;
          break;
        }
        case OutputSlotMask0:
        {
          antlr.collections.AST tmp217_AST = null;
          tmp217_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp217_AST);
          match(OutputSlotMask0);
          item_AST = currentAST.root;
          break;
        }
        case OutputSlotMask1:
        {
          antlr.collections.AST tmp218_AST = null;
          tmp218_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp218_AST);
          match(OutputSlotMask1);
          item_AST = currentAST.root;
          break;
        }
        case ConfigSlotMask0:
        {
          antlr.collections.AST tmp219_AST = null;
          tmp219_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp219_AST);
          match(ConfigSlotMask0);
          item_AST = currentAST.root;
          break;
        }
        case ConfigSlotMask1:
        {
          antlr.collections.AST tmp220_AST = null;
          tmp220_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp220_AST);
          match(ConfigSlotMask1);
          item_AST = currentAST.root;
          break;
        }
        case ControlNet:
        {
          antlr.collections.AST tmp221_AST = null;
          tmp221_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp221_AST);
          match(ControlNet);
          item_AST = currentAST.root;
          break;
        }
        case DeviceNet:
        {
          antlr.collections.AST tmp222_AST = null;
          tmp222_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp222_AST);
          match(DeviceNet);
          item_AST = currentAST.root;
          break;
        }
        case EtherNetIP:
        {
          antlr.collections.AST tmp223_AST = null;
          tmp223_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp223_AST);
          match(EtherNetIP);
          item_AST = currentAST.root;
          break;
        }
        case VendorSpecificField:
        {
          antlr.collections.AST tmp224_AST = null;
          tmp224_AST = astFactory.create(LT(1));
          astFactory.addASTChild(ref currentAST, (AST)tmp224_AST);
          match(VendorSpecificField);
          item_AST = currentAST.root;
          break;
        }
        default:
        {
          // field only calls item for the types listed above, so this is reached only when item is
          // called directly with another token.
          throw new antlr.NoViableAltException(LT(1), getFilename());
        }
      }
    }
    catch (antlr.RecognitionException ex) {
      // Shares tokenSet_4_ with field, so after an error both resume at the same tokens.
      reportError(ex);
      consume();
      consumeUntil(tokenSet_4_);
    }
    returnAST = item_AST;
  }
  
  /// <summary>
  /// Keeps an AST factory that is already present, or creates a default one; either way its
  /// node-type limit is set afterwards.
  /// </summary>
  private void initializeFactory()
  {
    if(astFactory == null) {
      astFactory = new antlr.ASTFactory();
    }
    initializeASTFactory( astFactory );
  }
  static public void initializeASTFactory( antlr.ASTFactory factory )
  {
    // 50 is EQUALS, the largest token type declared here, so the factory covers every node type
    // this parser creates, including EMPTY.
    factory.setMaxNodeType(50);
  }
  
  /// <summary>
  /// Each mk_tokenSet_N_ packs a set of token types into 64-bit words, one bit per type, for
  /// consumeUntil. tokenSet_0_ serves file, _1_ section, _2_ entry, _3_ fields, and _4_ both field
  /// and item.
  /// </summary>
  private static long[] mk_tokenSet_0_()
  {
    long[] data = {2L, 0L};
    return data;
  }
  /// <summary>
  /// Built once when the class loads; changing a set changes where the matching rule resumes after
  /// an error.
  /// </summary>
  public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
  private static long[] mk_tokenSet_1_()
  {
    long[] data = {281474976710658L, 0L};
    return data;
  }
  public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
  private static long[] mk_tokenSet_2_()
  {
    long[] data = {844424930131970L, 0L};
    return data;
  }
  public static readonly BitSet tokenSet_2_ = new BitSet(mk_tokenSet_2_());
  private static long[] mk_tokenSet_3_()
  {
    long[] data = {163840L, 0L};
    return data;
  }
  public static readonly BitSet tokenSet_3_ = new BitSet(mk_tokenSet_3_());
  private static long[] mk_tokenSet_4_()
  {
    long[] data = {180224L, 0L};
    return data;
  }
  public static readonly BitSet tokenSet_4_ = new BitSet(mk_tokenSet_4_());

  /// <summary>
  /// Display names indexed by token type, so entry N names the type whose constant is N; indices 0
  /// and 2 have no constant and hold placeholders. initialize installs this array as tokenNames for
  /// error messages, so any new token type needs an entry at its exact index.
  /// </summary>
  static public readonly string[] tokenNames_ = new string[] {
    @"""<0>""",
    @"""EOF""",
    @"""<2>""",
    @"""NULL_TREE_LOOKAHEAD""",
    @"""FLOAT""",
    @"""TIME""",
    @"""DATE""",
    @"""InputSlotMask0""",
    @"""InputSlotMask1""",
    @"""OutputSlotMask0""",
    @"""OutputSlotMask1""",
    @"""ConfigSlotMask0""",
    @"""ConfigSlotMask1""",
    @"""VendorSpecificField""",
    @"""COMMA""",
    @"""SEMI""",
    @"""O_CURLY""",
    @"""C_CURLY""",
    @"""Ziffer""",
    @"""INT""",
    @"""Identifier""",
    @"""FLOAT_TAIL""",
    @"""EXPONENT""",
    @"""HEX_DIGIT""",
    @"""XINT""",
    @"""BINT""",
    @"""FLOAT_NAN""",
    @"""ESC""",
    @"""LSTRING""",
    @"""STRING""",
    @"""ASSEM_N""",
    @"""PROXYASSEM_N""",
    @"""PARAM_N""",
    @"""MODULE""",
    @"""MODULE_MEMBER_LIST""",
    @"""ExternalID""",
    @"""InputSlotMask""",
    @"""OutputSlotMask""",
    @"""ConfigSlotMask""",
    @"""YES""",
    @"""NO""",
    @"""ControlNet""",
    @"""DeviceNet""",
    @"""EtherNetIP""",
    @"""SL_COMMENT""",
    @"""WS""",
    @"""NEWLINE""",
    @"""EMPTY""",
    @"""SECTION""",
    @"""ENTRY_KEYWORD""",
    @"""EQUALS"""
  };
}
}
