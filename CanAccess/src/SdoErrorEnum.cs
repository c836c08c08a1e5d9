namespace CanAccess
{
	/// <summary>
	/// Abort codes sent in an SDO abort frame (bytes 4 to 7, little-endian).
	/// </summary>
	public enum SdoErrorEnum : uint
	{
		/// <summary>General error.</summary>
		GeneralError = 0x08000000
	}
}
