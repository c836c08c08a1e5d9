/*
 * Sets up logging for a service. The constructor creates a LogServer, attaches a file client under
 * the common application data folder and an event-log client limited to errors, and stores itself
 * as LastInstance. The static helpers write through LastInstance, so a Log must be constructed
 * before they are called, and the most recent instance receives every message.
 */
namespace ServiceCommons;

using System;
using System.Diagnostics;
using System.IO;
using SelveRel.Data.Log;

public class Log : IDisposable
{
    private LogServer log;
    private VbLogClient logClient;
    private EventLogClient eventLogClient;

    /// <summary>
    /// Overwritten by each constructor and not cleared by Dispose.
    /// </summary>
    private static Log lastInstance;

    public static Log LastInstance
    {
        get
        {
            return lastInstance;
        }
    }

    public Log(string companyName, string serviceName)
    {
        // For example, company "Acme" and service "Pump" give CommonApplicationData/Acme/Pump,
        // with the log files under its "log" subfolder.
        var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyName, serviceName);

        this.log = new LogServer();

        this.logClient = new VbLogClient(Path.Combine(dataPath, "log"), 268435456);
        this.logClient.AttachToServer(this.log);

        this.logClient.FlushEveryMessage = true;

        // Creating an event source can fail, for example without administrative rights; the
        // failure is written to the file log instead of stopping construction.
        try
        {
            if (!EventLog.SourceExists(serviceName))
            {
                EventLog.CreateEventSource(serviceName, "Application");
            }
        }
        catch (Exception exception)
        {
            this.log.AddErrorMessage("Exception: " + exception.Message);
        }

        this.eventLogClient = new EventLogClient(serviceName, this.log);
        // Only messages that pass a Filter built with Error severity reach the Windows event log.
        this.eventLogClient.LogFilter = new Filter(LogMessageSeverity.Error);
        this.eventLogClient.FlushEveryMessage = true;

        lastInstance = this;
    }

    /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Discards the message; nothing is recorded.
    /// </summary>
    public static void Debug(string message)
    {
    }

    /// <summary>
    /// Builds one message from the exception's message and stack trace, followed by each inner
    /// exception's message and stack trace under an "Inner exception" header. A null exception is
    /// logged as "Empty Exception".
    /// </summary>
    public static void Exception(Exception ex)
    {
        var exceptionMessage = "Empty Exception";
        if (ex != null)
        {
            exceptionMessage = ex.Message + "\n";
            exceptionMessage += ex.StackTrace;

            for (var tempException = ex.InnerException; tempException!=null; tempException = tempException.InnerException)
            {
                exceptionMessage += "\n\nInner exception:\n";

                exceptionMessage += tempException.Message + "\n";
                exceptionMessage += tempException.StackTrace;
            }
        }

        Log.LastInstance.log.AddErrorMessage(exceptionMessage);
    }
    public static void Error(string message)
    {
        Log.LastInstance.log.AddErrorMessage(message);
    }
    public static void Info(string message)
    {
        Log.LastInstance.log.AddInfoMessage(message);
    }
    public static void Warning(string message)
    {
        Log.LastInstance.log.AddWarningMessage(message);
    }


    /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Detaches each client from the server before disposing it; the LogServer itself is left
        // as it is.
        if (disposing)
        {
            if (this.eventLogClient != null)
            {
                this.eventLogClient.DetachFromServer(this.log);
                this.eventLogClient.Dispose();
            }

            if (this.logClient != null)
            {
                this.logClient.DetachFromServer(this.log);
                this.logClient.Dispose();
            }
        }
    }
}
