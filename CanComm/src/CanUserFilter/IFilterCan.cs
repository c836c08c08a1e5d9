/*
 * User filter that decides on a frame from its COBID, data bytes and shared user data.
 */
using System.Collections;

namespace CanUserFilter {
	public interface IFilterCan : IUserFilter {
		bool Filter(int cobid, byte[] data, Hashtable userData);
	}
}
