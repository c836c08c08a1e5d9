using System;
using System.Reflection;

// Windows Forms under Mono and the program's singletons (Settings, CommonWindows, the interface
// manager) are shared by all tests: they run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SysaTix.Tests
{
    internal static class TestSettings
    {
        /// <summary>
        /// The program's Main hooks its curve error handler before any window exists; the tests
        /// hook the same handler (without it the curve shows a message box that stops the run).
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            MethodInfo handler = typeof(MainFrame).Assembly.GetType("SysaTix.SysaTix").GetMethod("Log_SetError", BindingFlags.NonPublic | BindingFlags.Static);
            Curve.Log.SetError += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), handler);
        }
    }
}
