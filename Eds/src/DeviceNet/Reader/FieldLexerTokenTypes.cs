/*
 * Integer token type codes for the field lexer; AST nodes are matched by comparing their type
 * against these. Codes 1 and 3 are the antlr reserved end-of-file and null-tree-lookahead values,
 * and the other codes run from 4 to 46 in sequence. Changing any value breaks every comparison
 * made against it, such as the MODULE test in the module option constructors.
 */
namespace Eds.DeviceNet.Reader {
	public class FieldLexerTokenTypes {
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
		/// <summary>
		/// The module option constructors set their module flag when a node has this type.
		/// </summary>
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
		/// <summary>
		/// Highest code in this table; the section nodes built by Sections.MakeNewSectionAst use
		/// type 48, which is not among these.
		/// </summary>
		public const int NEWLINE = 46;
	}
}
