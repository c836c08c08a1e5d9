namespace BraveNex
{
	/// <summary>
	/// Kind of integer a HexNumberTextBox takes.
	/// </summary>
	public enum NumberInputType
	{
		/// <summary>
		/// At most 8 hex digits, the width of a 32-bit integer.
		/// </summary>
		Int32
	}
}
