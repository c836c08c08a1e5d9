namespace SysaTix.CANOpenTree
{
	/// <summary>
	/// Marks the sub-items (columns) of the command tree's rows.
	/// </summary>
	public interface ICTSubItem
	{
	}
}
