using System;
using ControlsBase;
using Eds.CODB;
using SysaTix.ObjDir;

namespace SysaTix
{
    /// <summary>
    /// CANopen EDS/DCF documents: the object directory window for File New (a new EDS gets the
    /// mandatory objects of the device profile's object database), Open, Save and Save As; its EDS
    /// menu (device profile, check, output files, SDO configuration) is the document's own
    /// (IExtendMenu).
    /// </summary>
    public partial class MainFrame
    {
        partial void JoinObjectDirectory()
        {
            documentKinds.Add(Tuple.Create(RM.GetString("fileDlg.eds"), new[] { ".eds", ".edd", ".dcf" }, (Func<IDocument>)(() => CreateObjDirWindow())));
            menuFileNew.DropDownItems.Add(MenuItem("menu.file.new.ElectornicDataSheet", OnFileNewObjectDirectory, "NewFile"));
            // The Edit menu's and tool bar's New Item and Delete Item add and delete objects and
            // subindexes of an active EDS.
            NewAndDeleteItem<ObjDirWindow>(w => w.OnNew, w => w.OnDelete);
        }

        /// <summary>
        /// An object directory window editing with the common property editor, reporting to the
        /// message window and reaching nodes through the active interface; PDO entries go to the
        /// curve window when there is one.
        /// </summary>
        private ObjDirWindow CreateObjDirWindow()
        {
            ObjDirWindow window = new ObjDirWindow(CommonWindows.Instance.PropertyEditor, CommonWindows.Instance.MessageWindow, InterfaceManager.GetActiveCanInterface(), curveWindow);
            window.Text = StripMnemonic(RM.GetString("menu.file.new.ElectornicDataSheet"));
            return window;
        }

        /// <summary>
        /// A new EDS on the default device profile, holding the profile's mandatory objects.
        /// </summary>
        private void OnFileNewObjectDirectory(object sender, EventArgs e)
        {
            ObjDirWindow window = CreateObjDirWindow();
            window.SetCODB(new Codb(CommonWindows.Instance.MessageWindow, new DeviceProfiles().profiles[0]));
            AddDocument(window);
            Activate(window);
            window.InitNew();
        }
    }
}
