using System;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsBase
{
	/// <summary>
	/// A column of a list view whose cells are drawn as buttons and raise Click. Added to a
	/// ListViewExtender.
	/// </summary>
	public class ListViewButtonColumn
	{
		private int columnIndex;
		private bool onlyWithText;
		private bool fixedWidth;

		public event EventHandler<ListViewColumnMouseEventArgs> Click;

		/// <param name="columnIndex">Index of the column in the list view.</param>
		/// <param name="onlyWithText">True: only cells that hold a text are buttons; false: every row's cell is.</param>
		public ListViewButtonColumn(int columnIndex, bool onlyWithText)
		{
			this.columnIndex = columnIndex;
			this.onlyWithText = onlyWithText;
		}

		public int ColumnIndex
		{
			get { return columnIndex; }
		}

		/// <summary>
		/// True keeps the user from changing the column's width.
		/// </summary>
		public bool FixedWidth
		{
			get { return fixedWidth; }
			set { fixedWidth = value; }
		}

		/// <summary>
		/// Whether the cell of item is a button.
		/// </summary>
		internal bool HasButton(ListViewItem item)
		{
			if (!onlyWithText)
				return true;
			return columnIndex < item.SubItems.Count && !string.IsNullOrEmpty(item.SubItems[columnIndex].Text);
		}

		internal void Draw(DrawListViewSubItemEventArgs e)
		{
			Rectangle r = e.Bounds;
			r.Inflate(-1, -1);
			ControlPaint.DrawButton(e.Graphics, r, ButtonState.Normal);
			TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, r, SystemColors.ControlText,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}

		internal void OnClick(object sender, ListViewColumnMouseEventArgs e)
		{
			if (Click != null)
				Click(sender, e);
		}
	}
}
