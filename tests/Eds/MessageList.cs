/*
 * Collects what the Eds tests' code prints to its message window as pairs of line number and text.
 * File, column and file type are dropped, the typed overload forwards to the plain one, and
 * clearing empties the list.
 */
using System.Collections.Generic;
using ControlsBase;

namespace SysaTix.Tests.EdsLibrary
{
    /// <summary>
    /// Message window of the Eds tests: keeps every message with its line.
    /// </summary>
    class MessageList : IMessageWindow
    {
        public readonly List<KeyValuePair<int, string>> Messages = new List<KeyValuePair<int, string>>();

        public void Print(string file, int line, int column, string message)
        {
            Messages.Add(new KeyValuePair<int, string>(line, message));
        }

        public void Print(MessageFileType fileType, string file, int line, int column, string message)
        {
            Print(file, line, column, message);
        }

        public void ClearAllMessages()
        {
            Messages.Clear();
        }
    }
}
