/*
 * Severity of a log message; a Filter matches one exact value.
 */
namespace SelveRel.Data.Log
{
    public enum LogMessageSeverity
    {
        Info,
        Warning,
        Error,
        Conflict,
        Done,
    }
}
