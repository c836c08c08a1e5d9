using System;

namespace CanAccess
{
	/// <summary>
	/// Thrown when a node does not accept the start of an SDO block transfer; the caller may then
	/// fall back to an expedited or segmented transfer.
	/// </summary>
	public class BlockTransferInitFailedException : Exception
	{
	}
}
