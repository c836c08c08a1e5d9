/*
 * Event data holding one log message's text and severity, both set by the constructor and
 * read-only afterwards.
 */
using System;

namespace SelveRel.Data.Log
{
    public class LogMessageEventArgs : EventArgs
    {
        public LogMessageEventArgs(string message, LogMessageSeverity severity, DateTime regTime)
        {
            this.Message = message;
            this.Severity = severity;
        }

        public string Message { get; private set; }

        public LogMessageSeverity Severity { get; private set; }
    }
}
