using System.Windows.Forms;
using ControlsBase;
using DeviceNetEdsEditor;

namespace SysaTix
{
    /// <summary>
    /// DeviceNet EDS: File New of the EDS editor and the EDS configuration (both on a vendor's
    /// files in the EDS pool) and the EDS text editor the message window opens at an error.
    /// </summary>
    public partial class MainFrame
    {
        partial void JoinDeviceNetEds()
        {
            menuFileNew.DropDownItems.Add(MenuItem("menu.file.new.DeviceNetEdsEditor", (s, e) => NewDeviceNetEds(false)));
            menuFileNew.DropDownItems.Add(MenuItem("menu.file.new.DeviceNetEdsConfiguration", (s, e) => NewDeviceNetEds(true)));
        }

        /// <summary>
        /// Asks for the vendor, then opens its pool files in an EDS window.
        /// </summary>
        private void NewDeviceNetEds(bool configuration)
        {
            using (SelectVendorDlg dialog = new SelectVendorDlg())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                EdsWindow window = new EdsWindow(dialog.VendorID, configuration);
                AddDocument(window);
                Activate(window);
            }
        }

        /// <summary>
        /// The open document of the file, or the file opened in the DeviceNet EDS text editor;
        /// null when it can't be read.
        /// </summary>
        public IDocument OpenDeviceNetEdsText(string file)
        {
            IDocument document = GetDocument(file);
            if (document == null)
            {
                DeviceNetEdsTextEditor.EditControl editor = new DeviceNetEdsTextEditor.EditControl();
                if (!editor.Load(file))
                {
                    editor.Dispose();
                    return null;
                }
                document = editor;
                AddDocument(document);
            }
            Activate(document);
            return document;
        }
    }
}
