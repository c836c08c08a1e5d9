// Windows Forms under Mono and the program's singletons (Settings, CommonWindows, the interface
// manager) are shared by all tests: they run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
