using System;

namespace SelveRel.Data.Log
{
    /// <summary>
    /// Receives the messages of the servers it is attached to. LogFilter (none: all messages)
    /// picks the messages passed to Log; with FlushEveryMessage each is flushed at once.
    /// </summary>
    public abstract class LogClient : IDisposable
    {
        public Filter LogFilter { get; set; }

        public bool FlushEveryMessage { get; set; }

        public abstract void Log(string message, LogMessageSeverity severity, DateTime regTime);

        public void AttachToServer(LogServer server)
        {
            server.Attach(this);
        }

        public void DetachFromServer(LogServer server)
        {
            server.Detach(this);
        }

        /// <summary>
        /// Writes out what Log has buffered.
        /// </summary>
        protected virtual void Flush()
        {
        }

        internal void Receive(string message, LogMessageSeverity severity, DateTime regTime)
        {
            if (LogFilter != null && !LogFilter.Passes(severity))
                return;
            lock (this)
            {
                Log(message, severity, regTime);
                if (FlushEveryMessage)
                    Flush();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
