namespace Eds.DeviceNet.Antlr
{
    /// <summary>
    /// Token types of a quoted parameter or section reference: the FieldLexer reads every quoted
    /// value, references too, as STRING.
    /// </summary>
    public class APS3BaseWalker
    {
        public const int QuotedParameterReference = Reader.EdsReaderParserTokenTypes.STRING;
        public const int QuotedSectionReference = Reader.EdsReaderParserTokenTypes.STRING;
    }
}
