/*
 * Contract for user-written filters that judge decoded DeviceNet packages, given shared user data.
 */
using System.Collections;

namespace CanUserFilter
{
	public interface IFilterDeviceNet : IUserFilter
	{
		bool Filter(DeviceNetInfo info, int cobid, byte[] data, Hashtable userData);
	}
}
