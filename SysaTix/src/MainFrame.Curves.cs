using System;
using System.Windows.Forms;
using CanComm;
using ControlsBase;
using SysaTix.LogWindow;
using WeifenLuo.WinFormsUI.Docking;

namespace SysaTix
{
    /// <summary>
    /// Curves: the curve window as a tool window fed by the log manager, the CAN log window's
    /// "add to curve" and the curve window's options page; its channels are kept in channels.xml.
    /// </summary>
    public partial class MainFrame
    {
        private CurveWindow curveWindow;
        private DockContainer curveContainer;

        partial void JoinCurves()
        {
            curveWindow = new CurveWindow();
            curveWindow.PropertyEditor = CommonWindows.Instance.PropertyEditor;
            curveContainer = AddToolWindow("menu.view.CurveWindow", curveWindow, DockState.DockBottom);

            // Live frames and the frames of a browsed log file come through the log manager.
            if (logManager != null)
                logManager.Add(curveWindow);
            if (canLogWindow != null)
                canLogWindow.AddPackageToCurve += CanLogWindow_AddPackageToCurve;

            optionPages.Add(() => Tuple.Create(RM.GetString("options.curveWindow"), (ApplicationSettings.Options.IOptionsDlgPanel)new Options.CurveWindowPanel()));

            // The channels go to channels.xml when the window goes with the main window.
            FormClosed += (s, e) =>
            {
                logManager?.Remove(curveWindow);
                curveWindow.Dispose();
            };
        }

        /// <summary>
        /// "Add to curve" of the CAN log window: a channel on the frame's COB-ID, shown in the curve
        /// window. The log window raises it from a worker thread; the windows change on their own.
        /// </summary>
        private void CanLogWindow_AddPackageToCurve(object sender, CanPackageEventArgs e)
        {
            curveWindow.BeginInvoke((MethodInvoker)delegate
            {
                curveWindow.CreateChannel(e.Package);
                ShowToolWindow(curveContainer, DockState.DockBottom);
            });
        }
    }
}
