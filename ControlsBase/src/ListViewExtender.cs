/*
 * Makes a list view owner-drawn and hands drawing, clicks and width changes of registered columns
 * to their ListViewButtonColumn objects. Headers keep their default drawing, and in details view
 * each cell is drawn in DrawSubItem: a button if its column is registered and HasButton agrees,
 * the default look otherwise. A click is hit-tested to a row and cell, the cell's position in the
 * row gives the column index, and that column raises Click.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ControlsBase
{
	/// <summary>
	/// Gives a details list view button columns: the extender draws their cells as buttons and
	/// hands clicks on them to the column's Click. The other cells are drawn as usual.
	/// </summary>
	public class ListViewExtender
	{
		private ListView listView;
		/// <summary>
		/// Searched in order by ColumnIndex, so if two columns share an index, the first one added
		/// wins.
		/// </summary>
		private List<ListViewButtonColumn> columns = new List<ListViewButtonColumn>();

		public ListViewExtender(ListView listView)
		{
			this.listView = listView;
			listView.OwnerDraw = true;
			listView.DrawColumnHeader += listView_DrawColumnHeader;
			listView.DrawItem += listView_DrawItem;
			listView.DrawSubItem += listView_DrawSubItem;
			listView.MouseClick += listView_MouseClick;
			listView.ColumnWidthChanging += listView_ColumnWidthChanging;
		}

		public void AddColumn(ListViewButtonColumn column)
		{
			columns.Add(column);
			// Repaints so rows already shown get the new buttons.
			listView.Invalidate();
		}

		private ListViewButtonColumn GetColumn(int columnIndex)
		{
			foreach (ListViewButtonColumn column in columns)
				if (column.ColumnIndex == columnIndex)
					return column;
			return null;
		}

		private void listView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
		}

		private void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			// In details view the cells are drawn one by one in DrawSubItem.
			e.DrawDefault = listView.View != View.Details;
		}

		private void listView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			ListViewButtonColumn column = GetColumn(e.ColumnIndex);
			if (column == null || !column.HasButton(e.Item))
			{
				e.DrawDefault = true;
				return;
			}
			column.Draw(e);
		}

		private void listView_MouseClick(object sender, MouseEventArgs e)
		{
			ListViewHitTestInfo hit = listView.HitTest(e.Location);
			if (hit.Item == null || hit.SubItem == null)
				return;
			// The first sub-item is column 0, so a cell's index in SubItems is its column index.
			int columnIndex = hit.Item.SubItems.IndexOf(hit.SubItem);
			ListViewButtonColumn column = GetColumn(columnIndex);
			if (column == null || !column.HasButton(hit.Item))
				return;
			column.OnClick(listView, new ListViewColumnMouseEventArgs(e, hit.Item, hit.SubItem));
		}

		private void listView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			ListViewButtonColumn column = GetColumn(e.ColumnIndex);
			if (column != null && column.FixedWidth)
			{
				// Setting NewWidth back to the current width, as well as cancelling, keeps a fixed
				// column at its width while the user drags.
				e.NewWidth = listView.Columns[e.ColumnIndex].Width;
				e.Cancel = true;
			}
		}
	}
}
