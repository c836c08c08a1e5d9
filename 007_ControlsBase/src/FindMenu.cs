using System.Windows.Forms;

namespace ControlsBase
{
    public class FindMenu
    {
        public static ToolStripMenuItem Tag(ToolStripItemCollection menuItems, string tag)
        {
            // Every entry is cast to ToolStripMenuItem, so a separator or other item type in the
            // collection throws.
            foreach(ToolStripMenuItem item in menuItems)
                if ((string)item.Tag == tag)
                    return item;
            // Null when no item's Tag equals the given string.
            return null;
        }
    }
}
