/*
 * User filter that decides on a set of CAN status values.
 */
using CanComm;

namespace CanUserFilter {
  public interface IFilterBusStatus : IUserFilter {
    bool FilterBusStatus(CanStatus[] status);
  }
}
