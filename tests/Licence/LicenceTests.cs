using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CanComm;
using ControlsBase;
using Ixxat.Vci3;
using Xunit;

namespace SysaTix.Tests.Licence
{
    public class LicenceTests
    {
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
            private readonly HashSet<Form> seen = new HashSet<Form>();
            private readonly System.Threading.Timer timer;
            public WizardCloser() { timer = new System.Threading.Timer(Tick, null, 50, 50); }
            public int Shown { get { lock (seen) return seen.Count; } }
            private void Tick(object state)
            {
                Form[] forms;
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
            IVciDevice device = VciServer.GetDeviceManager().GetDeviceList().Cast<IVciDevice>().First();
            return "<Settings hardwareID=\"" + device.UniqueHardwareId + "\" baudrate=\"125 kbit/s\" passive=\"false\" txecho=\"true\" can20A=\"true\" can20B=\"false\" />";
        }

        /// <summary>A new IXXAT interface without a licence, loaded with the settings of the device.</summary>
        private static ICanInterface LoadInterface()
        {
            MainFrame.auth = null;
            Messages messages = new Messages();
            IntPtr handle = messages.Handle;
            ICanInterface iface = new VCIv3Interface.VCIv3Interface(messages);
            iface.Load(DeviceSettings());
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
            public string IxxatInterfaceName()
            {
                CommonWindows.Instance.MessageWindow = new Messages();
                ICanInterface iface = CanInterfaceManager.Instance.Interfaces.SingleOrDefault(i => i.GetType().FullName == "VCIv3Interface.VCIv3Interface");
                string name = iface == null ? null : iface.Name;
                ((IDisposable)CanInterfaceManager.Instance).Dispose();
                return name;
            }
        }

        // J7: SysaTix finds the IXXAT plug-in beside the exe (*Interface.dll, ctor(IMessageWindow)).
        [Fact]
        public void ManagerLoadsIxxatPluginBesideExe()
        {
            AppDomain domain = AppDomain.CreateDomain("plugins", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ManagerProbe probe = (ManagerProbe)domain.CreateInstanceAndUnwrap(typeof(ManagerProbe).Assembly.FullName, typeof(ManagerProbe).FullName);
                Assert.Equal("IXXAT VCI", probe.IxxatInterfaceName());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        // J8: the interface's settings come back from Save as Load was given them.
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

        // J9: without a licence, going online shows the activation wizard and leaves the line offline.
        [Fact]
        public void GoingOnlineWithoutLicenceShowsWizardAndStaysOffline()
        {
            using (WizardCloser closer = new WizardCloser())
            using (ICanInterface iface = LoadInterface())
            {
                int shown = closer.Shown;
                iface.Online = true;
                Assert.Equal(shown + 1, closer.Shown);
                Assert.False(iface.Online);
            }
        }
    }
}
