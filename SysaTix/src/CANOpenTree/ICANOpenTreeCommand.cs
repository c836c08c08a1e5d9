/*
 * Read-only access to a selected CAN command and a selected CAN folder.
 */
namespace SysaTix.CANOpenTree
{
	public interface ICANOpenTreeCommand
	{
		CANCommand SelectCommand { get; }
		CANFolder SelectFolder { get; }
	}
}
