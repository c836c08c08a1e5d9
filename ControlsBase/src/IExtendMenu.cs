/*
 * Lets a component name and fill its own tool-strip menu entry.
 */
using System.Windows.Forms;

namespace ControlsBase
{
	public interface IExtendMenu
	{
        string GetVersatileMenuText();
        void ExtendVersatileMenu(ToolStripMenuItem item);
    }
}
