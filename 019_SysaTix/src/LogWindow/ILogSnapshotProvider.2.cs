using CanComm;

namespace SysaTix.LogWindow
{
	/// <summary>
	/// Check CanProvideSnapshot before calling GetLogSnapshot.
	/// </summary>
	public partial interface ILogSnapshotProvider
	{
		bool CanProvideSnapshot { get; }
		IReadonlyCanLog GetLogSnapshot();
	}
}
