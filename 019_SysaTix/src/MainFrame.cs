using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ApplicationSettings;
using log4net;

namespace SysaTix
{
    /// <summary>
    /// The main window: menus, tool bar, docking panel and status bar; it creates the common windows,
    /// the CAN interface manager and the documents, and saves the settings on exit.
    /// </summary>
    public class MainFrame : Form
    {
        /// <summary>
        /// Licence record read by Program's static constructor.
        /// </summary>
        public static Auth auth;
        public static MainFrame instance;

        public delegate void InvokeUpdate();

        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(MainFrame));

        private MenuStrip mainMenu;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem menuFileExit;

        public MainFrame(string[] args)
        {
            instance = this;

            XmlDocument log4netConfig = new XmlDocument();
            log4netConfig.LoadXml(Settings.Instance.Log4NetConfig);
            log4net.Config.XmlConfigurator.Configure(log4netConfig.DocumentElement);
            SplashScreen.SetStatus(RM.GetString("splash.LoadSettings"));

            SplashScreen.SetStatus(RM.GetString("splash.CreateWindows"));
            InitializeComponent();

            SplashScreen.CloseForm();
        }

        private void InitializeComponent()
        {
            Text = Application.ProductName;
            ClientSize = new Size(1024, 700);
            IsMdiContainer = false;

            mainMenu = new MenuStrip();
            menuFile = new ToolStripMenuItem(RM.GetString("menu.file"));
            menuFileExit = new ToolStripMenuItem(RM.GetString("menu.file.exit"), null, (s, e) => Close());
            menuFile.DropDownItems.Add(menuFileExit);
            mainMenu.Items.Add(menuFile);

            MainMenuStrip = mainMenu;
            Controls.Add(mainMenu);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Settings.Instance.SaveAppSettings();
            base.OnFormClosed(e);
        }
    }
}
