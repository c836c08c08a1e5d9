/*
 * Tests the IXXAT CAN interface with no licence, against the first attached IXXAT device. Save
 * must return what Load was given, and going online must open the activation wizard and leave the
 * interface offline. The interface manager must find the plug-in in a separate AppDomain, and an
 * interface restored from the saved config at program start must show the wizard once.
 * WizardCloser polls the open forms every 50 ms and cancels and counts each visible ActivateDlg
 * once. The restore test runs two program domains in turn and edits the config file between them
 * and afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CanComm;
using ControlsBase;
using Ixxat.Vci3;
using Xunit;

namespace SysaTix.Tests.Licence
{
    public class LicenceTests
    {
        /// <summary>
        /// Derives from Control so that LoadInterface can create its window handle on the test
        /// thread before the interface gets it.
        /// </summary>
        private class Messages : Control, IMessageWindow
        {
            public readonly List<string> Lines = new List<string>();
            public void Print(string file, int line, int column, string message) { Lines.Add(message); }
            public void Print(MessageFileType fileType, string file, int line, int column, string message) { Lines.Add(message); }
            public void ClearAllMessages() { Lines.Clear(); }
        }

        /// <summary>Cancels every activation wizard that opens, on whatever thread shows it.</summary>
        private class WizardCloser : IDisposable
        {
            /// <summary>
            /// Each wizard is counted once. The lock is needed because timer ticks run on pool
            /// threads while Shown is read from the test thread.
            /// </summary>
            private readonly HashSet<Form> seen = new HashSet<Form>();
            private readonly System.Threading.Timer timer;
            public WizardCloser() { timer = new System.Threading.Timer(Tick, null, 50, 50); }
            public int Shown { get { lock (seen) return seen.Count; } }
            private void Tick(object state)
            {
                Form[] forms;
                // Enumerating OpenForms while another thread opens or closes a form can throw;
                // this tick is then skipped and the next one retries 50 ms later.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch (InvalidOperationException) { return; }
                foreach (Form f in forms.OfType<ActivateDlg>())
                    lock (seen)
                        if (f.IsHandleCreated && f.Visible && seen.Add(f))
                            f.BeginInvoke((MethodInvoker)(() => f.CancelButton.PerformClick()));
            }
            public void Dispose() { timer.Dispose(); }
        }

        private static string DeviceSettings()
        {
            // First throws when no IXXAT device is attached. The string is compared word for word
            // with Save, so attribute order and values must come back unchanged.
            IVciDevice device = VciServer.GetDeviceManager().GetDeviceList().Cast<IVciDevice>().First();
            return "<Settings hardwareID=\"" + device.UniqueHardwareId + "\" baudrate=\"125 kbit/s\" passive=\"false\" txecho=\"true\" can20A=\"true\" can20B=\"false\" />";
        }

        /// <summary>A new IXXAT interface without a licence, loaded with the settings of the device.</summary>
        private static ICanInterface LoadInterface()
        {
            MainFrame.auth = null;
            Messages messages = new Messages();
            // Reading Handle creates the control's window on the calling thread.
            IntPtr handle = messages.Handle;
            ICanInterface iface = new VCIv3Interface.VCIv3Interface(messages);
            iface.Load(DeviceSettings());
            // Pumps messages every 20 ms for up to 10 s until Save returns more than an empty
            // string, then returns the interface either way.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (iface.Save() == string.Empty && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return iface;
        }

        /// <summary>Runs the interface manager in a domain that loads the assemblies from the
        /// output folder: the test runner shadow-copies each into a folder of its own.</summary>
        public class ManagerProbe : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the domain created below; only the returned string crosses back.
            /// </summary>
            public string IxxatInterfaceName()
            {
                CommonWindows.Instance.MessageWindow = new Messages();
                // Matched by full type name; the result is null when the plug-in is missing and an
                // exception when it is found twice.
                ICanInterface iface = CanInterfaceManager.Instance.Interfaces.SingleOrDefault(i => i.GetType().FullName == "VCIv3Interface.VCIv3Interface");
                string name = iface == null ? null : iface.Name;
                ((IDisposable)CanInterfaceManager.Instance).Dispose();
                return name;
            }
        }

        // SysaTix finds the IXXAT plug-in beside the exe (*Interface.dll, ctor(IMessageWindow)).
        [Fact]
        public void ManagerLoadsIxxatPluginBesideExe()
        {
            // The domain's base folder is the tests' output folder, so its assemblies load from
            // there.
            AppDomain domain = AppDomain.CreateDomain("plugins", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                // ManagerProbe derives from MarshalByRefObject, so the call below runs in the new
                // domain through a proxy. Unload in finally removes the domain even if it fails.
                ManagerProbe probe = (ManagerProbe)domain.CreateInstanceAndUnwrap(typeof(ManagerProbe).Assembly.FullName, typeof(ManagerProbe).FullName);
                Assert.Equal("IXXAT VCI", probe.IxxatInterfaceName());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        // The interface's settings come back from Save as Load was given them.
        [Fact]
        public void SettingsSaveLoadRoundTrip()
        {
            using (WizardCloser closer = new WizardCloser())
            using (ICanInterface iface = LoadInterface())
            {
                Assert.Equal(DeviceSettings(), iface.Save());
                Assert.Equal("125 kbit/s", iface.BaudRate.Name);
            }
        }

        // Without a licence, going online shows the activation wizard and leaves the line offline.
        [Fact]
        public void GoingOnlineWithoutLicenceShowsWizardAndStaysOffline()
        {
            using (WizardCloser closer = new WizardCloser())
            using (ICanInterface iface = LoadInterface())
            {
                // Counts relative to the wizards seen so far. The assertion right after setting
                // Online requires the wizard to have been shown and counted before the setter
                // returns.
                int shown = closer.Shown;
                iface.Online = true;
                Assert.Equal(shown + 1, closer.Shown);
                Assert.False(iface.Online);
            }
        }

        // With the IXXAT interface of the last run saved and an EDS reopened (whose
        // missing keys go to the message window), the program starts; the wizard comes when the
        // restored interface goes online, and after Cancel the interface stays offline while the
        // program goes on (and File > Exit ends it).
        [Fact]
        public void SavedIxxatInterface_StartsTheProgramAndTheWizardThenStaysOffline()
        {
            string config;
            // The first program creates and saves an EDS under the temp name and returns the path
            // of its config file.
            using (var program = new ProgramDomain())
                config = (string)program.Call(typeof(LicenceTests), nameof(NewEdsOpen), ObjDir.ObjDirDocumentTests.Temp("licence.eds"));
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            XmlElement saved = doc.CreateElement("Interface");
            saved.SetAttribute("class", typeof(VCIv3Interface.VCIv3Interface).FullName);
            saved.InnerXml = DeviceSettings();
            // The saved interface goes right after CanLogFile; if the config has no CanLogFile,
            // ParentNode throws.
            XmlNode canLogFile = doc.SelectSingleNode("/SysaTixConfig/CanLogFile");
            canLogFile.ParentNode.InsertAfter(saved, canLogFile);
            doc.Save(config);
            try
            {
                using (var program = new ProgramDomain())
                    Assert.Equal("1 wizard, online False", program.Call(typeof(LicenceTests), nameof(RestoredWithoutLicence)));
            }
            finally
            {
                // the next starts restore no interface and no document
                doc.Load(config);
                foreach (XmlNode node in doc.SelectNodes("/SysaTixConfig/Interface | /SysaTixConfig/OpenDocuments/doc"))
                    node.ParentNode.RemoveChild(node);
                doc.Save(config);
            }
        }

        static string NewEdsOpen(string file)
        {
            MainFrame frame = MainFrame.instance;
            using (ObjDir.ObjDirDocumentTests.Dialogs("0", "0"))
            {
                // File is the first top-level menu; New > EDS/DCF creates the document, which must
                // save under the given name.
                ToolStripMenuItem fileNew = ObjDir.ObjDirDocumentTests.Item(((ToolStripMenuItem)frame.MainMenuStrip.Items[0]).DropDownItems, "New");
                ObjDir.ObjDirDocumentTests.Item(fileNew.DropDownItems, "EDS/DCF").PerformClick();
                Assert.True(frame.ActiveDocument().Save(file));
            }
            return Path.Combine(Application.UserAppDataPath, "SysaTix.config");
        }

        static string RestoredWithoutLicence()
        {
            using (WizardCloser closer = new WizardCloser())
            {
                DateTime end = DateTime.Now.AddSeconds(20);
                // Waits up to 20 s for the first wizard, then pumps 50 × 20 ms = 1 s more, so a
                // second wizard would still be counted and the interface's state has settled.
                while (closer.Shown == 0 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                for (int i = 0; i < 50; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                ICanInterface active = ((CanInterfaceManager)CanInterfaceManager.Instance).Active;
                // Gives e.g. "1 wizard, online False", the string the test expects.
                return closer.Shown + " wizard, online " + active.Online;
            }
        }
    }
}
