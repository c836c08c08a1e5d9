using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace EvraRel
{
	/// <summary>
	/// A text column for numbers. A cell accepts only text that parses as a number, an empty text
	/// only with AllowEmpty, and with MinMaxEnabled only values from MinValue to MaxValue; other
	/// input is refused through the grid's DataError event.
	/// </summary>
	public class DataGridViewNumericTextBoxColumn : DataGridViewTextBoxColumn
	{
		public DataGridViewNumericTextBoxColumn()
		{
			CellTemplate = new DataGridViewNumericTextBoxCell();
		}

		[DefaultValue(false)]
		public bool AllowEmpty { get; set; }

		public double MinValue { get; set; }

		public double MaxValue { get; set; }

		[DefaultValue(false)]
		public bool MinMaxEnabled { get; set; }

		public override object Clone()
		{
			var column = (DataGridViewNumericTextBoxColumn)base.Clone();
			column.AllowEmpty = AllowEmpty;
			column.MinValue = MinValue;
			column.MaxValue = MaxValue;
			column.MinMaxEnabled = MinMaxEnabled;
			return column;
		}
	}

	/// <summary>
	/// Checks the entered text against the rules of its DataGridViewNumericTextBoxColumn.
	/// </summary>
	public class DataGridViewNumericTextBoxCell : DataGridViewTextBoxCell
	{
		public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
			TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
		{
			var column = OwningColumn as DataGridViewNumericTextBoxColumn;
			var text = formattedValue as string;

			if (column != null)
			{
				if (string.IsNullOrEmpty(text))
				{
					if (!column.AllowEmpty)
					{
						throw new FormatException("a value is required");
					}
				}
				else
				{
					double number;
					if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
					{
						throw new FormatException(text + " is not a number");
					}

					if (column.MinMaxEnabled && (number < column.MinValue || number > column.MaxValue))
					{
						throw new FormatException(text + " is out of range");
					}
				}
			}

			return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
		}
	}
}
