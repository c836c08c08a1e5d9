using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvraRel
{
	/// <summary>
	/// A grid column showing an integer percentage (0 to 100) as a progress bar with its value.
	/// </summary>
	public class DataGridViewProgressColumn : DataGridViewColumn
	{
		public DataGridViewProgressColumn()
			: base(new DataGridViewProgressCell())
		{
		}
	}

	/// <summary>
	/// Paints its value as a bar over the cell's width; values outside 0..100 are clamped.
	/// </summary>
	public class DataGridViewProgressCell : DataGridViewTextBoxCell
	{
		public override Type ValueType
		{
			get { return typeof(int); }
		}

		public override object DefaultNewRowValue
		{
			get { return 0; }
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
			DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
			DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, string.Empty, errorText, cellStyle,
				advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

			int percent = 0;
			if (value is int)
			{
				percent = Math.Max(0, Math.Min(100, (int)value));
			}

			var bar = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, Math.Max(0, (cellBounds.Width - 5) * percent / 100), cellBounds.Height - 5);
			if (bar.Width > 0 && bar.Height > 0)
			{
				graphics.FillRectangle(Brushes.LimeGreen, bar);
			}

			TextRenderer.DrawText(graphics, percent + " %", cellStyle.Font, cellBounds, cellStyle.ForeColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
