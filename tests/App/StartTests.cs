using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace SysaTix.Tests.App
{
    public class StartTests
    {
        // The main window starts with its menu; File > Exit closes it and writes the settings.
        [Fact]
        public void MainWindowExitSavesSettings()
        {
            string config;
            using (var program = new ProgramDomain())
                config = (string)program.Call(typeof(StartTests), nameof(ExitByMenu));

            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            Assert.Equal("SysaTixConfig", doc.DocumentElement.Name);
        }

        static string ExitByMenu()
        {
            string config = Path.Combine(Application.UserAppDataPath, "SysaTix.config");
            File.Delete(config);
            ToolStripMenuItem file = (ToolStripMenuItem)MainFrame.instance.MainMenuStrip.Items[0];
            file.DropDownItems.Cast<ToolStripItem>().Last().PerformClick();
            return config;
        }

        // An unhandled exception is logged and reported once in the crash report.
        [Fact]
        public void UnhandledExceptionIsLoggedAndReportedOnce()
        {
            var memory = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(memory);

            Type program = typeof(MainFrame).Assembly.GetType("SysaTix.SysaTix");
            MethodInfo handler = program.GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static);
            int shown = 0;
            string reportText = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        if (f is ReportExceptionForm)
                        {
                            shown++;
                            reportText = string.Join("\n", f.Controls.Cast<Control>().Select(c => c.Text));
                            f.Close();
                        }
                };
                timer.Start();
                var error = new InvalidOperationException("outer", new ArgumentException("inner"));
                handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(error) });
                handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new Exception("later")) });
            }
            // Each call ends the program with Application.Exit: its quit messages are taken by
            // message loops here, so they don't end the next test's dialogs.
            for (int i = 0; i < 2; i++)
                using (Form drain = new Form())
                using (var close = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    close.Tick += (s, e) => drain.Close();
                    close.Start();
                    Application.Run(drain);
                }

            Assert.Equal(1, shown);
            Assert.Contains("outer", reportText);
            Assert.Contains("inner", reportText);
            Assert.Equal("outer", memory.GetEvents().First(e => e.LoggerName == "unhandled_exception").ExceptionObject.Message);
        }

        // After the crash report's OK the program ends by itself, having saved what File > Exit
        // saves; the crash: EDS > Generate output files with the "from" field emptied.
        [Fact]
        public void CrashReportEndsTheProgramWithItsSettingsSaved()
        {
            string file = ObjDir.ObjDirDocumentTests.Temp("crash.eds", ObjDir.ObjDirDocumentTests.Eds);
            string config;
            using (var program = new ProgramDomain())
                config = (string)program.Call(typeof(StartTests), nameof(CrashInGenerateOutput), file);

            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            Assert.NotNull(doc.SelectSingleNode("/SysaTixConfig/OpenDocuments/doc[@file='" + file + "']"));
            // the next starts reopen no document
            foreach (XmlNode node in doc.SelectNodes("/SysaTixConfig/OpenDocuments/doc"))
                node.ParentNode.RemoveChild(node);
            doc.Save(config);
        }

        static string CrashInGenerateOutput(string file)
        {
            string config = Path.Combine(Application.UserAppDataPath, "SysaTix.config");
            File.Delete(config);
            MainFrame frame = MainFrame.instance;
            frame.OpenFile(file);
            // the dialogs: the index range, then the crash report, closed as by its OK
            using (ObjDir.ObjDirDocumentTests.Dialogs(string.Empty, "FFFF"))
            {
                try
                {
                    ObjDir.ObjDirDocumentTests.EdsMenu("Generate output").PerformClick();
                }
                catch (Exception e)
                {
                    // as the message loop hands on the exception of a click
                    Application.OnThreadException(e);
                }
            }
            Assert.True(frame.IsDisposed, "the program goes on after the crash report");
            return config;
        }
    }
}
