using ApplicationSettings;
using CanComm;
using CommBase;
using ControlsBase;
using BravoVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

// ReSharper disable CheckNamespace
namespace SysaTix.LogWindow
// ReSharper restore CheckNamespace
{
    public class LogDumpWindow : ILogWindow
    {
        public ILogSnapshotProvider SaveLog { get; set; }

        #region members

        /// <summary>
        /// objects to manage delayed dump of CAN-logs
        /// </summary>
        private readonly List<LogList> logsToSaveDelayed = new List<LogList>();

        public LogDumpWindow()
        {
        }
        #endregion

        public void Add(ICommPackage package)
        {
            // check if there are objects in list, that shall be saved after a trigger was found and count how often have they been processed since trigger
            foreach (LogList logList in logsToSaveDelayed.ToList())
            {
                // Every package passed to Add counts toward each pending trigger. A trigger set to
                // N fires its snapshot on the Nth package after it.
                logList.CountAfterTrigger++;
                if (logList.CountAfterTrigger == logList.LogsToSaveAfterTrigger)
                {
                    // do trigger for this log 
                    TriggerSnapshot();
                    logsToSaveDelayed.Remove(logList);
                }
            }
            return;
        }

        public void UpdateItems()
        {

        }

        public void Filtered(ICommPackage package)
        {
            // trigger a snapshot
            if (Settings.Instance.NoOfPacketsToLogAfterTrigger == 0)
            {
                // no more save actions since trigger -> do snapshot now
                TriggerSnapshot();
            }
            else
            {
                // some further actions until trigger shall be proceded -> add log with counter to list
                logsToSaveDelayed.Add(new LogList()
                {
                    LogsToSaveAfterTrigger = Settings.Instance.NoOfPacketsToLogAfterTrigger
                });
            }
        }

        /// <summary>
        /// does a snapshot of the desired number of recorded logs and saves them to file (in background)
        /// </summary>
        private void TriggerSnapshot()
        {
            // copy read-only CAN log to item list
            IReadonlyCanLog allLog = SaveLog?.GetLogSnapshot();
            if (allLog == null)
            {
                return;
            }
            // Takes the last logDumpNoOfPackets entries. For example, with 500 logged and 200
            // wanted the range starts at 300; if fewer are logged, the whole log is taken.
            int firstIndex = (int)allLog.Count - Settings.Instance.logDumpNoOfPackets;
            int count = Settings.Instance.logDumpNoOfPackets;
            if (firstIndex < 0)
            {
                firstIndex = 0;
                count = (int)allLog.Count;
            }

            var itemsToSave = allLog.Get((uint)firstIndex, count).ToList();

            // save this gathered data in background
            ThreadPool.QueueUserWorkItem(ExecuteDump, itemsToSave);
        }


        #region ILog

        public void Clear()
        {

        }

        public bool Freeze { get; set; }

        public bool FocusLast
        {
            get { return true; }
            set { }
        }
        public event EventHandler<EventArgs> FocusLastChanged;

        public void Select(CanComm.ICanPackage[] packages)
        {

        }
        public event LogWindowDelegates.PropagateSelection PropagateSelection;

        #endregion

        /// <summary>
        /// Do actual write process
        /// </summary>
        /// <param name="state">write job containing CAN-logs</param>
        private static void ExecuteDump(object state)
        {
            // Anything other than a List<ICanPackage> is ignored without writing a file.
            List<ICanPackage> wj = state as List<ICanPackage>;
            if (wj == null)
            {
                return;
            }

            try
            {
                CanLog.DumpToFile(wj);
            }
            catch (ThreadAbortException ex)
            {
                Console.WriteLine(@"ThreadAbortException: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Object to count CAN-logs after a trigger and to check, if they shall be save after some further time.
        /// </summary>
        private sealed class LogList
        {
            public int CountAfterTrigger { get; set; }
            public int LogsToSaveAfterTrigger { get; set; }
        }

    }
}
