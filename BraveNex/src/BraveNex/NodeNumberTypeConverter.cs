using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace BraveNex
{
	/// <summary>
	/// Converter for node numbers kept as text: offers the Preceeding entries and then the numbers
	/// min to max as a list, and takes a listed entry or a decimal number in that range.
	/// </summary>
	public class NodeNumberTypeConverter : StringConverter
	{
		protected int min;
		protected int max;
		private string[] preceeding = new string[0];

		public NodeNumberTypeConverter(int min, int max)
		{
			this.min = min;
			this.max = max;
		}

		/// <summary>
		/// Entries listed before the numbers, e.g. an "Auto" choice.
		/// </summary>
		public string[] Preceeding
		{
			get { return preceeding; }
			set { preceeding = value == null ? new string[0] : value; }
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ArrayList values = new ArrayList(preceeding);
			for (int i = min; i <= max; i++)
				values.Add(i.ToString());
			return new StandardValuesCollection(values);
		}

		/// <summary>
		/// Text that is neither a Preceeding entry nor a number from min to max is refused with an
		/// exception, so the grid keeps the old value.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				text = text.Trim();
				if (Array.IndexOf(preceeding, text) != -1)
					return text;
				int number = int.Parse(text, CultureInfo.InvariantCulture);
				if (number < min || number > max)
					throw new ArgumentOutOfRangeException("value", number, string.Format("{0} .. {1}", min, max));
				return number.ToString();
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
