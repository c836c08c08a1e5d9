using CanComm;

namespace SysaTix.LogWindow
{
  /// <summary>
  /// Supplies a read-only copy of the current log for saving.
  /// Check CanProvideSnapshot before calling GetLogSnapshot.
  /// </summary>
  public interface ILogSnapshotProvider
  {
    bool CanProvideSnapshot { get; }

    IReadonlyCanLog GetLogSnapshot();
  }
}
