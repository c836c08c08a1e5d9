/*
 * Builds Windows Forms image lists of 16x16 and 32x32 icons from bitmaps embedded in the assembly
 * that defines BaseForm. Each public method creates a fresh ImageList, returns it to the caller
 * and fills it through LoadImage, one call per key. Both lists use the same 33 keys, so a caller
 * can switch size and look images up by the same names. Several 32x32 keys share the file
 * empty.png. An image whose resource is missing, or whose size differs from the list's, is skipped
 * without error, and its key is then absent.
 */
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace SelveRel.Visuals
{
    internal sealed class ImageLoader
    {
        /// <summary>
        /// Resolved once, when the class is first used; every resource lookup goes to this
        /// assembly.
        /// </summary>
        private static Assembly assembly = Assembly.GetAssembly(typeof(BaseForm));

        /// <summary>
        /// The private constructor keeps the class from being instantiated; all members are static.
        /// </summary>
        private ImageLoader()
        {
        }

        public static ImageList Get16x16ImageList()
        {
            // Depth32Bit keeps the alpha channel of the PNGs. The caller owns the returned list.
            ImageList il = new ImageList() { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit, TransparentColor = Color.Transparent };

            // Images are added in this order, so indices shift when an earlier image is skipped;
            // look images up by key rather than by index.
            LoadImage(il, 16, "Refresh", "icon_refresh.png");
            LoadImage(il, 16, "Undo", "112_ArrowReturnLeft_Blue_16x16_72.png");
            LoadImage(il, 16, "Redo", "112_ArrowReturnRight_Blue_16x16_72.png");
            LoadImage(il, 16, "NewFile", "icon_new.png");
            LoadImage(il, 16, "Folder", "icon_folder.png");
            LoadImage(il, 16, "OpenFile", "icon_openFile.png");
            LoadImage(il, 16, "OpenFolder", "icon_openfolder.png");
            LoadImage(il, 16, "Copy", "copy.png");
            LoadImage(il, 16, "Save", "icon_save.png");
            LoadImage(il, 16, "Delete", "icon-trashcan.png");
            LoadImage(il, 16, "Calendar", "icon_calendar.png");
            LoadImage(il, 16, "ClipboardRed", "icon_clipboard_red.png");
            LoadImage(il, 16, "ClipboardGreen", "icon_clipboard_green.png");
            LoadImage(il, 16, "Database", "icon_database.png");
            LoadImage(il, 16, "Print", "PrintHS.png");
            LoadImage(il, 16, "PrintPreview", "007_PrintView_16x16_72.png");
            LoadImage(il, 16, "Stop", "icon_stop_small.png");
            LoadImage(il, 16, "Upload", "icon_upload.png");
            LoadImage(il, 16, "Function", "icon_function.png");
            LoadImage(il, 16, "Resource", "icon_resource.png");
            LoadImage(il, 16, "Settings", "icon_gear.png");
            LoadImage(il, 16, "Letter", "icon_letter.png");
            LoadImage(il, 16, "Keys", "icon_keys.png");
            LoadImage(il, 16, "Compile", "icon-compile.png");
            LoadImage(il, 16, "Properties", "Properties.png");
            LoadImage(il, 16, "User", "user.png");
            LoadImage(il, 16, "Group", "group.png");
            LoadImage(il, 16, "ListView", "icon_listView.png");
            LoadImage(il, 16, "SheetLeft", "Log_Arrow_left.png");
            LoadImage(il, 16, "SheetRight", "Log_Arrow_right.png");
            LoadImage(il, 16, "XLS" , "icon_xls.png");
            LoadImage(il, 16, "ArrowDownBlue", "112_DownArrowShort_Blue_16x16_72.png");
            LoadImage(il, 16, "ArrowUpBlue", "112_UpArrowLong_Blue_16x16_72.png");
            return il;
        }

        public static ImageList Get32x32ImageList()
        {
            ImageList il = new ImageList() { ImageSize = new Size(32, 32), ColorDepth = ColorDepth.Depth32Bit, TransparentColor = Color.Transparent };

            // Keys match the 16x16 list one for one. Entries pointing at empty.png each add their
            // own copy under their own key, if that resource exists at 32x32.
            LoadImage(il, 32, "Refresh", "112_RefreshArrow_Blue_32x32.png");
            LoadImage(il, 32, "Undo", "112_ArrowReturnLeft_Blue_32x32_72.png");
            LoadImage(il, 32, "Redo", "112_ArrowReturnRight_Blue_32x32_72.png");
            LoadImage(il, 32, "NewFile", "NewDocument_32x32.png");
            LoadImage(il, 32, "Folder", "Folder_32x32.png");
            LoadImage(il, 32, "OpenFile", "empty.png");
            LoadImage(il, 32, "OpenFolder", "folder_open.png");
            LoadImage(il, 32, "Copy", "Copy.png");
            LoadImage(il, 32, "Save", "save.png");
            LoadImage(il, 32, "Delete", "trashcan.png");
            LoadImage(il, 32, "Calendar", "Calendar-BusinessMonthView_32.png");
            LoadImage(il, 32, "ClipboardRed", "clipboardRed.png");
            LoadImage(il, 32, "ClipboardGreen", "clipboardGreen.png");
            LoadImage(il, 32, "Database", "database.png");
            LoadImage(il, 32, "Print", "Icon-printer.png");
            LoadImage(il, 32, "PrintPreview", "007_PrintView_32x32_72.png");
            LoadImage(il, 32, "Stop", "empty.png");
            LoadImage(il, 32, "Upload", "112_RightArrowLong_Blue_32x32_72.png");
            LoadImage(il, 32, "Function", "empty.png");
            LoadImage(il, 32, "Resource", "empty.png");
            LoadImage(il, 32, "Settings", "gears.png");
            LoadImage(il, 32, "Letter", "Mail-icon.png");
            LoadImage(il, 32, "Keys", "157_GetPermission_32x32_72.png");
            LoadImage(il, 32, "Compile", "empty.png");
            LoadImage(il, 32, "Properties", "empty.png");
            LoadImage(il, 32, "User", "empty.png");
            LoadImage(il, 32, "Group", "group.png");
            LoadImage(il, 32, "ListView", "empty.png");
            LoadImage(il, 32, "SheetLeft", "empty.png");
            LoadImage(il, 32, "SheetRight", "empty.png");
            LoadImage(il, 32, "XLS", "icon_xls.png");
            LoadImage(il, 32, "ArrowDownBlue", "112_DownArrowShort_Blue_32x32_72.png");
            LoadImage(il, 32, "ArrowUpBlue", "112_UpArrowShort_Blue_32x32_72.png");
            return il;
        }


        /// <summary>
        /// Example: size 16 and "copy.png" give "SelveRel.Visuals.Resources._16.copy.png". The file
        /// name must match the embedded resource name.
        /// </summary>
        private static void LoadImage(ImageList list, int widthAndHeight, string key, string fileName)
        {
            Bitmap img = null;
            // Manifest resource names are case-sensitive, so the file name must match the embedded
            // name exactly.
            string resourceKey = "SelveRel.Visuals.Resources._" + widthAndHeight.ToString() + "." + fileName;
            using (Stream resourceStream = assembly.GetManifestResourceStream(resourceKey))
            {
                // GetManifestResourceStream returns null for an unknown name, which leaves img
                // null and the key unadded.
                if (resourceStream != null)
                    img = new Bitmap(resourceStream);
            }

            // Checks both dimensions against the requested size, so a 32x32 bitmap requested for
            // the 16x16 list is dropped rather than scaled.
            if (img != null && img.Height == widthAndHeight && img.Width == widthAndHeight)
                list.Images.Add(key, img);
        }
    }
}
