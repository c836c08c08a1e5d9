/*
 * Fans CAN packets and bus-status changes from an ActiveCanInterface out to a set of registered
 * log windows, running each window's filter and then routing the package to Add or Filtered.
 * Incoming batches arrive through the interface events and go to HandlePackets under clearLock.
 * After each batch, CheckForSleep throttles the thread and the UI invoke callback runs. Setting
 * Freeze stops live delivery and keeps a cloned copy of the in-memory log in canLog. File viewers
 * page through that copy, or through a browsed log file, in LogStepSize chunks via EndReached and
 * GetPackages. Load and Write persist each filtering window's definition inside one filter XML
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CanComm;
using SelveRel.Tools;
using CanComm.Filter;
using CommBase;
using CommBase.Protocol;
using CanOpenProtocol;
using Can;
using System.Linq;
using ControlsBase;
using CommBase.Filter;
using BravoVel;

namespace SysaTix.LogWindow
{
    public class LogManager : IDisposable, ILogSnapshotProvider, ILogBrowser
    {
        /// <summary>
        /// Page size for reading a frozen or browsed log, used both for EndReached paging and for
        /// the start index in BrowseLogFile.
        /// </summary>
        private const int LogStepSize = 5000;

        /// <summary>
        /// Never mutated in place: Add and Remove build a new array and swap the reference, so a
        /// loop holding the old reference is unaffected.
        /// </summary>
        private ILogWindow[] logWindows = new ILogWindow[] { };
        private ActiveCanInterface canInterface;
        /// <summary>
        /// Runs after each handled batch; when it is null, CheckForSleep throttling is skipped as
        /// well.
        /// </summary>
        private MainFrame.InvokeUpdate callInvokeLogWindows;
        private bool freeze;
        /// <summary>
        /// Frozen copy of the memory log or the log being browsed; it is disposed when replaced or
        /// when unfreezing.
        /// </summary>
        private ICanLog canLog;
        /// <summary>
        /// Throttle state for CheckForSleep: batches counted per wall-clock second, batches between
        /// sleeps, countdown, sleep length in ms and total ms slept in the current period.
        /// </summary>
        private DateTime lastSecond;
        private int eventCounter;
        private int sleepSteps;
        private int sleepNext;
        private int sleepTime;
        private const int sleepNull = 5;
        private int sleepWhile;
        private DateTime lastClearTime;
        private List<CanStatus> currentCanStatuses = new List<CanStatus>();
        /// <summary>
        /// Serialises packet handling, Clear and EndLogMode; the private type keeps outside code
        /// from locking on it.
        /// </summary>
        private LockMe clearLock = new LockMe();
        /// <summary>
        /// Static, so every LogManager shares the last filter manager passed to Analyze; later
        /// pages fetched without one reuse it.
        /// </summary>
        private static FilterManager lastFilterManager = null;
        private bool disposed;
        /// <summary>
        /// Target batches per second for the throttle, adjusted by CheckForSleep within 10 to 30.
        /// </summary>
        private int allowedEvents = 20;

        /// <summary>
        /// Windows are told first. On true, the live MemoryCanLog is cloned; if cloning throws, the
        /// error is logged and canLog keeps its previous value. On false, the copy is disposed and
        /// EndLogMode clears all windows and the live memory log. The field is written last, so
        /// HandlePackets still delivers while the clone is taken.
        /// </summary>
        public bool Freeze {
            get {
                return freeze;
            }
            set {
                if (value == freeze)
                    return;
                foreach (ILogWindow logWindow in logWindows)
                    logWindow.Freeze = value;
                if (value) {
                    var memoryCanLog = canInterface.CanLog as MemoryCanLog;
                    if (memoryCanLog == null)
                        canLog = null;
                    else {
                        try {
                            canLog = memoryCanLog.Clone();
                        } catch (Exception e) {
                            log4net.LogManager.GetLogger("CAN Log-File").Error(e);
                        }
                    }
                }
                else {
                    // Freigabe der Kopie

                    if (canLog != null)
                        canLog.Dispose();
                    EndLogMode();
                }
                freeze = value;
			}
        }

        /// <summary>
        /// Method should be called to get the current Ui-Status for a button of the MenuBar.
        /// </summary>
        /// <param name="UIElement"></param>
        /// <returns></returns>
        public UI.Status UpdateUI(string UIElement) {
            // Element names must match exactly; the freeze button gets Checked ORed in while
            // frozen, and unknown names yield Invisible.
            switch (UIElement) {
            case "Freeze Log":
                UI.Status s = UI.Status.Visible;
                if (Freeze)
                    s |= UI.Status.Checked;
                return s;
            case "Clear Log":
                return UI.Status.Visible;
            default:
                return UI.Status.Invisible;
            }

        }

        public LogManager(ActiveCanInterface canInterface)
            : this(canInterface, null) { }

        /// <summary>
        /// Subscribes to both interface events immediately, so batches may arrive before any window
        /// is added; they then reach no window.
        /// </summary>
        public LogManager(ActiveCanInterface canInterface, MainFrame.InvokeUpdate callInvokeLogwins) {
            this.canInterface = canInterface;
            canInterface.CANEvent += canInterface_CANEvent;
            canInterface.CanStatusChanged += CanInterface_CanStatusChanged;

            lock (this)
                lastClearTime = GetCurrentTime();

            this.callInvokeLogWindows = callInvokeLogwins;
        }

        /// <summary>
        /// Adds the given lot window to the log manager, i.e. the window will
        /// receive CAN package that will be logged
        /// </summary>
        /// <param name="logWindow">the log windows to add</param>
        public void Add(ILogWindow logWindow) {
            // Copies into an array one slot longer rather than growing the live one, keeping
            // concurrent readers on a complete array.
            var logWins = new ILogWindow[logWindows.Length + 1];
            logWindows.CopyTo(logWins, 0);
            logWins[logWins.Length - 1] = logWindow;
            logWindows = logWins;

            logWindow.FocusLastChanged += logWindow_FocusLastChanged;
            logWindow.PropagateSelection += logWindow_PropagateSelection;
            // Only file viewers request further pages, so only they get the EndReached handler.
            if (logWindow is ILogFileViewer)
                ((ILogFileViewer)logWindow).EndReached += LogManager_EndReached; ;
        }

        /// <summary>
        /// Remove the given log window from the log manager, 
        /// i.e. the package receiveing will be stoped for this window
        /// </summary>
        /// <param name="logWindow"></param>
        public void Remove(ILogWindow logWindow) {
            logWindow.FocusLastChanged -= logWindow_FocusLastChanged;
            logWindow.PropagateSelection -= logWindow_PropagateSelection;

            if (logWindow is ILogFileViewer)
                ((ILogFileViewer)logWindow).EndReached -= LogManager_EndReached;

            // Expects the window to be registered exactly once, since the new array is one slot
            // shorter. in_ indexes the new array and out_ the old, and a skipped entry advances
            // only out_: removing B from [A,B,C] copies A to 0, skips B, then copies C to 1.
            var logWins = new ILogWindow[logWindows.Length - 1];
            int in_ = 0;
            int out_ = 0;
            foreach(var lw in logWindows) {
                if(lw == logWindow) {
                    out_++;
                    continue;
                }
                logWins[in_++] = logWindows[out_++];
            }
            logWindows = logWins;
        }

        /// <summary>
        /// Builds a text packet: if the number of statuses differs, including the first call with
        /// the empty initial list, the text is "Online". Otherwise it lists each status whose Value
        /// changed, as "Name: Value ", comparing by index. The packet goes through HandlePackets
        /// with empty error arrays, so it is filtered like any CAN package.
        /// </summary>
        private void CanInterface_CanStatusChanged(CanStatus[] status)  {
            // Create a message:
            string text = string.Empty;
            if (currentCanStatuses.Count != status.Count()) {
                text = "Online";
            }
            else {
                for (int i = 0; i < status.Count(); i++) {
                    var old = currentCanStatuses[i];
                    var now = status[i];
                    if (old.Value != now.Value)
                        text += now.Name + ": " + now.Value + " ";
                }
            }

            var packets = new List<ICanPackage>();
            packets.Add(new BusStatusChangePacket { Data = System.Text.Encoding.ASCII.GetBytes(text) }); ;
            HandlePackets(packets.ToArray(), new List<IError>().ToArray(), new List<IError>().ToArray());
            // Stores a copy of the array as the baseline for the next comparison.
            currentCanStatuses = new List<CanStatus>(status);
        }

        private void canInterface_CANEvent(ICanPackage[] packages, IError[] canOpenErrors, IError[] deviceNetErrors) {
            HandlePackets(packages, canOpenErrors, deviceNetErrors);
        }

        private void HandlePackets(
            ICanPackage[] packages, IError[] canOpenErrors, IError[] deviceNetErrors
        )
        {
            // The lock covers the whole batch, including the UI callback and any automatic freeze
            // at the end.
            lock (clearLock)   {
                // Add and Remove swap in a new array from the UI thread: the batch works on one.
                var logWindows = this.logWindows;
                // A frozen manager drops the batch before the try, so neither throttling nor the
                // UI callback runs.
                if (Freeze)
                    return;

                bool triggeredFilter = false;
                ICanPackage triggeringPackage = null;

                try {
                    int packageCount = packages.Length;

                    // Allocated once per batch and shared by all its packages; filterIncomplete is
                    // not reset, so once set for a window it stays set for later packages in the
                    // same batch.
                    var filterResult = new FilterAction[logWindows.Length];
                    var comments = new object[logWindows.Length];
                    var filterIncomplete = new bool[logWindows.Length];
                    
                    for (int i = 0; i < packageCount; i++) {
                        ICanPackage package = packages[i];

                        bool transfer = false;
                        bool transferDump = false;
                        bool transferMiss = false;
                        // First pass: every window's result is worked out before any delivery,
                        // because the routing of one window depends on whether any other window
                        // passed the package (transfer) or asked for a dump.
                        for (int j = 0; j < logWindows.Length; j++) {
                            var lw = logWindows[j];
                            var result = FilterAction.Show;
                            if (lw is IUseFilter) {
                                result = ((IUseFilter)lw).Filter.Filter(package, ref filterIncomplete[j], out comments[j]);

                                if (result == FilterAction.Stop) {
                                    triggeredFilter = true;
                                    triggeringPackage = package;
                                }
                                // Delete in an BradanorLogWindow also counts as a transfer, as Pass
                                // does.
                                if (result == FilterAction.Delete && lw is BradanorLogWindow)
                                    transfer = true;
                            }
                            else if (lw is LogDumpWindow || lw is MissingLogDumpWindow) {
                                // Log-Dump kriegt nix "einfach so"
                            }
                            else
                                filterIncomplete[j] = true;

                            // Pass is stored as Delete: the passing window gets Filtered, while
                            // transfer makes incomplete-filter windows filter it too.
                            if (result == FilterAction.Pass) {
                                transfer = true;
                                filterResult[j] = FilterAction.Delete;   // Nicht filtern weil schon passiert ist
                            }
                            else
                                filterResult[j] = result;

                            if (result == FilterAction.IgnoreDeviceNet) {
                                transferDump = true;
                            }

                            if (result == FilterAction.IgnoreCanOpen) {
                                transferMiss = true;
                            }

                        }

                        // Second pass. Precedence makes the condition Freeze, or a Stop already
                        // seen in this batch, or Delete, or (incomplete filter and transfer). Dump
                        // windows skip that branch entirely; they get Filtered only when another
                        // window returned IgnoreDeviceNet or IgnoreCanOpen, and otherwise fall
                        // through to Add.
                        for (int j = 0; j < logWindows.Length; j++) {
                            ILogWindow lw = logWindows[j];
                            FilterAction fr = filterResult[j];
                            // triggeredFilter stays set for the rest of the batch, so every later
                            // package is routed to Filtered in the other windows.
                            if (Freeze || triggeredFilter || fr == FilterAction.Delete || filterIncomplete[j] && transfer) {
                                if(lw is LogDumpWindow || lw is MissingLogDumpWindow)
                                    continue;/*Change for the Logging of the DeviceNet-Log-Window. This is needed because theoretically the DeviceNet-Log is able to log the scaned CNA-Packages, but the CanOpen-Log is/ should be not.*/
                                lw.Filtered(package);
                            }
                            else if (transferDump && lw is LogDumpWindow)
                                lw.Filtered(package);
                            else if (transferMiss && lw is MissingLogDumpWindow)
                                lw.Filtered(package);
                            else {
                                lw.Add(package);
                                // The comment object comes from that window's filter; the as-cast
                                // gives null when it is not a string.
                                if (fr == FilterAction.Comment && ApplicationSettings.Settings.Instance.ShowCommentsInCanLog) {
                                    lw.Add(new TextCommentPacket{Message = comments[j] as string});
                                }
                            }
                        }
                    }
                    // Errors are dispatched once per batch, after all packages.
                    DispatchProtocolErrors(canOpenErrors, deviceNetErrors);
                }
                finally {
                    // In finally, so throttling and the UI refresh also happen when a filter
                    // throws.
                    if (callInvokeLogWindows != null) {
                        CheckForSleep();
                        callInvokeLogWindows();
                    }
                }

                // A Stop freezes the log after the batch: the setter clones the memory log, then
                // the last Stop-triggering package is selected in each window that displays
                // packages.
                if (triggeredFilter && !Freeze) {
                    Freeze = true;
                    foreach (ILogWindow logWindow in logWindows)
                        if (logWindow is IDisplayCommPackages) {
                            var d = (IDisplayCommPackages)logWindow;
                            d.Select(new ICommPackage[] { triggeringPackage });
                        }
                }
            }
        }

        /// <summary>
        /// CANopen log windows receive only the CANopen errors and DeviceNet log windows only the
        /// DeviceNet errors; other windows get none.
        /// </summary>
        private void DispatchProtocolErrors(IError[] canOpenErrors , IError []deviceNetErrors) {
            foreach (ILogWindow lw in logWindows)
                if(lw is ProtcolWindow.CANopen.LogWindow)
                    ((ProtcolWindow.CANopen.LogWindow)lw).ProtocolError(canOpenErrors);
                else if (lw is ProtcolWindow.DeviceNet.LogWindow)
                    ((ProtcolWindow.DeviceNet.LogWindow)lw).ProtocolError(deviceNetErrors);
        }

        /// <summary>
        /// Adaptive throttle, run once per batch. Each call sleeps 10 ms. When the wall-clock
        /// second field changes, the previous period is evaluated: under 200 ms slept lowers
        /// allowedEvents, over 250 ms raises it. diff is batches counted minus allowedEvents.
        /// Values within ±2 become ±1, with 0 becoming +1; larger values are halved, so 40 batches
        /// against 20 gives 10.
        /// </summary>
        private void CheckForSleep() {
            System.Threading.Thread.Sleep(10);

            var now = DateTime.Now;
            if (lastSecond.Second != now.Second) {
                // A new second started, evaluate the previous one:
                if (eventCounter > 0) {
                    if (sleepWhile < 200) {
                        if (allowedEvents > 10) allowedEvents--;
                    }
                    else if (sleepWhile > 250) {
                        if (allowedEvents < 30) allowedEvents++;
                    }
                    int diff = eventCounter - allowedEvents;

                    int scale = 2;
                    if (-scale <= diff && diff <= scale)
                        diff = (diff < 0) ? -1 : 1;
                    else
                        diff = diff / scale;

                    // Both start fresh each evaluation, so the negative branch always sets
                    // newSteps to 1 - diff capped at allowedEvents (diff -3 gives 4). The positive
                    // branch always sets newTime to diff*10 capped at 100 (diff 10 gives 100) and
                    // leaves newSteps at 1.
                    int newTime = 0; int newSteps = 1;
                    if (diff < 0) {
                        if (newTime > 0) {
                            newTime += diff * 20;
                            if (newTime < 0)
                                newTime = 0;
                        }
                        else if (newSteps < allowedEvents) {
                            newSteps -= diff;
                            if (newSteps > allowedEvents)
                                newSteps = allowedEvents;
                        }
                    }
                    else {
                        if (newTime < 100) {
                            newTime += diff * 10;
                            if (newTime > 100)
                                newTime = 100;
                        }
                        else if (newSteps > 1) {
                            newSteps -= diff;
                            if (newSteps <= 0)
                                newSteps = 0;
                        }
                    }
                    // Smooths with two thirds old and one third new in integer math, taking the
                    // new value outright when the old is below 1: sleepTime 60 and newTime 100
                    // give (120+100)/3 = 73.
                    sleepSteps = sleepSteps < 1 ? newSteps : (sleepSteps * 2 + newSteps) / 3;
                    sleepTime = sleepTime < 1 ? newTime : (sleepTime * 2 + newTime) / 3;

                    if (sleepSteps < 0)
                        sleepTime = 0;
                    if (sleepTime < 0)
                        sleepTime = 0;
                    sleepWhile = 0;
                }
                // eventCounter only grows while the second is unchanged, so the first batch of
                // each second is not counted.
                eventCounter = 0;
                lastSecond = now;
            }
            else {
                eventCounter++;
            }
            // Countdown: every sleepSteps batches it sleeps sleepTime ms and adds that to
            // sleepWhile; with sleepSteps 0 the countdown expires on every call but no sleep
            // happens.
            if (--sleepNext <= 0) {
                if (sleepSteps != 0) {
                    System.Threading.Thread.Sleep(sleepTime);
                    sleepWhile += sleepTime;
                }
                sleepNext = sleepSteps;
            }
        }

        private static DateTime GetCurrentTime() {
            return DateTime.Now;
        }
        
        private void EndLogMode() {
            // Only nulls the reference; the Freeze setter has already disposed the copy before
            // calling this.
            canLog = null;
            lock (clearLock) {
                // Clear takes clearLock again, which works because the Monitor lock is re-entrant
                // on the same thread.
                this.Clear();
                foreach (var logWindow in logWindows.Where(l=> l is ILogFileViewer))
                    ((ILogFileViewer)logWindow).EndLogMode();
            }
        }

        /// <summary>
        /// Clear the log windows by calling the Clear-method of every log windows
        /// </summary>
        public void Clear() {
            // Takes clearLock then this, the same order the constructor cannot conflict with
            // because it locks only this. Every window is cleared and set to follow the newest
            // entry. The live memory log is also emptied, while a frozen copy in canLog is
            // untouched.
            lock (clearLock) {
                lock (this) {
                    lastClearTime = GetCurrentTime();
                }
                foreach (ILogWindow logWindow in logWindows) {
                    logWindow.Clear();
                    logWindow.FocusLast = true;
                }
                MemoryCanLog memCanLog = canInterface.CanLog as MemoryCanLog;
                if (memCanLog != null) memCanLog.Clear();
            }
        }

        /// <summary>
        /// Mirrors one window's FocusLast onto all the others so they scroll together.
        /// </summary>
        private void logWindow_FocusLastChanged(object sender, EventArgs e) {
            ILogWindow sendWindow = (ILogWindow)sender;
            bool focusLast = sendWindow.FocusLast;
            foreach (ILogWindow logWindow in logWindows) {
                if (logWindow != sendWindow)
                    logWindow.FocusLast = focusLast;
            }
        }

        /// <summary>
        /// Expects a filter element holding one child per filtering window, in registration order,
        /// each named after that window's XmlStartToken; a name mismatch makes ReadStartElement
        /// throw. With DeviceNet disabled, a DeviceNet element at the current position is read past
        /// before the window reads its own element. With it enabled, a DeviceNet window is skipped
        /// when the current element is not DeviceNet.
        /// </summary>
        public void Load(XmlTextReader xmlReader) {
            xmlReader.ReadStartElement("filter");
            foreach (ILogWindow logWindow in logWindows) {
                if (!(logWindow is IUseFilter))
                    continue;
                IFilterManager filterManager = ((IUseFilter)logWindow).Filter;
                IFilterFactory filterFactory = filterManager.FilterFactory;
                if (!ApplicationSettings.Settings.Instance.UseDeviceNet && xmlReader.Name == "DeviceNet") {
                    xmlReader.ReadStartElement();  // <DeviceNet> starten
                    xmlReader.ReadOuterXml();     // Tag - CData - Tag samt Inhalt überlesen
                    xmlReader.ReadEndElement();    // </DeviceNet>
                }
                else if (ApplicationSettings.Settings.Instance.UseDeviceNet && filterFactory.XmlStartToken == "DeviceNet" && xmlReader.Name != "DeviceNet") {
                    continue;
                }
                xmlReader.ReadStartElement(filterFactory.XmlStartToken);
                // Reads the first child node with its markup and hands that text to the window's
                // filter manager.
                string filterDef = xmlReader.ReadOuterXml();
                filterManager.Load(filterDef);
                xmlReader.ReadEndElement();
            }
            xmlReader.ReadEndElement();
        }

        /// <summary>
        /// Writes one element per filtering window in the same order Load reads them; Save output
        /// is written raw, without escaping.
        /// </summary>
        public void Write(XmlTextWriter xmlWriter) {
            xmlWriter.WriteStartElement("filter");
            xmlWriter.WriteAttributeString("version", "1.0");
            foreach (ILogWindow logWindow in logWindows) {
                if (!(logWindow is IUseFilter))
                    continue;
                IFilterManager filterManager = ((IUseFilter)logWindow).Filter;
                IFilterFactory filterFactory = filterManager.FilterFactory;
                xmlWriter.WriteStartElement(filterFactory.XmlStartToken);
                xmlWriter.WriteRaw(filterManager.Save());
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Calls the UpdateItems-method of every log window
        /// </summary>
        public void UpdateLogWindows() {
            foreach (ILogWindow logwin in logWindows)
                logwin.UpdateItems();
        }

        private void LogManager_EndReached(object sender, EndReachedArgs args) {
            // Fetches the page above or below the viewer's package number and loads it into every
            // file viewer; null means nothing to show, and exceptions go to the message window
            // instead of the caller.
            try {
                var pack = GetPackages(args.PackageNumber, args.Top);
                if (pack == null)
                    return;
                ShowPackages(pack, args.Top);
            }
            catch(Exception e) {
                CommonWindows.Instance.MessageWindow.Print("", -1, -1, e.Message);
            }
        }

        /// <summary>
        /// Only works while frozen. Upward pages end at startPackage: 12000 reads 7000..11999, 3000
        /// reads 0..2999, and 0 returns null. Downward reads LogStepSize packages from
        /// startPackage. Failures are logged and rethrown.
        /// </summary>
        private ICanPackage[] GetPackages(uint startPackage, bool up, FilterManager filterManager = null) {
            if (!Freeze)
                return null;

            try {
                ICanPackage[] packages;
                if (up && startPackage >= LogStepSize) {
                    packages = canLog.Get((uint)(startPackage - LogStepSize), LogStepSize);
                } else if (up && startPackage != 0) {
                    packages = canLog.Get(0, (int)startPackage);
                } else if (!up) {
                    packages = canLog.Get(startPackage, LogStepSize);
                } else
                    return null;
                if (packages == null || packages.Length == 0)
                    return null;

                // Packages are analysed before they are returned, so viewers get decoded data.
                Analyze(packages, filterManager);
                return packages;
            } catch(Exception e) {
                log4net.LogManager.GetLogger("CAN Log-File").Error(e);
                throw;
            }
        }

        private void ShowPackages(ICanPackage[] packages, bool up) {
            foreach (ILogWindow logWindow in logWindows) {
                if (logWindow is ILogFileViewer)
                    ((ILogFileViewer)logWindow).Load(packages, up);
            }
        }

        /// <summary>
        /// New CANopen and DeviceNet analysers are built per call, with the CANopen one using the
        /// bus info of the active interface. Outgoing-error packages are skipped, and protocol
        /// errors from Analyze are discarded.
        /// </summary>
        private void Analyze(ICanPackage[] packages, FilterManager filterManager = null) {
            if (filterManager != null) {
                lastFilterManager = filterManager;
            }
            IError[] pe;
            IProtocol canOpenProtocol = new CanOpenProtocol.CanOpenProtocol((CanOpenProtocol.IBusInfo)CanAccess.BusInfoManager.Instance.GetBusInfo(CanInterfaceManager.Instance.Active));
            IProtocol deviceNetProtocol = new DeviceNetProtocol.DeviceNetProtocol();
            var useDeviceNet = ApplicationSettings.Settings.Instance.UseDeviceNet ;
        foreach (ICanPackage package in packages) {
                if (package is ICanOutgoingErr) continue;
            if(lastFilterManager != null) {
                bool filterincomplete = false;
                object cs;
                var filterResult = lastFilterManager.Filter(package, ref filterincomplete, out cs);
            }
            // Even though the filter result is lost, calling the Filter-function of the filter manager is ment to provoke
            // a request from any unassigned internal filter.
            package.SetCanOpen(canOpenProtocol.Analyze(package, out pe));
            if (useDeviceNet) {
                    package.SetDeviceNet(deviceNetProtocol.Analyze(package, out pe));
                }
            }
        }

        #region IDispose (Optionaler Aufruf)
        /// <summary>
        /// Only the managed path does work: a second call returns early, and Dispose(false) does
        /// nothing.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (disposed)  return;

                if (canLog != null)
                    canLog.Dispose();
                canLog = null;
                disposed = true;
            }
        }

        #endregion

        private class LockMe { }

        #region ILogSnapshot
        /// <summary>
        /// True when a frozen copy exists, or when the live log is a MemoryCanLog that
        /// GetLogSnapshot can clone.
        /// </summary>
        public bool CanProvideSnapshot {
            get {
                return (Freeze && canLog != null) || canInterface.CanLog is MemoryCanLog;
            }
        }

        /// <summary>
        /// Reads canLog once so a concurrent replace cannot change it mid-call. A frozen copy is
        /// shared and gets AddRef if it is a MemoryCanLog; otherwise a fresh clone of the live
        /// memory log is returned, or null when there is none or cloning fails.
        /// </summary>
        public IReadonlyCanLog GetLogSnapshot() {
            var actLog = canLog;
            if (Freeze && actLog != null) {
                var tmpLog = actLog as MemoryCanLog;
                if (tmpLog != null)
                    tmpLog.AddRef();
                return actLog;
            } else {
                var memLog = canInterface.CanLog as MemoryCanLog;
                if (memLog == null)
                    return null;
                try {
                    return memLog.Clone();
                } catch (Exception e) {
                    log4net.LogManager.GetLogger("CAN Log-File").Error(e);
                    return null;
                }
            }
        }
        #endregion

		#region ILogBrowser
		/// <summary>
		/// Enters browse mode on a given log: the previous copy is disposed and the field freeze is
		/// set directly, so windows are not notified and no clone is taken.
		/// </summary>
		public void BrowseLogFile(ICanLog canLog, FilterManager filterManager = null) {
            // This local shadows the field; the interface from CanInterfaceManager is the one
            // whose Active is cleared.
            var canInterface = CanInterfaceManager.Instance.GetActiveCanInterface();

            // No package list entry to the old object
            canInterface.Active = null;

            if(this.canLog != null)
                this.canLog.Dispose();
            this.canLog = canLog;
            freeze = true;
            // Starts at the last full page: count 12000 starts at 7000, and any count up to
            // LogStepSize clamps to 0, so the downward read returns the tail. An empty result
            // returns early, leaving the manager frozen and the viewers not reset.
            var packages = GetPackages((uint)Math.Max(0, (int)canLog.Count - LogStepSize - ((canLog.Count > LogStepSize ? 0: 1))), false, filterManager);
            if (packages == null)
                return;
            foreach (ILogWindow logWindow in logWindows) {
                if (!(logWindow is ILogFileViewer))
                    continue;
                ((ILogFileViewer)logWindow).Reset();
            }
            // Viewers are reset first, then loaded with the tail page in the upward direction.
            ShowPackages(packages, true);
        }
        #endregion

        /// <summary>
        /// Copies a selection made in one window to every other window that displays packages.
        /// </summary>
        private void logWindow_PropagateSelection(object sender, LogWindowDelegates.PropagateArgs args) {
            foreach (ILogWindow logWindow in logWindows)
                if (logWindow != sender && logWindow is IDisplayCommPackages)
                    ((IDisplayCommPackages) logWindow).Select(args.packages);
        }
    }
}
