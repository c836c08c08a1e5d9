/*
 * Carries the text passed along when an I/O connection is aborted.
 */
using System;

namespace DeviceNetIOConnection
{
    internal class AbortEventArgs : EventArgs
    {
        public string Message;
        public AbortEventArgs(string message)
        {
            Message = message;
        }
    }
}
