/*
 * Watches for gaps in the flow of filtered packages and, once a gap exceeds the configured
 * timeout, writes the most recent packages from a log snapshot to file on a thread-pool thread. A
 * one-second Windows Forms timer and each call to Filtered both measure the gap since the last
 * package. Filtered then stores the new time stamp and clears the flag, so each gap triggers at
 * most one dump. The display members of ILogWindow do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using System.Linq;
using CanComm;
using CommBase;
using ControlsBase;
using SelveRel.Tools.EventHandling;

namespace SysaTix.LogWindow
{
    public class MissingLogDumpWindow : ILogWindow, IDisposable
    {
        readonly System.Windows.Forms.Timer checkTimer;

        /// <summary>
        /// Starts at Int64.MaxValue so no gap can be measured, and no dump fire, until the first
        /// package has set a real time stamp.
        /// </summary>
        long ticksAtLastPackage = Int64.MaxValue;
        /// <summary>
        /// Set once a dump starts so that later timer ticks in the same gap do not repeat it; only
        /// Filtered clears it.
        /// </summary>
        private bool logdumpInitiated;

        public event EventHandler<EventArgs> LogDumpInitiated;

        public ILogSnapshotProvider SaveLog { get; set; }

        public MissingLogDumpWindow()
        {
            checkTimer = new System.Windows.Forms.Timer
            {
                Interval = 1000
            };
            checkTimer.Tick += checkTimer_Tick;
            checkTimer.Start();
        }

        void checkTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The empty catch below swallows any failure from the check or the dump so the
                // timer keeps ticking.
                if (IsLogDumpNecessary(DateTime.Now.Ticks))
                {
                    InitiateLogDump();
                }
            }
            catch
            {
                ;
            }
            finally
            {
                ;
            }
        }

        private bool IsLogDumpNecessary(long currentTicks)
        {
            if (currentTicks > ticksAtLastPackage)
            {
                try
                {
                    // The tick difference is wrapped in a DateTime only to read its minute, second
                    // and millisecond parts, which are summed as milliseconds; hours and days are
                    // dropped, so a gap of 1 h 0 min 2 s counts as 2000.
                    var timeSpan = new DateTime(currentTicks - ticksAtLastPackage);
                    
                    if (timeSpan.Millisecond + (timeSpan.Second*1000) + (timeSpan.Minute*60000) >
                        ApplicationSettings.Settings.Instance.LogDumpTimeoutValue)
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        void TriggerSnapshot()
        {
            var snapshot = SaveLog?.GetLogSnapshot();

            // Takes the last logDumpNoOfPackets entries: with 500 entries and a setting of 200,
            // startIndex is 300 and 200 are copied; with 50 entries startIndex is -150, so it is
            // clamped to 0 and all 50 are taken.
            int startIndex = (int)snapshot.Count - ApplicationSettings.Settings.Instance.logDumpNoOfPackets;
            int numberOfPackages = ApplicationSettings.Settings.Instance.logDumpNoOfPackets;
            if (startIndex<0)
            {
                startIndex = 0;
                numberOfPackages = (int) snapshot.Count;
            }

            // ToList materializes the range into a List, the type ExecuteDump casts its state back
            // to.
            var deepCopy = snapshot.Get((uint) startIndex, numberOfPackages).ToList();
            
            ThreadPool.QueueUserWorkItem(ExecuteDump, deepCopy);
        }

        static void ExecuteDump(object state)
        {
            // Any state that is not a List<ICanPackage> is ignored without a dump.
            var items = state as List<ICanPackage>;
            if (items == null)
            {
                return;
            }

            try
            {
                CanLog.DumpToFile(items);
            }
            catch (ThreadAbortException abortException)
            {
                Console.WriteLine("ThreadAbortException: "+abortException.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
            }
        }
        void InitiateLogDump()
        {
            if (logdumpInitiated)
            {
                return;
            }
            // The event is signalled before the snapshot is taken.
            OnLogDumpInitiated();
            logdumpInitiated = true;
            TriggerSnapshot();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the periodic gap checks; nothing else is released.
                checkTimer.Dispose();
            }
        }

        public void Add(ICommPackage package)
        {
        }

        public void UpdateItems()
        {
        }

        public void Filtered(ICommPackage package)
        {
            // Read once so the gap check and the new stamp in the finally block use the same
            // instant.
            var currentTicks = DateTime.Now.Ticks;
            try
            {
                if (!logdumpInitiated)
                {
                    if (IsLogDumpNecessary(currentTicks))
                    {
                        InitiateLogDump();
                    }
                }
            }
            catch
            {
                ;
            }
            finally
            {
                // Runs even if the check or dump throws, so every package ends the current gap and
                // re-arms the dump for the next one.
                logdumpInitiated = false;
                ticksAtLastPackage = currentTicks;
            }
        }

        public void Clear()
        {
        }

        public bool Freeze { get; set; }

        public bool FocusLast
        {
            get { return true; }
            set {} // ignore
        }

        public event EventHandler<EventArgs> FocusLastChanged;

        public void Select(ICanPackage[] packages)
        {
        }
        public event LogWindowDelegates.PropagateSelection PropagateSelection;
        private void OnLogDumpInitiated()
        {
            EventHelpers<EventArgs>.SignalEventAsync(LogDumpInitiated, this);
        }

    }
}
