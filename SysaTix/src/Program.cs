/*
 * Starts the WinForms application and routes failures to logging and a one-time error dialog. The
 * static constructor runs before Main: it loads an XML-serialized Auth object from the
 * configuration directory into MainFrame.auth, then shows the splash screen. Main installs
 * handlers for domain, UI-thread and Curve errors before running MainFrame. Both crash handlers
 * log a fatal entry, call Report and exit. RM gives static access to a resource set named after
 * the executing assembly.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using SelveRel.Visuals;
using System.Xml;
using log4net;
using System.Threading;
using System.IO;
using System.Xml.Serialization;

namespace SysaTix
{
    class SysaTix
    {
        /// <summary>
        /// Set by the first Report call so the exception dialog appears at most once, even if both
        /// handlers fire.
        /// </summary>
        static bool reported = false;

        static SysaTix()
        {
            XmlReader auth = null;
            try
            {
                String auth_file_name = Path.Combine(ApplicationSettings.Settings.ConfigDir, "selverel.dll");
                XmlTextReader reader = new XmlTextReader(auth_file_name);
                // A null resolver stops the reader from fetching external DTDs or entities.
                reader.XmlResolver = null;
                auth = reader;
                // Any failure while reading or deserializing is swallowed, so startup continues
                // without MainFrame.auth being set here.
                MainFrame.auth = (new XmlSerializer(typeof(Auth))).Deserialize(auth) as Auth;
            }
            catch
            {
            }
            finally { if (auth != null) auth.Close(); }

            SplashScreen.ShowSplashScreen();
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Handlers are attached before MainFrame is constructed, so errors thrown during its
            // construction reach the domain handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Curve.Log.SetError += new EventHandler(Log_SetError);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainFrame(args));
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ILog log = LogManager.GetLogger("unhandled_exception");
            // A ThreadAbortException is skipped entirely, with no log, report or exit.
            if (e.ExceptionObject is ThreadAbortException)
                return;

            if (e.ExceptionObject is Exception)
                log.Fatal("Unbehandelte Ausnahme (Domain)", e.ExceptionObject as Exception);
            else
                log.Fatal(e.ExceptionObject);
            // An ExceptionObject that is not an Exception becomes null here, so Report shows
            // "<unknown exception>".
            Report(e.ExceptionObject as Exception);

            Application.Exit();
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ILog log = LogManager.GetLogger("unhandled_exception");
            log.Fatal("Unbehandelte Ausnahme (Application)", e.Exception);
            Report(e.Exception);

            Application.Exit();
        }

        private static void Log_SetError(object sender, EventArgs e)
        {
            log4net.LogManager.GetLogger("curve").Error("curve-error", sender as Exception);
        }

        private static void Report(System.Exception ex)
        {
            // Logging is shut down, flushing appenders, before the duplicate check, so every call
            // closes logging even when no dialog follows.
            LogManager.Shutdown();
            if (reported)
                return;
            reported = true;

            String msg = ex == null ? "<unknown exception>" : string.Empty;
            // Walks the inner-exception chain, outermost first; an exception with one inner
            // exception yields two Message/StackTrace blocks.
            while (ex != null)
            {
                msg += "Message:\r\n";
                msg += ex.Message + "\r\n";
                msg += "StackTrace:\r\n";
                msg += ex.StackTrace + "\r\n\r\n";
                ex = ex.InnerException;
            }

            using (ReportExceptionForm report = new ReportExceptionForm(msg))
            {
                report.ShowDialog();
            }
        }
    }

    class RM
    {
        static System.Resources.ResourceManager localText;
        static RM()
        {
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // FullName starts with the simple name, so "X, Version=..." gives the base name
            // "X.local".
            String[] parts = myAssembly.FullName.Split(',');
            String dllName = parts[0];
            String resourceName = dllName + ".local";
            localText = new ResourceManager(resourceName, myAssembly);
        }

        public static string GetString(string name)
        {
            String text = localText.GetString(name);
            return text;
        }

        public static object GetObject(string name)
        {
            return localText.GetObject(name);
        }
    }
}
