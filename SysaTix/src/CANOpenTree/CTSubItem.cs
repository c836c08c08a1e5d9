/*
 * Subitem type for the extra columns of command and symbol rows.
 */
using System.Windows.Forms;


namespace SysaTix.CANOpenTree
{
  #region CTSubItem Subclass
  public class CTSubItem : ListViewItem.ListViewSubItem, ICTSubItem
  {
    public CTSubItem()
    {
    }
  }
  #endregion
}
