using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ApplicationSettings;
using CanComm.Filter;
using CommBase.Filter;
using ControlsBase;
using SysaTix.Filter;
using SysaTix.LogWindow;
using WeifenLuo.WinFormsUI.Docking;
using LogManager = SysaTix.LogWindow.LogManager;

namespace SysaTix
{
    /// <summary>
    /// The CAN logs: the log manager between the active interface and the log windows, the CAN bus
    /// log window, the filter window, the two log dump windows, the user filter scripts, filter.xml,
    /// and the commands to save, open, freeze and clear the log.
    /// </summary>
    public partial class MainFrame
    {
        private LogManager logManager;
        private BradanorLogWindow canLogWindow;
        private FilterControl filterControl;
        private LogDumpWindow logDumpWindow;
        private MissingLogDumpWindow missingLogDumpWindow;
        private ToolStripButton toolFreezeLog;
        private ToolStripMenuItem menuFileSaveLog;

        /// <summary>
        /// The filters of the log windows, written at exit.
        /// </summary>
        private static string FilterFile
        {
            get { return Path.Combine(Application.UserAppDataPath, "filter.xml"); }
        }

        /// <summary>
        /// The user filter scripts (*.cs), compiled at start against the assemblies beside the exe.
        /// </summary>
        private static string FilterFolder
        {
            get { return Path.Combine(App.Dir, "filter"); }
        }

        partial void JoinLogWindows()
        {
            SplashScreen.SetStatus(RM.GetString("splash.InitializeLogfile"));
            // The log thread hands each batch to the windows; they show it on the UI thread.
            logManager = new LogManager(InterfaceManager.GetActiveCanInterface(), () =>
            {
                if (IsHandleCreated)
                    BeginInvoke((MethodInvoker)logManager.UpdateLogWindows);
            });

            canLogWindow = new BradanorLogWindow { SaveLog = logManager, LogBrowser = logManager };
            canLogWindow.Content = AddToolWindow("menu.view.CanBus", canLogWindow, DockState.DockBottom);
            logManager.Add(canLogWindow);

            filterControl = new FilterControl { PropertyEditor = propertyEditor };
            CommonWindows.Instance.FilterControl = filterControl;
            AddToolWindow("menu.view.filter", filterControl, DockState.DockRight);

            logDumpWindow = new LogDumpWindow { SaveLog = logManager };
            logManager.Add(logDumpWindow);
            missingLogDumpWindow = new MissingLogDumpWindow { SaveLog = logManager };
            logManager.Add(missingLogDumpWindow);

            menuFileSaveLog = MenuItem("log.saveCanLog", canLogWindow.OnSave, "FileSave");
            int index = menuFile.DropDownItems.IndexOf(menuFileMruSeparator);
            menuFile.DropDownItems.Insert(index, new ToolStripSeparator());
            menuFile.DropDownItems.Insert(index + 1, MenuItem("log.openCanLog", canLogWindow.OnOpen, "FileOpen"));
            menuFile.DropDownItems.Insert(index + 2, MenuItem("log.openCanLogWithFilter", canLogWindow.OnOpenWithFilter, "FileOpen"));
            menuFile.DropDownItems.Insert(index + 3, menuFileSaveLog);

            toolFreezeLog = new ToolStripButton { ToolTipText = StripMnemonic(RM.GetString("TTT.freezeLog")), Image = Picture("LogFreeze") };
            toolFreezeLog.Click += (s, e) => logManager.Freeze = !logManager.Freeze;
            ToolStripButton toolClearLog = new ToolStripButton { ToolTipText = StripMnemonic(RM.GetString("TTT.clearLog")), Image = Picture("DelItem") };
            toolClearLog.Click += (s, e) => logManager.Clear();
            toolBar.Items.AddRange(new ToolStripItem[] { new ToolStripSeparator(), toolFreezeLog, toolClearLog });

            UpdatingUI += document =>
            {
                toolFreezeLog.Checked = logManager.Freeze;
                menuFileSaveLog.Enabled = logManager.CanProvideSnapshot;
            };
            // The filters load once every part has added its log windows.
            Load += (s, e) => LoadFilters();
            FormClosed += (s, e) => SaveFilters();
        }

        /// <summary>
        /// The filter managers of the log windows get the classes of the user filter scripts, the
        /// filter window offers them, and filter.xml brings back their filters.
        /// </summary>
        private void LoadFilters()
        {
            SplashScreen.SetStatus(RM.GetString("splash.LoadFilter"));
            IFilterManager[] managers = toolWindows.Select(w => w.Item1.Control).OfType<IUseFilter>().Select(w => w.Filter).ToArray();
            foreach (IFilterManager manager in managers)
            {
                if (manager is FilterManager filterManager)
                    filterManager.ActiveCanInterface = InterfaceManager.GetActiveCanInterface();
                FilterManagerList.Instance.Add(manager);
            }
            FilterManagerList.Instance.LoadAllFiles(FilterFolder, messageWindow);
            foreach (IFilterManager manager in managers)
                filterControl.AddFilterManager(manager);

            if (!File.Exists(FilterFile))
                return;
            try
            {
                using (XmlTextReader reader = new XmlTextReader(FilterFile) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, WhitespaceHandling = WhitespaceHandling.None })
                    logManager.Load(reader);
            }
            catch (Exception e)
            {
                log.Warn("filter.xml", e);
                messageWindow.Print(FilterFile, -1, -1, e.Message);
            }
        }

        private void SaveFilters()
        {
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(FilterFile, Encoding.UTF8))
                    logManager.Write(writer);
            }
            catch (Exception e)
            {
                log.Warn("filter.xml", e);
            }
            missingLogDumpWindow.Dispose();
            logManager.Dispose();
        }
    }
}
