using System;
using System.Drawing;
using System.Windows.Forms;

namespace SysaTix
{
    /// <summary>
    /// Start screen, shown on its own thread while the main window is built. It names the licence
    /// holder or the demo days left, and the step the start is at.
    /// </summary>
    public class SplashScreen : Form
    {
        static SplashScreen splash = null;

        private Label labelTitle;
        private Label labelLicence;
        private Label labelStatus;

        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            ClientSize = new Size(420, 160);

            labelTitle = new Label { Text = Application.ProductName, Font = new Font(Font.FontFamily, 20, FontStyle.Bold), Bounds = new Rectangle(20, 20, 380, 40) };
            labelLicence = new Label { Text = LicenceText(), Bounds = new Rectangle(20, 75, 380, 20) };
            labelStatus = new Label { Bounds = new Rectangle(20, 120, 380, 20) };
            Controls.AddRange(new Control[] { labelTitle, labelLicence, labelStatus });
        }

        /// <summary>
        /// The licence holder when the licence record is valid, the demo days left when it is a
        /// demo licence, else nothing.
        /// </summary>
        static string LicenceText()
        {
            Auth auth = MainFrame.auth;
            if (auth == null)
                return string.Empty;
            if (BitTiming.CheckAuth(auth, DateTime.Now, false))
                return string.Format(RM.GetString("splash.licensedfor"), auth.UserName, auth.CompanyName);
            int left = BitTiming.TimeLeft();
            int days = BitTiming.Demo(auth.HardwareID, auth.Key) - left;
            if (left != -1 && days > 0)
                return string.Format(RM.GetString("splash.demodaysremaining"), days);
            return string.Empty;
        }

        /// <summary>
        /// Shown on the thread that starts the program (Windows Forms under Mono draws on one thread
        /// only); each status text repaints it.
        /// </summary>
        public static void ShowSplashScreen()
        {
            if (splash != null)
                return;
            splash = new SplashScreen();
            splash.Show();
            Application.DoEvents();
        }

        public static void SetStatus(string status)
        {
            SplashScreen form = splash;
            if (form == null)
                return;
            form.labelStatus.Text = status;
            Application.DoEvents();
        }

        public static void CloseForm()
        {
            SplashScreen form = splash;
            splash = null;
            if (form != null)
                form.Close();
        }
    }
}
