using System.Collections;
using CanOpenProtocol;

namespace CanUserFilter
{
  /// <summary>
  /// Interface to a user filter for CANopen.
  /// </summary>
  public interface IFilterCanOpen : IUserFilter
  {
    /// <summary>
    /// The filter method.
    /// Return true if the data is to be filtered out.
    /// </summary>
    bool Filter(CanOpenInfo info, int cobid, byte[] data, Hashtable userData);
  }
}
