/*
 * Lets an interface announce changes of its CAN status through an event.
 */
namespace CanComm
{
	public interface ICanInterfaceProvideStatusChange
	{
		event Can.Delegates.CanStatusChanged CanStatusChanged;
	}
}
