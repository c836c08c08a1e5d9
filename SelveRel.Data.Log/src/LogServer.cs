/*
 * Messages enter only through the three Add methods, as Error, Info or Warning. Attach, Detach and
 * delivery share one lock on the client list, so the clients are handed one message at a time.
 */
using System;
using System.Collections.Generic;

namespace SelveRel.Data.Log
{
    /// <summary>
    /// Hands every message, stamped with the current time, to the attached clients whose filter
    /// lets it through.
    /// </summary>
    public class LogServer
    {
        private readonly List<LogClient> clients = new List<LogClient>();

        public void AddErrorMessage(string message)
        {
            AddMessage(message, LogMessageSeverity.Error);
        }

        public void AddInfoMessage(string message)
        {
            AddMessage(message, LogMessageSeverity.Info);
        }

        public void AddWarningMessage(string message)
        {
            AddMessage(message, LogMessageSeverity.Warning);
        }

        internal void Attach(LogClient client)
        {
            lock (clients)
            {
                // A client attached twice keeps a single entry, so it receives each message once.
                if (!clients.Contains(client))
                    clients.Add(client);
            }
        }

        internal void Detach(LogClient client)
        {
            lock (clients)
            {
                clients.Remove(client);
            }
        }

        private void AddMessage(string message, LogMessageSeverity severity)
        {
            // The time is taken once, before locking, so every client gets the same stamp even
            // when delivery waits for the lock.
            DateTime now = DateTime.Now;
            lock (clients)
            {
                foreach (LogClient client in clients)
                    client.Receive(message, severity, now);
            }
        }
    }
}
