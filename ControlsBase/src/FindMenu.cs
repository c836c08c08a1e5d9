using System.Windows.Forms;

namespace ControlsBase
{
    public class FindMenu
    {
        public static ToolStripMenuItem Tag(ToolStripItemCollection menuItems, string tag)
        {
            // Entries that are not a ToolStripMenuItem, such as separators, are skipped.
            foreach(ToolStripItem entry in menuItems)
            {
                ToolStripMenuItem item = entry as ToolStripMenuItem;
                if (item != null && (string)item.Tag == tag)
                    return item;
            }
            // Null when no item's Tag equals the given string.
            return null;
        }
    }
}
