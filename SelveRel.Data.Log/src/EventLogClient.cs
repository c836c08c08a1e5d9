using System;
using System.Diagnostics;

namespace SelveRel.Data.Log
{
    /// <summary>
    /// Writes the messages of the server it is created with to the system event log under a source.
    /// </summary>
    public class EventLogClient : LogClient
    {
        private readonly string source;

        public EventLogClient(string source, LogServer server)
        {
            this.source = source;
            AttachToServer(server);
        }

        public override void Log(string message, LogMessageSeverity severity, DateTime regTime)
        {
            EventLogEntryType type = severity == LogMessageSeverity.Error ? EventLogEntryType.Error
                : severity == LogMessageSeverity.Warning ? EventLogEntryType.Warning
                : EventLogEntryType.Information;
            EventLog.WriteEntry(source, message, type);
        }
    }
}
