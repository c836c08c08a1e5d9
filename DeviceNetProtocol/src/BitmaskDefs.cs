namespace DeviceNetProtocol
{
	/// <summary>
	/// Bit masks of the fields of an explicit message body (byte 0 is the top byte of the mask).
	/// </summary>
	public class BitmaskDefs
	{
		public const ulong Response = 0x8000000000000000UL;
		public const ulong ServiceCode = 0x7F00000000000000UL;
		public const ulong ClassID = 0x00FF000000000000UL;
		public const ulong InstanceID = 0x0000FF0000000000UL;
		public const ulong CompleteMask = 0xFFFFFFFFFFFFFFFFUL;
	}
}
