/*
 * Builds the Interface menu, the status bar and a menu owned by the active interface, and restores
 * the previous run's interface once the window is shown. The menu handlers go through
 * SetInterface, which makes the choice active in the manager, rebinds the status bar and rebuilds
 * the interface's own menu, while GoOnline switches the active interface's Online state and
 * reports failures. The only state they share is the manager's Active interface. On closing, the
 * active interface's class name and saved parameters go to the settings before the manager is
 * disposed, and RestoreInterface reads them back on the next start.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ApplicationSettings;
using CanComm;

namespace SysaTix
{
    /// <summary>
    /// The CAN interface: the Interface menu, the interface restored from the settings, the active
    /// interface's own menu and the status bar.
    /// </summary>
    public partial class MainFrame
    {
        private ToolStripMenuItem menuInterface, menuInterfaceOnline, menuInterfaceOwn;
        private SysaTixStatusBar statusBar;

        /// <summary>
        /// Every handler reads Active through this property at click time, so the menus act on
        /// whichever interface is active then.
        /// </summary>
        private static CanInterfaceManager InterfaceManager
        {
            get { return (CanInterfaceManager)CanInterfaceManager.Instance; }
        }

        partial void JoinInterface()
        {
            SplashScreen.SetStatus(RM.GetString("splash.loadCanInfo"));
            CanInterfaceManager manager = InterfaceManager;
            manager.CanLog = new MemoryCanLog(Settings.Instance.CanLogCount);

            statusBar = new SysaTixStatusBar();
            // SetInterface assigns this again after each change of interface.
            statusBar.CanInterface = manager.GetActiveCanInterface();

            menuInterface = MenuItem("menu.interface", null);
            menuInterfaceOnline = MenuItem("menu.interface.online", OnInterfaceOnline);
            menuInterface.DropDownItems.AddRange(new ToolStripItem[]
            {
                MenuItem("menu.interface.init", OnInterfaceInit, "NetInit"),
                MenuItem("menu.interface.settings", (s, e) => (manager.Active as ICanInterfaceSettings)?.ShowSettings()),
                menuInterfaceOnline,
                new ToolStripSeparator(),
                MenuItem("menu.interface.reset", statusBar.OnInterfaceReset, "ResetInterface"),
                MenuItem("menu.interface.detectBaudrate", OnInterfaceDetectBaudrate),
                MenuItem("menu.interface.setTime", statusBar.OnInterfaceSetTime, "Time"),
            });
            AddMenu(menuInterface);
            // Stays hidden until UpdateInterfaceMenu gets an interface that provides a menu.
            menuInterfaceOwn = new ToolStripMenuItem { Visible = false };
            AddMenu(menuInterfaceOwn);
            // The state is read each time the menu opens, so the check mark follows changes of
            // interface or online state made elsewhere.
            menuInterface.DropDownOpening += (s, e) =>
            {
                menuInterfaceOnline.Enabled = manager.Active != null;
                menuInterfaceOnline.Checked = manager.Active != null && manager.Active.Online;
            };

            // The interface of the last run goes online once the window is shown with its documents.
            Shown += (s, e) => RestoreInterface();

            Controls.Add(statusBar);
            // With WinForms docking the control at the front of the z-order is laid out last, so
            // the dock panel fills the space left above the status bar instead of covering it.
            dockPanel.BringToFront();

            // With no active interface both settings become empty strings, which match no
            // interface's type name, so the next start restores nothing.
            FormClosed += (s, e) =>
            {
                ICanInterface active = manager.Active;
                Settings.Instance.ActiveClassString = active == null ? string.Empty : active.GetType().FullName;
                Settings.Instance.ActiveInterfaceString = active == null ? string.Empty : active.Save();
                statusBar.StopUpdate();
                manager.Dispose();
            };
        }

        /// <summary>
        /// The interface of the last run, by its class, with its saved parameters.
        /// </summary>
        private void RestoreInterface()
        {
            string className = Settings.Instance.ActiveClassString;
            // When no interface has the saved type name, the method returns without a message and
            // nothing is made active.
            ICanInterface canInterface = InterfaceManager.Interfaces.FirstOrDefault(i => i.GetType().FullName == className);
            if (canInterface == null)
                return;
            // A failure in Load or in SetInterface is logged and shown, and the window stays
            // usable.
            try
            {
                canInterface.Load(Settings.Instance.ActiveInterfaceString);
                SetInterface(canInterface);
            }
            catch (Exception e)
            {
                log.Error("restore CAN interface", e);
                MessageBox.Show(this, string.Format(RM.GetString("mb.canNotInitialized"), e.Message), RM.GetString("mb.error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SetInterface(ICanInterface canInterface)
        {
            // The manager is set first because the status bar then asks it for the active
            // interface; an interface that is not IProvideMenu hides the own menu.
            InterfaceManager.SetCanInterface(canInterface);
            statusBar.CanInterface = InterfaceManager.GetActiveCanInterface();
            UpdateInterfaceMenu(canInterface as IProvideMenu);
        }

        /// <summary>
        /// The active interface's own menu (IProvideMenu).
        /// </summary>
        private void UpdateInterfaceMenu(IProvideMenu provider)
        {
            // Cleared first so that no items of the previous interface remain.
            menuInterfaceOwn.DropDownItems.Clear();
            menuInterfaceOwn.Visible = provider != null;
            if (provider == null)
                return;
            menuInterfaceOwn.Text = provider.GetMenuName();
            foreach (CanComm.MenuItem command in provider.GetMenuCommands())
            {
                // Each click handler captures its own item and passes it back to the same
                // provider.
                CanComm.MenuItem item = command;
                menuInterfaceOwn.DropDownItems.Add(item.ToString(), null, (s, e) => provider.MenuItemSelected(item));
            }
        }

        private void OnInterfaceInit(object sender, EventArgs e)
        {
            using (CANInterfaceDlg dialog = new CANInterfaceDlg(InterfaceManager))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Cancel leaves both the interface and its online state as they were; OK makes the
                // chosen interface active and then takes it online.
                SetInterface(dialog.CanInterface);
            }
            GoOnline(true);
        }

        private void OnInterfaceOnline(object sender, EventArgs e)
        {
            ICanInterface active = InterfaceManager.Active;
            if (active != null)
                GoOnline(!active.Online);
        }

        private void GoOnline(bool online)
        {
            ICanInterface active = InterfaceManager.Active;
            if (active == null)
                return;
            try
            {
                // The setter can throw; the error is logged and shown, and the interface keeps
                // whatever state it reached.
                active.Online = online;
            }
            catch (Exception ex)
            {
                log.Error("CAN interface online", ex);
                MessageBox.Show(this, string.Format(RM.GetString("mb.canNotInitialized"), ex.Message), RM.GetString("mb.error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnInterfaceDetectBaudrate(object sender, EventArgs e)
        {
            ICanInterface active = InterfaceManager.Active;
            if (active == null || !active.BaudrateDetectionCapable())
                return;
            // A null result leaves the baud rate unchanged and shows a message; otherwise the
            // detected rate is set on the interface and its name is shown.
            IBaudRate baudRate = active.DetectBaudrate(5000);
            if (baudRate == null)
            {
                MessageBox.Show(this, RM.GetString("mb.unableToDetect"), RM.GetString("mb.info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            active.BaudRate = baudRate;
            MessageBox.Show(this, string.Format(RM.GetString("mb.detectedBaudrate"), baudRate.Name), RM.GetString("mb.info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
