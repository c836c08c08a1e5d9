using System.Windows.Forms;

namespace ControlsBase
{
	/// <summary>
	/// A mouse click on a cell of an extended list view column: the row and the cell hit.
	/// </summary>
	public class ListViewColumnMouseEventArgs : MouseEventArgs
	{
		private ListViewItem item;
		private ListViewItem.ListViewSubItem subItem;

		public ListViewColumnMouseEventArgs(MouseEventArgs e, ListViewItem item, ListViewItem.ListViewSubItem subItem)
			: base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
			this.item = item;
			this.subItem = subItem;
		}

		public ListViewItem Item
		{
			get { return item; }
		}

		public ListViewItem.ListViewSubItem SubItem
		{
			get { return subItem; }
		}
	}
}
