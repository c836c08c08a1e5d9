/*
 * Wraps an IMessageWindow that is also a WinForms Control, so Print and ClearAllMessages calls
 * from any thread are queued onto that control's thread with BeginInvoke. Callers return without
 * waiting for the window to act. Wrapping an existing invoker unwraps it to its inner window. A
 * window not derived from Control is rejected with NotDerivedFromControl at construction.
 * MessageCounter is a separate decorator that forwards every call to another IMessageWindow and
 * counts Print calls until ResetCount.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace ControlsBase
{
    public class MessageWindowInvoker : IMessageWindow
    {
        IMessageWindow messageWindow;

        Control messageWindowControl;

        public MessageWindowInvoker(IMessageWindow messageWindow)
        {
            // When an invoker is passed in, its inner window becomes the target, so each call is
            // marshalled once instead of through two BeginInvoke hops.
            MessageWindowInvoker messageWindowInvoker = messageWindow as MessageWindowInvoker;
            if (messageWindowInvoker != null)
            {
                messageWindow = messageWindowInvoker.messageWindow;
            }
            
            // The runtime type must be Control or derive from it; the cast to Control below relies
            // on this check.
            if (typeof(Control).GetTypeInfo().IsAssignableFrom(messageWindow.GetType().GetTypeInfo()))
            {
                this.messageWindow = messageWindow;
                this.messageWindowControl = (Control)messageWindow;
            }
            else
            {
                throw new NotDerivedFromControl(messageWindow);
            }
        }

        public void Print(string file, int line, int column, string message)
        {
            Print(MessageFileType.Unknown, file, line, column, message);
        }

        public void Print(MessageFileType fileType, string file, int line, int column, string message)
        {
            // Calls made after the control is disposed are dropped silently instead of queued.
            if (!messageWindowControl.IsDisposed)
            {
                // The object array must match PrintDelegate's parameter order, because BeginInvoke
                // passes it positionally to the inner window's Print.
                messageWindowControl.BeginInvoke(
                    new PrintDelegate(
                    messageWindow.Print), 
                    new Object[]
                        { 
                            fileType, 
                            file, 
                            line, 
                            column, 
                            message 
                        });
            }
        }

        public void ClearAllMessages()
        {
            if (!messageWindowControl.IsDisposed)
            {
                messageWindowControl.BeginInvoke(
                    new ClearAllMessagesDelegate(
                    messageWindow.ClearAllMessages));
            }
        }

        public class NotDerivedFromControl : Exception
        {
            IMessageWindow messageWindow;

            public NotDerivedFromControl(IMessageWindow messageWindow)
            {
                this.messageWindow = messageWindow;
            }

            /// <summary>
            /// The text includes the rejected window's ToString result.
            /// </summary>
            public override string Message
            {
                get
                {
                    return string.Format(
                        "{0} not derived from System.Windows.Forms.Control",
                        messageWindow);
                }
            }
        }

        delegate void ClearAllMessagesDelegate();

        delegate void PrintDelegate(MessageFileType fileType, string file, int line, int column, string message);
    }

    public class MessageCounter : IMessageWindow
    {
        int count = 0;

        IMessageWindow messageWindow;

        public int Count
        {
            get
            {
                return count;
            }
        }

        public void ResetCount()
        {
            count = 0;
        }

        public MessageCounter(IMessageWindow messageWindow)
        {
            this.messageWindow = messageWindow;
        }

        public void Print(MessageFileType fileType, string file, int line, int column, string message)
        {
            ++count;
            messageWindow.Print(fileType, file, line, column, message);
        }

        /// <summary>
        /// Both Print overloads count. This one is implemented explicitly, so it can only be called
        /// through an IMessageWindow reference.
        /// </summary>
        void IMessageWindow.Print(string file, int line, int column, string message)
        {
            ++count;
            messageWindow.Print(file, line, column, message);
        }

        /// <summary>
        /// Clearing the messages leaves the count unchanged; only ResetCount zeroes it.
        /// </summary>
        public void ClearAllMessages()
        {
            messageWindow.ClearAllMessages();
        }
    }
}
