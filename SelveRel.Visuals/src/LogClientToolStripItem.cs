/*
 * Shows the latest log message in a tool strip label, colored by severity, and clears it after
 * five seconds. A nested log client attached to a LogServer turns each message into an event. The
 * handler only stores the message and sets a volatile flag. A Windows Forms timer polls that flag
 * on the UI thread, restarts the fade-out timer and updates the text and color. Only the
 * constructor that takes a server starts polling.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SelveRel.Data.Log;
using System.Drawing;

namespace SelveRel.Visuals
{
    public class LogClientToolStripItem : ToolStripLabel
    {
        /// <summary>
        /// Turns each Log call into a LogMessageHappened event carrying the message, severity and
        /// time.
        /// </summary>
        class LogClientImplementation : LogClient
        {
            public event EventHandler<LogMessageEventArgs> LogMessageHappened;

            public override void Log(string message, LogMessageSeverity severity, DateTime regTime)
            {
                OnLogMessageHappened(new LogMessageEventArgs(message, severity, regTime));
            }

            protected virtual void OnLogMessageHappened(LogMessageEventArgs args)
            {
                Tools.EventHandling.EventHelpers<LogMessageEventArgs>.SignalEventAsync(LogMessageHappened, this, args);
            }
        }

        private LogClientImplementation client;

        public LogClientToolStripItem(LogServer server)
        {
            InitializeComponent();
            // Captured before any message recolors the label, so fadeOutTimer_Tick can restore it.
            originalBackColor = this.BackColor;
            client = new LogClientImplementation();
            // Subscribed before AttachToServer, so a message logged right after attaching already
            // reaches the handler.
            client.LogMessageHappened += new EventHandler<LogMessageEventArgs>(client_LogMessageHappened);
            client.AttachToServer(server);

            checkForNewMessageTimer.Enabled = true;
        }

        public LogClientToolStripItem(System.ComponentModel.IContainer container)
        {
            // This constructor creates no client and never enables the poll timer, so the label
            // stays empty.
            container.Add(this);

            InitializeComponent();
        }

        /// <summary>
        /// Runs on a worker thread, so it touches neither UI properties nor timers here. It only
        /// stores the message and raises the flag that the poll timer picks up on the UI thread.
        /// </summary>
        void client_LogMessageHappened(object sender, LogMessageEventArgs e)
        {
            this.lastLog = e;
            this.lastLogIsNew = true;
        }

        Color originalBackColor;
        LogMessageEventArgs lastLog;
        /// <summary>
        /// Volatile because it is written on the worker thread and read and reset on the UI thread
        /// by the poll timer.
        /// </summary>
        volatile bool lastLogIsNew;

        void ShowMessage()
        {
            // Keeps only the first line, cutting at the first \r and then at the first \n; e.g.
            // "Saved\r\nDetails" becomes "Saved".
            string txt = lastLog.Message;
            if (txt.Contains('\r'))
            {
                txt = txt.Substring(0, txt.IndexOf('\r'));
            }
            if (txt.Contains('\n'))
            {
                txt = txt.Substring(0, txt.IndexOf('\n'));
            }
            this.Text = txt;
            // Severities not listed here keep the label's current back color.
            switch (lastLog.Severity)
            {
                case LogMessageSeverity.Info:
                    this.BackColor = Color.LightBlue;
                    break;
                case LogMessageSeverity.Error:
                    this.BackColor = Color.Crimson;
                    break;
                case LogMessageSeverity.Conflict:
                    this.BackColor = Color.Moccasin;
                    break;
                case LogMessageSeverity.Done:
                    this.BackColor = Color.LightGreen;
                    break;
            }
            this.Invalidate();
        }

        private void fadeOutTimer_Tick(object sender, EventArgs e)
        {
            this.Text = string.Empty;
            this.BackColor = originalBackColor;
        }

        private void checkForNewMessageTimer_Tick(object sender, EventArgs e)
        {
            if (this.lastLogIsNew)
            {
                this.lastLogIsNew = false;
                // Restarting fadeOutTimer gives every new message the full 5000 ms.
                this.fadeOutTimer.Stop();
                this.fadeOutTimer.Interval = 5000;
                this.fadeOutTimer.Start();
                this.ShowMessage();
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            // The client is disposed first. The components container then disposes both timers,
            // which were created in it.
            if (disposing && client != null)
            {
                client.Dispose();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region VC generated

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer fadeOutTimer;
        private System.Windows.Forms.Timer checkForNewMessageTimer;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.fadeOutTimer = new System.Windows.Forms.Timer(this.components);
            this.checkForNewMessageTimer = new System.Windows.Forms.Timer(this.components);
            this.fadeOutTimer.Tick += new System.EventHandler(this.fadeOutTimer_Tick);
            this.checkForNewMessageTimer.Tick += new System.EventHandler(this.checkForNewMessageTimer_Tick);
        }
        #endregion 
    }
}
