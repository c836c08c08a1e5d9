/*
 * Lets a user filter receive the active CAN interface it works with.
 */
using CanComm;

namespace CanUserFilter {
	public interface INeedCanInterface {
    void SetCanInterface(ActiveCanInterface _interface);
	}
}
