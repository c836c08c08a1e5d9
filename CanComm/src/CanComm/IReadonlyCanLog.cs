/*
 * Read access to a log: its size and a run of packages from a start index.
 */
using System;

namespace CanComm {
  public interface IReadonlyCanLog : IDisposable {
		uint Count { get; }
    ICanPackage[] Get(uint start, int count);
  }
}
