// $ANTLR 2.7.5 (20050128): "EnumParser.g" -> "EnumParser.cs"$
namespace DeviceNetEdsEditor.Items
{
/// <summary>
/// These are the same codes as the constants in EnumLexer and EnumParser, and all three must stay
/// equal.
/// </summary>
public class EnumParserTokenTypes
 {
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int NUMBER = 4;
	public const int EQUALS = 5;
	public const int STRING = 6;
	public const int WS = 7;
	public const int NEWLINE = 8;
}
}
