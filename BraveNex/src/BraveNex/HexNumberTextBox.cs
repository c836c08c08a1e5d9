namespace BraveNex
{
	/// <summary>
	/// Hex number box whose InputType limits the number of hex digits to the integer's width.
	/// </summary>
	public class HexNumberTextBox : SelveRel.Visuals.HexNumberTextBox
	{
		private NumberInputType inputType = NumberInputType.Int32;

		public HexNumberTextBox()
		{
			InputType = NumberInputType.Int32;
		}

		public NumberInputType InputType
		{
			get { return inputType; }
			set
			{
				inputType = value;
				// Int32: 32 bits are 8 hex digits.
				MaxLength = 8;
				MinMaxLengthEnabled = true;
			}
		}
	}
}
