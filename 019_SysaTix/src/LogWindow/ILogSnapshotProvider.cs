namespace SysaTix.LogWindow
{
  /// <summary>
  /// Supplies a read-only copy of the current log for saving.
  /// </summary>
  public interface ILogSnapshotProvider
  {
    bool CanProvideSnapshot { get; }

    CanComm.IReadonlyCanLog GetLogSnapshot();
  }
}
