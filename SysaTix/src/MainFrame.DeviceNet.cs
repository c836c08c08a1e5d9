using System;
using System.Windows.Forms;
using ApplicationSettings;
using CanComm;
using ControlsBase;
using DeviceNetIOConnection;
using WeifenLuo.WinFormsUI.Docking;

namespace SysaTix
{
    /// <summary>
    /// DeviceNet: with "Use DeviceNet" (advanced options, read at start) the decoder of the active
    /// interface and the DeviceNet log window fed by the log manager; the DeviceNet I/O test
    /// document (File New, .dio files) on the active interface.
    /// </summary>
    public partial class MainFrame
    {
        private ProtcolWindow.DeviceNet.LogWindow deviceNetLogWindow;

        partial void JoinDeviceNet()
        {
            ActiveCanInterface activeCanInterface = InterfaceManager.GetActiveCanInterface();
            if (Settings.Instance.UseDeviceNet)
            {
                SplashScreen.SetStatus(RM.GetString("splash.initDeviceNetAnalyser"));
                // The analysis thread of the active interface decodes every frame for the log
                // window and for the explicit messaging and I/O connections waiting on replies.
                activeCanInterface.DeviceNet = new DeviceNetProtocol.DeviceNetProtocol();

                deviceNetLogWindow = new ProtcolWindow.DeviceNet.LogWindow();
                AddToolWindow("menu.view.DeviceNet", deviceNetLogWindow, DockState.DockBottom);
                if (logManager != null)
                    logManager.Add(deviceNetLogWindow);
            }

            menuFileNew.DropDownItems.Add(MenuItem("menu.file.new.DeviceNetIOTest", (s, e) =>
            {
                IOConnectionControl document = NewDeviceNetIOTest();
                AddDocument(document);
                Activate(document);
            }));
            documentKinds.Add(Tuple.Create(StripMnemonic(RM.GetString("menu.file.new.DeviceNetIOTest")), new[] { ".dio" }, (Func<IDocument>)NewDeviceNetIOTest));

            // The Edit menu's and tool bar's New Item and Delete Item add and delete connections
            // of an active I/O test.
            NewAndDeleteItem<IOConnectionControl>(d => d.OnNew, d => d.OnDelete);
        }

        private IOConnectionControl NewDeviceNetIOTest()
        {
            return new IOConnectionControl(InterfaceManager.GetActiveCanInterface()) { Text = StripMnemonic(RM.GetString("menu.file.new.DeviceNetIOTest")) };
        }
    }
}
