/*
 * Plots CAN package data as live curves. Add, possibly called from another thread, stamps each
 * package with a time and puts it in a concurrent queue. UpdateCurve drains that queue on the
 * graph's update path: it appends each package's time to a shared X-axis list and hands its
 * payload to every CurveChannel. It then cuts out the window from now minus ShownDuration to now
 * and replaces all series in the graph. XAxisData and the channel collection are shared between
 * these paths and guarded by one lock object. Channels are created, deleted, listed in a ListView
 * and saved or loaded through CurveWindowFileManager, and a check button switches the graph's
 * real-time mode.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using ApplicationSettings;

using CanComm;

using ControlsBase;
using CommBase;

using Curve;

using SelveRel.Tools.EventHandling;

namespace SysaTix.LogWindow
{
    /// <summary>
    /// The constructor stores itself in the static instance field, so Instance returns whichever
    /// CurveWindow was constructed last.
    /// </summary>
    public class CurveWindow : SelveRel.Visuals.BaseUserControl, ControlsBase.ILogWindow, ControlsBase.ILogFileViewer
    {
        /// <summary>
        /// A internal datastructure holding a package and the DateTime at which it was received.
        /// </summary>
        private class IncomingPackage
        {
            /// <summary>
            /// Represented CAN/DeviceNet package
            /// <para/>
            /// Gets or sets the can package. 
            /// </summary>
            public ICommPackage Package { get; set; }

            /// <summary>
            /// Timestamp the package was created.
            /// <para/>
            /// Gets or sets the date time. 
            /// </summary>
            public DateTime DateTime { get; set; }

            /// <summary>
            /// Standard-Konstruktor for IncomingPackage.
            /// </summary>
            /// <param name="package">
            /// The Package.
            /// </param>
            /// <param name="timeStamp">
            /// Timestamp the package the package was received.
            /// </param>
            public IncomingPackage(ICommPackage package, DateTime timeStamp)
            {
                Package = package;
                DateTime = timeStamp;
            }
        }

        /// <summary>
        /// Refresh interval of the curve in real-time mode. Setting it also enables the real-time mode.
        /// </summary>
        public int RefreshInterval
        {
            get
            {
                return (int)Graph.RealTimeIntervall;
            }
            set
            {
                // The interval is applied later on the UI thread via BeginInvoke, so reading
                // RefreshInterval right after setting it can still return the previous value;
                // BeginInvoke also needs the control's handle to exist.
                BeginInvoke(new SetRealtimeIntervalDelegate(SetRealtimeInterval), value);
            }
        }

        /// <summary>
        /// Duration of the data that is displayed in the curve. ShownDuration may not exceed MaximumDuration and is an 
        /// Integer multiple of MaximumDuration.
        /// </summary>
        public TimeSpan ShownDuration
        {
            get
            {
                // The picker holds the duration as an offset from its MinDate, so TimeOfDay gives
                // it back; the picker's mm:ss format shows only minutes and seconds.
                return dtpDuration.Value.TimeOfDay;
            }
            set
            {
                // Negative spans are made positive and fractional seconds are rounded up before
                // being added to MinDate, e.g. 2.3 s and -2.3 s both become 3 s.
                dtpDuration.Value = dtpDuration.MinDate.AddSeconds(Math.Ceiling(Math.Abs(value.TotalSeconds)));
            }
        }
        public static CurveWindow Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Each channel is itself an item of LVChannels; any change to this collection rebuilds
        /// that list through CurveChannels_CollectionChanged.
        /// </summary>
        public ObservableCollection<CurveChannel> CurveChannels = new ObservableCollection<CurveChannel>();
        /// <summary>
        /// Distinct axis names rebuilt by UpdateAxisCollection; CreateChannel uses them to give a
        /// new axis the next free number.
        /// </summary>
        public List<string> AxisCollection = new List<string>();
        /// <summary>
        /// Times of the dequeued packages in arrival order, capped at MaxPacketsInCurveQueues;
        /// shared with the channel data under dataAssignmentLocker.
        /// </summary>
        private List<DateTime> XAxisData;
        private CCAxis XAxis;
        /// <summary>
        /// Reused X series that UpdateCurve fills with the visible times before each redraw.
        /// </summary>
        private CCValues XAxisValues;

        private static CurveWindow instance;

        /// <summary>
        /// Used for incoming packets.
        /// </summary>
        private ConcurrentQueue<IncomingPackage> packageQueue = new ConcurrentQueue<IncomingPackage>();
        /// <summary>
        /// Guards XAxisData, CurveChannels and each channel's Data between UpdateCurve, channel
        /// creation and deletion, and the reset in Add.
        /// </summary>
        private object dataAssignmentLocker = new object();
        /// <summary>
        /// True while a marshalled UpdateLVChannels call is queued, so repeated calls from other
        /// threads post only one.
        /// </summary>
        private bool UpdateLVChannelsPending = false;
        /// <summary>
        /// While true, the next Add discards all stored samples before queueing; Load sets it again
        /// when it finishes.
        /// </summary>
        private bool initiateRedraw = true;
        private bool focusLast = true;

        public IPropertyEditor PropertyEditor;
        public CanPropertyBag[] Properties;

        /// <summary>
        /// Set by the graph's Paint event and consumed by Graph_DoUpdateData, so queued data is
        /// processed at most once per paint.
        /// </summary>
        private bool curveIsPainting = false;

        /// <summary>
        /// Constructor
        /// <para/>
        /// Initializes a new instance of the TimeValueWindow class. 
        /// </summary>
        public CurveWindow()
        {
            // Set first, so Instance already refers to this object during the rest of
            // construction.
            instance = this;
            InitializeComponent();

            // Gives the picker a 10 s window before settings are loaded; the same default is
            // applied again if loading fails.
            ShownDuration = new TimeSpan(0, 0, 10);
            lbVisibleTimespan.Text = RM.GetString("curve.visibleTimespan");
            toolStripButtonAdd.ToolTipText = RM.GetString("newChannel.toolTipText");
            toolStripButtonDelete.ToolTipText = RM.GetString("delChannel.toolTipText");
            toolStripButtonSave.ToolTipText = RM.GetString("saveConfig.toolTipText");
            toolStripButtonLoad.ToolTipText = RM.GetString("loadConfig.toolTipText");
            toolTip1.SetToolTip(cbRealtimeMode, RM.GetString("curve.realtimeEnabled"));

            #region Configuration of the CCurve
            LVChannels.View = View.Details;
            LVChannels.Columns.Add(RM.GetString("ccpb.properties.name.name"));
            LVChannels.Columns[0].Width = LVChannels.Width - 4;
            Graph.ShowErrorsAsMessageBox = false;
            Graph.BackColor = System.Drawing.Color.White;
            Graph.Export.CsvExportFieldDelimiter = "\t";
            Graph.ShowLegend = true;
            Graph.Legend.AutoSize = true;
            Graph.Legend.Text = RM.GetString("cw.key");
            Graph.Title.Top = 80;
            // One legend row per 120 pixels of graph width, e.g. the designer width of 700 gives
            // 5.
            Graph.Legend.MaxRowCount = Graph.Width / 120;
            Graph.Legend.MaxRowHeight = 30;
            Graph.Legend.MinRowHeight = 20;
            Graph.RealTimeIntervall = (uint)ApplicationSettings.Settings.Instance.CurveRefreshInterval;
            Graph.DoUpdateData += Graph_DoUpdateData;
            Graph.Paint += Graph_Paint;
            // Checking the box here raises CbRealtimeMode_CheckedChanged, which moves the button
            // image from index 0 to 1 and turns on the graph's real-time mode.
            cbRealtimeMode.Checked = true;
            Graph.Name = "CurveWindow";
            Graph.RemoveAll();
            Graph.PropertyChanged += Graph_PropertyChanged;
            Curve.Log.SetError += CurveLog_SetError;
            #endregion

            // initialize X-Axis with recording times.
            XAxisData = new List<DateTime>(ApplicationSettings.Settings.Instance.MaxPacketsInCurveQueues);
            XAxis = new CCAxis(RM.GetString("cw.xaxis.name"));
            XAxisValues = new CCValues(XAxis);

            // In the designer construction stops here, so no settings are loaded and the
            // collection and Idle handlers below are not attached.
            if (DesignMode) return;

            #region Create an empty Curve of standard duration
            // When LoadSettings returns false, the 10 s default is applied again.
            if (!CurveWindowFileManager.LoadSettings(this))
            {
                ShownDuration = new TimeSpan(0, 0, 10);
            }
            // Seeds the graph with an X series of one default DateTime, so it has an axis before
            // any package arrives.
            Graph.AddX(new CCValues(new DateTime[1], new CCAxis(RM.GetString("cw.xaxis.name"))));
            #endregion

            // Lists any channels created while loading settings, since the CollectionChanged
            // handler is attached only afterwards.
            UpdateLVChannels();

            CurveChannels.CollectionChanged += CurveChannels_CollectionChanged;
            Application.Idle += Application_Idle;
        }

        /// <summary>
        /// Used to syncronize the state of the 'realtime' selector (CheckBox) to the 'checked' state of Graph.RealTimeEnabled.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Property name.</param>
        private void Graph_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the check button in step when the graph's real-time mode is changed elsewhere;
            // CheckedChanged fires only on an actual change, so writing back the same state does
            // not loop.
            switch (e.PropertyName)
            {
                case "RealTimeEnabled":
                    cbRealtimeMode.Checked = Graph.RealTimeEnabled;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the LVChannels
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event arguments.</param>
        private void CurveChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateLVChannels();
        }

        /// <summary>
        /// Returns a reference to the Gragh
        /// </summary>
        /// <returns>Curve.CCURVE.</returns>
        public CCurve GetGraph()
        {
            return Graph;
        }

        /// <summary>
        /// Updates the UI while the application is idle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Idle(object sender, EventArgs e)
        {
            // Skipped while hidden; otherwise the delete button is enabled only while a channel
            // row is selected.
            if (!Visible) return;

            toolStripButtonDelete.Enabled = LVChannels.SelectedItems.Count > 0;
        }
        #region CCurve adding and updating of data
        /// <summary>
        /// Autoupdate the data when it is necessary.
        /// <para/>
        /// Updates dataStorage and dataList when a new packet is received. 
        /// </summary>
        /// <param name="package">The package.</param>
        private void UpdateChannelData(CurveWindow.IncomingPackage package)
        {
            // Channels whose data cannot be assigned are collected and removed after the loop,
            // because CurveChannels cannot be modified while it is being enumerated.
            List<CurveChannel> toBeRemoved = new List<CurveChannel>();

            ICanPackage cp = package.Package as ICanPackage;
            foreach (var channel in CurveChannels)
            {
                // Drops the oldest samples so the channel stays within MaxPacketsInCurveQueues,
                // the same cap applied to XAxisData.
                while (channel.Data.Count >= ApplicationSettings.Settings.Instance.MaxPacketsInCurveQueues)
                {
                    channel.Data.RemoveAt(0);
                }

                // Leading nulls are replaced by the first real value: [null, null, 5, 7] gives i =
                // 2, the two nulls are removed and 5 is inserted twice, giving [5, 5, 5, 7] with
                // the count unchanged.
                if (channel.Data.Count() > 1 &&
                    channel.Data.First() == null)
                {
                    // Make sure the PlottingWindow will be filled at least by initial values if possible.
                    int i = channel.Data.FindIndex(d => d != null);
                    if (i > 0)
                    {
                        long? value = channel.Data[i];
                        channel.Data.RemoveRange(0, i);
                        for (int c = 0; c < i; c++)
                        {
                            channel.Data.Insert(0, value);
                        }
                    }
                }

                // Every channel gets exactly one AssignData call per package: with the payload
                // when its COBID matches, and without arguments otherwise.
                if (channel.Cobid == cp.COBID)
                {
                    // When AssignData returns false, the user sees an error box naming the channel
                    // and the channel is dropped after the loop.
                    if (!channel.AssignData(package.Package.Data))
                    {
                        string s = string.Format(RM.GetString("curve.invalidDataRange"), channel.Name);
                        MessageBox.Show(s, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        toBeRemoved.Add(channel);
                    }
                }
                else
                {
                    channel.AssignData();
                }
            }
            foreach (var channel in toBeRemoved)
            {
                // Removal raises CollectionChanged, which also calls UpdateLVChannels.
                this.CurveChannels.Remove(channel);
                UpdateLVChannels();
            }
        }

        private delegate void UpdateLVChannelsDelegate();

        /// <summary>
        /// Rebuilds the channel list from CurveChannels on the UI thread; calls from other threads
        /// are posted with BeginInvoke, and only one post is kept pending at a time.
        /// </summary>
        public void UpdateLVChannels()
        {
            if (InvokeRequired)
            {
                if (!UpdateLVChannelsPending)
                {
                    UpdateLVChannelsPending = true;
                    BeginInvoke(new UpdateLVChannelsDelegate(UpdateLVChannels));
                }
            }
            else
            {
                LVChannels.Items.Clear();
                foreach (var item in this.CurveChannels)
                {
                    LVChannels.Items.Add(item);
                }
                // Cleared after the rebuild so that a later call from another thread can post
                // again.
                UpdateLVChannelsPending = false;
            }
        }

        /// <summary>
        /// Autoupdate the values along the x-axis when it is necessary.
        /// <para/>
        /// Inserts time value only if value is not the same as the precedent or subsequent value. 
        /// </summary>
        /// <param name="package">The package.</param>
        private void UpdateXAxisData(CurveWindow.IncomingPackage package)
        {
            // Drops the oldest times so the list stays within MaxPacketsInCurveQueues after the
            // append; each dequeued valid package adds exactly one time, whether or not a channel
            // uses it.
            while (XAxisData.Count >= ApplicationSettings.Settings.Instance.MaxPacketsInCurveQueues)
            {
                XAxisData.RemoveAt(0);
            }
            XAxisData.Add(package.DateTime);
        }
        #endregion
        #region Curve updating (according to asynchronous incoming data).
        /// <summary>
        /// Processes the Graph's paint event.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event no.</param>
        void Graph_Paint(object sender, PaintEventArgs e)
        {
            curveIsPainting = true;
        }

        /// <summary>
        /// Update Graph when it is repainting.
        /// </summary>
        /// <returns>bool != 0 if an update was triggered.</returns>
        private bool Graph_DoUpdateData()
        {
            // Returns false unless a paint has happened since the last update; the flag is reset
            // before UpdateCurve runs.
            if (!curveIsPainting) return false;

            curveIsPainting = false;
            return UpdateCurve();
        }
        /// <summary>
        /// Updates the curve.
        /// </summary>
        /// <returns>If an update actually happened: true; otherwise: false.</returns>
        public bool UpdateCurve()
        {
            // With no channels and no series in the graph there is nothing to do; after the last
            // channel is deleted the graph still holds series, so one more pass clears it.
            if (CurveChannels.Count == 0 && Graph.Values.Count == 0)
            {
                return false;
            }

            DateTime now = DateTime.Now;
            List<DateTime> t = new List<DateTime>();
            List<CCValues> values = new List<CCValues>();
            int range = 0;

            lock (dataAssignmentLocker)
            {
                // Drains every package queued by Add; packages without a valid time are discarded
                // and advance neither the X axis nor the channels.
                while (packageQueue.TryDequeue(out IncomingPackage p))
                {
                    if (!p.Package.TimeValid)
                    {
                        continue;
                    }
                    UpdateXAxisData(p);
                    UpdateChannelData(p);
                }

                bool graphOutdated = false;
                // The graph counts as outdated when no stored time lies after now minus
                // ShownDuration.
                if (XAxisData.Count(x => x > now.Add(-ShownDuration)) == 0)
                {
                    graphOutdated = true;
                }

                // Index of the first time inside the window, one past the last older time: with
                // ShownDuration 10 s, now 12:00:20 and times :05, :08, :12, :15, the left edge is
                // :10, the last older time is at index 1 and range is 2; with no older time it is
                // 0.
                range = XAxisData.FindLastIndex(x => x < now.Add(-ShownDuration)) + 1;

                // With no samples in view, the X axis spans just the two window edges so the graph
                // still covers the full width.
                if (graphOutdated)
                {
                    // muss etwas im Sichtbereich angezeigt werden => linke Seite ausserhalb
                    t.Add(now.Add(-ShownDuration));
                    t.Add(now);
                }
                else
                {
                    // sonst letzte Zeitwert solange Wert gleich (einmal wird der Wert
                    // jedoch noch ausserhalb dargestellt)
                    t = XAxisData.GetRange(range, XAxisData.Count - range);

                    // Continuing the example, t is [:12, :15]; since :12 lies inside the window,
                    // the left edge :10 goes in front and now is appended, giving [:10, :12, :15,
                    // :20].
                    if (t.Any() && t.First() > now.Add(-ShownDuration))
                    {

                        t.Insert(0, now.Add(-ShownDuration));
                    }
                    t.Add(now);
                }

                // Clamped so range - 1 is never negative; an empty XAxisData gives range 0 and
                // then Evaluate(0).
                if (range <= 0) range = 1;

                foreach (var channel in CurveChannels)
                {
                    // Channels whose Evaluate returns false are left out of this redraw; Evaluate
                    // receives range - 1, which in the example is 1, the last sample older than
                    // the window.
                    if (!channel.Evaluate(range - 1)) continue;
                    values.Add(channel.Values);
                }
            }

            // The graph is rebuilt after the lock is released, from t, a list separate from
            // XAxisData, and the collected series.
            XAxisValues.SetValues(t.ToArray());

            // BeginUpdate and EndUpdate bracket a full replacement: the X series is added first,
            // then one Y series per evaluated channel.
            Graph.BeginUpdate();
            Graph.RemoveAll();
            Graph.AddX(XAxisValues);
            foreach (CCValues v in values)
            {
                Graph.AddY(v);
            }
            Graph.EndUpdate();
            return true;
        }

        /// <summary>
        /// Create a channel for this can package.
        /// </summary>
        /// <param name="package">Can package.</param>
        public void CreateChannel(ICanPackage package)
        {
            if (package == null)
            {
                return;
            }

            int length = 0;

            // The bit length follows the data length code: 0 gives 0, 1 gives 8, 2 or 3 give 16,
            // and 4 or more give 32.
            if (package.DLC == 0)
            {
                length = 0;
            }
            else if (package.DLC < 2)
            {
                length = 8;
            }
            else if (package.DLC < 4)
            {
                length = 16;
            }
            else
            {
                length = 32;
            }

            // The name joins COBID, start bit 0 and length, e.g. COBID 385 with DLC 2 gives "385
            // 0(16)".
            CreateChannel(package.COBID, 0, length, $"{package.COBID} 0({length})");
        }

        /// <summary>
        /// Create a curve channel based on an CAN identifier and the wanted data.
        /// </summary>
        /// <param name="cobid">Identifier.</param>
        /// <param name="startBit">First dedicated bit.</param>
        /// <param name="length">Bit count.</param>
        /// <param name="name">Name of the channel.</param>
        public void CreateChannel(int cobid, int startBit, int length, string name = "")
        {
            // The channel is already in CurveChannels and drawn once before its COBID, start bit
            // and length are set here, so they take effect from the next UpdateCurve.
            var channel = CreateChannel(name);
            channel.Cobid = cobid;
            channel.Startbit = startBit;
            channel.Length = length;
        }

        /// <summary>
        /// Create a curve channel.
        /// </summary>
        /// <param name="name">Name of the channel.</param>
        private CurveChannel CreateChannel(string name = "")
        {
            // Existing channel names and axis names are gathered so both a default channel name
            // and the new axis name get the next free number.
            List<string> channelNames = new List<string>();
            foreach (var item in CurveChannels)
            {
                channelNames.Add(item.Name);
            }
            var names = new ReadOnlyCollection<string>(channelNames);
            UpdateAxisCollection();
            var axises = new ReadOnlyCollection<string>(AxisCollection);

            // XAxisData.Count passes the number of times stored at this moment to the new channel.
            var cv = new CurveChannel(
                       string.IsNullOrEmpty(name) ?
                           CreateNumberedName(RM.GetString("cw.channels.standardname"), names) :
                           name,
                       XAxisData.Count,
                       new CCAxis(CreateNumberedName(RM.GetString("ccpb.properties.axis.name"), axises)));

            // Adding under the lock keeps UpdateCurve from enumerating CurveChannels mid-change;
            // the addition also raises CollectionChanged, which refreshes LVChannels.
            lock (dataAssignmentLocker)
            {
                CurveChannels.Add(cv);
            }

            UpdateCurve();
            return cv;
        }

        /// <summary>
        /// Delete curve channels.
        /// </summary>
        /// <param name="channels">Channels.</param>
        public void DeleteChannels(IEnumerable<CurveChannel> channels)
        {
            lock (dataAssignmentLocker)
            {
                // ToList takes a snapshot first, since callers pass a lazy query over
                // CurveChannels that could not be enumerated while items are removed from it.
                foreach (var channel in channels.ToList())
                {
                    CurveChannels.Remove(channel);
                }
            }

            UpdateCurve();
        }

        public void DeleteChannels(CurveChannel channel)
        {
            lock (dataAssignmentLocker)
            {
                CurveChannels.Remove(channel);
            }

            UpdateCurve();
        }

        /// <summary>
        /// A collection of the channels axises without doubles.
        /// </summary>
        public void UpdateAxisCollection()
        {
            // Rebuilt from scratch, keeping the first occurrence of each axis name in channel
            // order.
            AxisCollection.Clear();
            foreach (CurveChannel curveChannel in CurveChannels)
            {
                if (!AxisCollection.Contains(curveChannel.Values.Axis.Name))
                {
                    AxisCollection.Add(curveChannel.Values.Axis.Name);
                }
            }
        }

        /// <summary>
        /// A collection of the channels axises without doubles.
        /// </summary>
        public void UpdateAxisCollection(string evalCardID)
        {
            AxisCollection.Clear();

            // Raw-data IDs collect only the axes of channels with that same card; any other ID
            // collects the axes of all channels that are not raw-data channels.
            if (evalCardID != EvaluationCard.BoolRawData && evalCardID != EvaluationCard.IntRawData)
            {
                foreach (CurveChannel curveChannel in CurveChannels)
                {
                    if (!AxisCollection.Contains(curveChannel.Values.Axis.Name) &&
                        curveChannel.EvalCard.Identification != EvaluationCard.IntRawData &&
                        curveChannel.EvalCard.Identification != EvaluationCard.BoolRawData)
                    {
                        AxisCollection.Add(curveChannel.Values.Axis.Name);
                    }
                }
            }
            else
            {
                foreach (CurveChannel curveChannel in CurveChannels)
                {
                    if (!AxisCollection.Contains(curveChannel.Values.Axis.Name) &&
                        curveChannel.EvalCard.Identification == evalCardID)
                    {
                        AxisCollection.Add(curveChannel.Values.Axis.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a one-up number string for the given collection respecting the body.
        /// </summary>
        /// <param name="body">Name without number.</param>
        /// <param name="collection">Collection matching strings against.</param>
        /// <returns>body and next possible number.</returns>
        public static string CreateNumberedName(string body, IEnumerable<string> collection)
        {
            // Counts up from 1 until body plus number is free: with body X and names {X 1, X 2, X
            // 4} it tries 1 and 2, stops at 3 and returns "X 3"; an empty collection gives "X 1".
            int number = 1;
            int oldValue;
            do
            {
                oldValue = number;
                if (collection.Any(c => c == body + " " + number))
                {
                    number++;
                }
            } while (oldValue != number);

            return body + " " + number;
        }

        /// <summary>
        /// Check if a CCurveChannel is selected.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <returns>True if selected.</returns>
        public bool SelectionLVChannels(CurveChannel channel)
        {
            // Matches by reference, because UpdateLVChannels adds the channels themselves as
            // ListView items.
            foreach (ListViewItem element in LVChannels.SelectedItems)
            {
                if (channel == element)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            CreateChannel();
        }

        private void ButtonDelete_Click(object sender, EventArgs e)
        {
            // The selection test runs lazily inside DeleteChannels, which snapshots the matches
            // before removing them.
            DeleteChannels(CurveChannels.Where(c => SelectionLVChannels(c)));
        }

        private void ToolStripButtonSave_Click(object sender, EventArgs e)
        {

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.AddExtension = true;
                // Both dialogs use the same filter, preselecting the double extension .lcc.xml.
                sfd.Filter = "SysaTix curve files (.lcc.xml)|*.lcc.xml|All Files (*.*)|*.*";
                sfd.FilterIndex = 1;

                if (sfd.ShowDialog() != DialogResult.OK)
                    return;

                CurveWindowFileManager.SaveSettings(this, sfd.FileName);
            }
        }

        private void ToolStripButtonLoad_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.AddExtension = true;
                ofd.Filter = "SysaTix curve files (.lcc.xml)|*.lcc.xml|All Files (*.*)|*.*";
                ofd.FilterIndex = 1;

                if (ofd.ShowDialog() != DialogResult.OK)
                    return;

                // Data is cleared before loading and again after, so the loaded configuration
                // starts with empty channel data and an empty X axis.
                this.Clear();
                CurveWindowFileManager.LoadSettings(this, ofd.FileName);
                this.Clear();
            }
        }

        private void LVChannels_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Delete)
            {
                DeleteChannels(CurveChannels.Where(c => SelectionLVChannels(c)));
            }
        }

        private void LVChannels_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The array is sized to the selection and filled in selection order, casting each item
            // to IHaveProperties; PropertyEditor must be assigned before any selection changes.
            Properties = new CanPropertyBag[LVChannels.SelectedItems.Count];

            var selectedItem = 0;

            foreach (ListViewItem item in LVChannels.SelectedItems)
            {
                Properties[selectedItem] = ((IHaveProperties)LVChannels.SelectedItems[selectedItem]).Property;
                selectedItem++;
            }

            PropertyEditor.SelectProperties(Properties);
        }


        private void LVChannels_Resize(object sender, EventArgs e)
        {
            // Reading Handle forces creation of the window handle that BeginInvoke needs; the
            // width change is then deferred to a later message.
            var h = Handle;
            ///<remarks>HeaderWidth minus Scrollbar witdh.</remarks>
            BeginInvoke((Action)(() =>
            {
                LVChannels.Columns[0].Width = LVChannels.Width - 22;
            }));
        }

        private void Graph_Disposed(object sender, EventArgs e)
        {
            // Disposing the graph is the point where the current configuration is saved through
            // CurveWindowFileManager without a file name.
            CurveWindowFileManager.SaveSettings(this);
        }

        private delegate void SetRealtimeIntervalDelegate(int interval);

        private void SetRealtimeInterval(int interval)
        {
            // Setting an interval always switches real-time mode on as well.
            Graph.RealTimeIntervall = (uint)interval;
            Graph.RealTimeEnabled = true;
        }

        /// <summary>
        /// Called when the state of the 'realTime' checkbox has changed.
        /// </summary>
        /// <param name="sender">State change receiver.</param>
        /// <param name="e">state change information</param>
        private void CbRealtimeMode_CheckedChanged(object sender, EventArgs e)
        {
            // Image 0 is the play icon and 1 the pause icon, so the checked button shows pause;
            // the step relies on the index starting at 0 and changes alternating between checked
            // and unchecked.
            if (cbRealtimeMode.Checked)
            {
                cbRealtimeMode.ImageIndex++;
            }
            else
            {
                cbRealtimeMode.ImageIndex--;
            }
            ToggleRealTime();
        }

        private void ToggleRealTime()
        {
            Graph.RealTimeEnabled = cbRealtimeMode.Checked;
        }

        private void DtpDuration_ValueChanged(object sender, EventArgs e)
        {
            // Only forces a repaint while real-time mode is off; with it on, redrawing is left to
            // the graph's real-time updates.
            if (!Graph.RealTimeEnabled)
            {
                Graph.Refresh();
            }
        }

        private void CurveLog_SetError(object sender, EventArgs e)
        {
            // The exception arrives as the sender rather than in the event arguments; any other
            // sender is ignored.
            Exception ex = sender as Exception;
            if (ex == null)
            {
                return;
            }

            //Has to be with Log4Net because this function is called on a Curve.Log.SetError event.
            log4net.LogManager.GetLogger("ccd").Error(ex.Message, ex);
        }

        /// <summary>
        /// Unsubscribes the static events and releases the components and the controls; disposing
        /// the graph saves the channels.
        /// </summary>
        /// <param name="disposing">Call from user or garbage collecor.</param>
        protected override void Dispose(bool disposing)
        {
            // Application.Idle is a static event that would otherwise keep this control reachable;
            // the log error handler is detached alongside it.
            if (disposing)
            {
                Application.Idle -= Application_Idle;
                Curve.Log.SetError -= CurveLog_SetError;
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region ILogWindow implementation
        /// <summary>
        /// Events required by ILogWindow; OnEndReached, OnFocusLastChanged and OnPropagateSelection
        /// raise them.
        /// </summary>
        public event EventHandler<EventArgs> FocusLastChanged;

        public event EndReachedDelegate EndReached;

        public event LogWindowDelegates.PropagateSelection PropagateSelection;

        public void Reset()
        {
            Clear();
        }

        public void Add(ICommPackage package)
        {
            // Live packages are stamped with the local time at which they are added.
            Add(package, DateTime.Now);
        }

        public void Add(ICommPackage package, DateTime timeStamp)
        {
            // On the first package after construction or after Load, all stored samples are
            // discarded and a repaint is posted, so earlier data is not mixed with the new stream.
            if (initiateRedraw)
            {
                initiateRedraw = false;
                lock (dataAssignmentLocker)
                {
                    foreach (CurveChannel channel in CurveChannels)
                    {
                        XAxisData.Clear();
                        channel.Data.Clear();
                    }
                }

                BeginInvoke((Action)(() =>
                {
                    Graph.Refresh();
                }));
            }

            // Keeps the intermediate queue bounded by dropping the oldest packages while it holds
            // more than MaxPacketsInIntermediateCurveQueues.
            while (packageQueue.Count > ApplicationSettings.Settings.Instance.MaxPacketsInIntermediateCurveQueues)
            {
                packageQueue.TryDequeue(out IncomingPackage p);
            }

            packageQueue.Enqueue(new CurveWindow.IncomingPackage(package, timeStamp));
        }

        public void UpdateItems()
        {
        }

        /// <summary>
        /// Filtered packages are handled like live ones and stamped with the current time.
        /// </summary>
        public void Filtered(ICommPackage package)
        {
            Add(package);
        }
        public void Clear()
        {
            // Clears channel samples and times, then repaints; packages still in packageQueue are
            // not removed.
            foreach (CurveChannel channel in CurveChannels)
            {
                channel.Data.Clear();
            }
            XAxisData.Clear();
            Graph.Refresh();
        }

        public bool Freeze
        {
            // Frozen means the graph's real-time mode is off.
            get => !Graph.RealTimeEnabled;
            set
            {
                // The button is set synchronously on the UI thread; its CheckedChanged handler
                // then switches the graph's real-time mode.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        cbRealtimeMode.Checked = !value;
                    }));
                }
                else
                {
                    cbRealtimeMode.Checked = !value;
                }
            }
        }

        public bool FocusLast
        {
            get => focusLast;
            set
            {
                focusLast = value;
            }
        }

        public void Load(ICommPackage[] packages, bool up)
        {
            // Real-time mode is switched off before any loaded package is queued.
            if (Graph.RealTimeEnabled)
            {
                //Switch RealTimeEnabled because we are going backwards.
                Freeze = true;
            }

            if (!packages.Any()) return;
            var times = packages.Where(p => p.TimeValid).Select(p => p.Time);
            if (times.Any())
            {
                // The window is widened to the span of the valid times, e.g. packages from
                // 10:00:00 to 10:00:30 give 30 s.
                ShownDuration = times.Max() - times.Min();

                // Create a time between the youngest packet in Log4Can and the newest package in SysaTix.
                TimeSpan timeShift = DateTime.Now.Subtract(times.Max());

                // Every package is queued with its time shifted so the newest lands at the current
                // moment: with now 14:00:00, the 10:00:30 package is stamped 14:00:00 and the
                // 10:00:00 one 13:59:30; packages without a valid time are then dropped in
                // UpdateCurve.
                foreach (ICommPackage package in packages)
                {
                    Add(package, package.Time.Add(timeShift));
                }

            }
            // Processes the queue immediately instead of waiting for a paint, then repaints.
            UpdateCurve();
            Graph.Refresh();
            // Set last, so the next Add clears the loaded data before new packages are queued.
            initiateRedraw = true;
        }
        public void EndLogMode()
        {
        }
        #endregion
        #region event methods (new syntax)
        /// <summary>
        /// Fires EndReached in a save way.
        /// </summary>
        /// <param name="args">Endreached direction.</param>
        protected virtual void OnEndReached(EndReachedArgs args)
        {
            EndReached?.Invoke(this, args);
        }
        /// <summary>
        /// Fires FocusLastChanged in a save way.
        /// </summary>
        protected virtual void OnFocusLastChanged()
        {
            // Raising goes through EventHelpers.SignalEventAsync rather than a direct invoke.
            EventHelpers<EventArgs>.SignalEventAsync(FocusLastChanged, this);
        }

        /// <summary>
        /// Fires PropagateSelection in a save way.
        /// </summary>
        /// <param name="packages">Selected packages.</param>
        protected virtual void OnPropagateSelection(IEnumerable<ICommPackage> packages)
        {
            // The packages are copied into an array for the event arguments.
            PropagateSelection?.Invoke(this, new LogWindowDelegates.PropagateArgs(packages.ToArray()));
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-created controls; Graph is the CCurve that every update path draws into.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListView LVChannels;
        private Curve.CCurve Graph;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonAdd;
        private System.Windows.Forms.ToolStripButton toolStripButtonDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonSave;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoad;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.CheckBox cbRealtimeMode;
        private System.Windows.Forms.ImageList icons64;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lbVisibleTimespan;
        private System.Windows.Forms.DateTimePicker dtpDuration;

        /// <summary>
        /// Lays out a left pane with the toolbar, the channel list and a fixed bottom panel for the
        /// real-time button and duration picker, and a right pane filled by the graph; the graph
        /// starts with real-time off and no legend, which the constructor then changes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurveWindow));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.LVChannels = new System.Windows.Forms.ListView();
            this.dtpDuration = new System.Windows.Forms.DateTimePicker();
            this.lbVisibleTimespan = new System.Windows.Forms.Label();
            this.icons64 = new System.Windows.Forms.ImageList(this.components);
            this.cbRealtimeMode = new System.Windows.Forms.CheckBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonAdd = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLoad = new System.Windows.Forms.ToolStripButton();
            this.Graph = new Curve.CCurve();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.Graph);
            this.splitContainer1.Size = new System.Drawing.Size(887, 398);
            this.splitContainer1.SplitterDistance = 183;
            this.splitContainer1.TabIndex = 0;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer2.Location = new System.Drawing.Point(0, 25);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.LVChannels);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.dtpDuration);
            this.splitContainer2.Panel2.Controls.Add(this.lbVisibleTimespan);
            this.splitContainer2.Panel2.Controls.Add(this.cbRealtimeMode);
            this.splitContainer2.Panel2MinSize = 80;
            this.splitContainer2.Size = new System.Drawing.Size(183, 373);
            this.splitContainer2.SplitterDistance = 293;
            this.splitContainer2.TabIndex = 10;
            // 
            // LVChannels
            // 
            this.LVChannels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LVChannels.FullRowSelect = true;
            this.LVChannels.HideSelection = false;
            this.LVChannels.Location = new System.Drawing.Point(0, 0);
            this.LVChannels.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.LVChannels.Name = "LVChannels";
            this.LVChannels.Size = new System.Drawing.Size(183, 293);
            this.LVChannels.TabIndex = 0;
            this.LVChannels.UseCompatibleStateImageBehavior = false;
            this.LVChannels.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.LVChannels_ItemSelectionChanged);
            this.LVChannels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LVChannels_KeyDown);
            this.LVChannels.Resize += new System.EventHandler(this.LVChannels_Resize);
            // 
            // dtpDuration
            // 
            this.dtpDuration.CustomFormat = "mm:ss";
            this.dtpDuration.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDuration.Location = new System.Drawing.Point(129, 42);
            this.dtpDuration.Name = "dtpDuration";
            this.dtpDuration.ShowUpDown = true;
            this.dtpDuration.Size = new System.Drawing.Size(51, 20);
            this.dtpDuration.TabIndex = 4;
            this.dtpDuration.ValueChanged += new System.EventHandler(this.DtpDuration_ValueChanged);
            // 
            // lbVisibleTimespan
            // 
            this.lbVisibleTimespan.AutoSize = true;
            this.lbVisibleTimespan.Location = new System.Drawing.Point(4, 48);
            this.lbVisibleTimespan.Name = "lbVisibleTimespan";
            this.lbVisibleTimespan.Size = new System.Drawing.Size(119, 13);
            this.lbVisibleTimespan.TabIndex = 1;
            this.lbVisibleTimespan.Text = "visible timespan (mm:ss)";
            // 
            // icons64
            // 
            this.icons64.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons64.ImageStream")));
            this.icons64.TransparentColor = System.Drawing.Color.Transparent;
            this.icons64.Images.SetKeyName(0, "Play-icon.png");
            this.icons64.Images.SetKeyName(1, "Pause-icon.png");
            this.icons64.Images.SetKeyName(2, "Filter-icon.png");
            this.icons64.Images.SetKeyName(3, "FilterIgnore-icon.png");
            // 
            // cbRealtimeMode
            // 
            this.cbRealtimeMode.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbRealtimeMode.ImageIndex = 0;
            this.cbRealtimeMode.ImageList = this.icons64;
            this.cbRealtimeMode.Location = new System.Drawing.Point(3, 3);
            this.cbRealtimeMode.Name = "cbRealtimeMode";
            this.cbRealtimeMode.Size = new System.Drawing.Size(38, 38);
            this.cbRealtimeMode.TabIndex = 0;
            this.cbRealtimeMode.TabStop = false;
            this.cbRealtimeMode.UseVisualStyleBackColor = true;
            this.cbRealtimeMode.CheckedChanged += new System.EventHandler(this.CbRealtimeMode_CheckedChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonAdd,
            this.toolStripButtonDelete,
            this.toolStripSeparator1,
            this.toolStripButtonSave,
            this.toolStripButtonLoad});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(183, 25);
            this.toolStrip1.TabIndex = 9;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonAdd
            // 
            this.toolStripButtonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAdd.Image = global::SysaTix.Properties.Resources.NEWNew;
            this.toolStripButtonAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAdd.Name = "toolStripButtonAdd";
            this.toolStripButtonAdd.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonAdd.Text = "toolStripButtonAdd";
            this.toolStripButtonAdd.Click += new System.EventHandler(this.ButtonAdd_Click);
            // 
            // toolStripButtonDelete
            // 
            this.toolStripButtonDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDelete.Image = global::SysaTix.Properties.Resources.icon_delete;
            this.toolStripButtonDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDelete.Name = "toolStripButtonDelete";
            this.toolStripButtonDelete.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDelete.Text = "toolStripButtonDelete";
            this.toolStripButtonDelete.Click += new System.EventHandler(this.ButtonDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonSave
            // 
            this.toolStripButtonSave.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSave.Image = global::SysaTix.Properties.Resources.Save_32x;
            this.toolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSave.Text = "toolStripButtonSave";
            this.toolStripButtonSave.Click += new System.EventHandler(this.ToolStripButtonSave_Click);
            // 
            // toolStripButtonLoad
            // 
            this.toolStripButtonLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLoad.Image = global::SysaTix.Properties.Resources.OpenFolder_32x;
            this.toolStripButtonLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoad.Name = "toolStripButtonLoad";
            this.toolStripButtonLoad.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonLoad.Text = "toolStripButtonLoad";
            this.toolStripButtonLoad.Click += new System.EventHandler(this.ToolStripButtonLoad_Click);
            // 
            // Graph
            // 
            this.Graph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Graph.Location = new System.Drawing.Point(0, 0);
            this.Graph.Name = "Graph";
            this.Graph.Persistence = false;
            this.Graph.PersistenceBuffer = null;
            this.Graph.RealTimeEnabled = false;
            this.Graph.ShowLegend = false;
            this.Graph.ShowRulerValuesToolboxesTopMost = false;
            this.Graph.Size = new System.Drawing.Size(700, 398);
            this.Graph.TabIndex = 0;
            this.Graph.UseStandardUserPath = true;
            this.Graph.Disposed += new System.EventHandler(this.Graph_Disposed);
            // 
            // CurveWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.splitContainer1);
            this.Name = "CurveWindow";
            this.Size = new System.Drawing.Size(887, 398);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
