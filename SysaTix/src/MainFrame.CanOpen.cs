using System;
using ApplicationSettings;
using CanComm;
using WeifenLuo.WinFormsUI.Docking;

namespace SysaTix
{
    /// <summary>
    /// CANopen: the decoder of the active interface, the CANopen log window fed by the log manager,
    /// and the bus info window (bus scan, NMT commands to a node or to all, predefined and DCF
    /// values, vendor list update), whose devices are kept in the settings.
    /// </summary>
    public partial class MainFrame
    {
        private ProtcolWindow.CANopen.LogWindow canOpenLogWindow;
        private CanAccess.BusInfoControl busInfoControl;

        partial void JoinCanOpen()
        {
            SplashScreen.SetStatus(RM.GetString("splash.initCANopenAnalyser"));
            // vendor.xml and products.xml beside the program
            CanOpenProtocol.VendorDB.PathName = App.Dir;
            ActiveCanInterface activeCanInterface = InterfaceManager.GetActiveCanInterface();
            CanOpenProtocol.BusInfo busInfo = CanAccess.BusInfoManager.Instance.GetBusInfo(activeCanInterface.Active);
            if (!string.IsNullOrEmpty(Settings.Instance.BusInfoString))
                busInfo.Load(Settings.Instance.BusInfoString);
            // The analysis thread of the active interface decodes every frame with the devices of
            // the bus info (their SDO and PDO COB-IDs and mappings).
            activeCanInterface.Protocol = new CanOpenProtocol.CanOpenProtocol(busInfo);

            canOpenLogWindow = new ProtcolWindow.CANopen.LogWindow();
            AddToolWindow("menu.view.CanOpen", canOpenLogWindow, DockState.DockBottom);
            if (logManager != null)
                logManager.Add(canOpenLogWindow);

            busInfoControl = new CanAccess.BusInfoControl(this) { CanInterface = activeCanInterface };
            busInfoControl.BusInfo = busInfo;
            // A device edited in the property editor comes back in a copy of the bus, which then
            // is the bus of the decoder, the log manager, this window and the settings.
            busInfo.BusInfoChanged += (modified, original) =>
            {
                CanAccess.BusInfoManager.Instance.SetBusInfo(activeCanInterface.Active, modified);
                activeCanInterface.Protocol = new CanOpenProtocol.CanOpenProtocol(modified);
                busInfoControl.Select(modified, original);
            };
            AddToolWindow("menu.view.BusStatus", busInfoControl, DockState.DockLeft);

            FormClosed += (s, e) => Settings.Instance.BusInfoString = busInfoControl.BusInfo.Save();
        }
    }
}
