using System.Windows.Forms;

namespace SelveRel.Visuals
{
    /// <summary>
    /// Common base of the user controls.
    /// </summary>
    public class BaseUserControl : UserControl
    {
    }
}
