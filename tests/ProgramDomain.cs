using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SysaTix.Tests
{
    /// <summary>
    /// Runs SysaTix.exe's own Main in an application domain of its own, where the program is the
    /// entry assembly (the curve library accepts no other), and calls test code on the program's
    /// UI thread there. The test code is a static method of the test assembly; its arguments and
    /// result cross the domain boundary, so they are serializable values.
    /// </summary>
    public sealed class ProgramDomain : IDisposable
    {
        private readonly AppDomain domain;
        private readonly Thread thread;
        private readonly Remote remote;
        private Exception ended;

        public ProgramDomain(params string[] args)
        {
            string dir = Path.GetDirectoryName(typeof(MainFrame).Assembly.Location);
            domain = AppDomain.CreateDomain("SysaTix", null, new AppDomainSetup { ApplicationBase = dir });
            thread = new Thread(() =>
            {
                try
                {
                    domain.ExecuteAssembly(Path.Combine(dir, "SysaTix.exe"), args);
                }
                catch (Exception e)
                {
                    ended = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            remote = (Remote)domain.CreateInstanceAndUnwrap(typeof(Remote).Assembly.FullName, typeof(Remote).FullName);
            if (!remote.WaitForMainFrame(60000))
                throw new TimeoutException("SysaTix did not start: " + ended);
        }

        /// <summary>
        /// Calls type.method(args) on the program's UI thread and returns its result.
        /// </summary>
        public object Call(Type type, string method, params object[] args)
        {
            return remote.Call(type.AssemblyQualifiedName, method, args);
        }

        /// <summary>
        /// On the program's UI thread: hands the text of each message box shown while the returned
        /// timer runs to read and closes the box (Mono's MessageBoxForm keeps its text in msgbox_text).
        /// </summary>
        public static System.Windows.Forms.Timer CloseMessageBoxes(Action<string> read)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    read((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Closes the main window (File > Exit) and waits for the program to end.
        /// </summary>
        public void Dispose()
        {
            remote.Close();
            // A dialog left open (a save prompt at exit) is answered No; a program that still
            // doesn't end would stay beside the next one in this process: it is unloaded and the
            // test fails.
            for (int i = 0; i < 20 && !thread.Join(1000); i++)
                remote.AnswerDialogs();
            if (thread.IsAlive)
            {
                AppDomain.Unload(domain);
                throw new TimeoutException("SysaTix did not end");
            }
        }

        public class Remote : MarshalByRefObject
        {
            public bool WaitForMainFrame(int milliseconds)
            {
                for (int i = 0; i < milliseconds / 100; i++)
                {
                    // Started: the window is shown and its Load (documents, layout) has closed the splash.
                    // Mono runs Load inside the window's handle creation and only after it notes the
                    // UI thread, which InvokeRequired tells: before, Invoke runs on the calling thread.
                    MainFrame frame = MainFrame.instance;
                    if (frame != null && frame.IsHandleCreated && frame.Visible && frame.InvokeRequired
                        && typeof(SplashScreen).GetField("splash", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
                        return true;
                    Thread.Sleep(100);
                }
                return false;
            }

            public object Call(string typeName, string method, object[] args)
            {
                MethodInfo m = Type.GetType(typeName).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                object result = null;
                Exception error = null;
                MainFrame.instance.Invoke((MethodInvoker)delegate
                {
                    try
                    {
                        result = m.Invoke(null, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        error = e.InnerException;
                        while (error is TargetInvocationException && error.InnerException != null)
                            error = error.InnerException;
                    }
                });
                if (error != null)
                    throw new Exception(error.GetType().Name + ": " + error.Message + "\n" + error.StackTrace);
                return result;
            }

            public void Close()
            {
                MainFrame frame = MainFrame.instance;
                if (frame != null && !frame.IsDisposed)
                    frame.BeginInvoke((MethodInvoker)delegate
                    {
                        // The clipboard (Mono on X) stays this program's after it ended, and the
                        // next program's clipboard reads would wait for it forever: it is given up.
                        Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
                        if (x11 != null)
                        {
                            IntPtr display = (IntPtr)x11.GetField("DisplayHandle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                            foreach (string selection in new[] { "CLIPBOARD", "PRIMARY" })
                                XSetSelectionOwner(display, (IntPtr)x11.GetField(selection, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), IntPtr.Zero, IntPtr.Zero);
                        }
                        frame.Close();
                    });
            }

            [System.Runtime.InteropServices.DllImport("libX11")]
            private static extern int XSetSelectionOwner(IntPtr display, IntPtr selection, IntPtr owner, IntPtr time);

            public void AnswerDialogs()
            {
                MainFrame frame = MainFrame.instance;
                if (frame == null || frame.IsDisposed || !frame.IsHandleCreated)
                    return;
                try
                {
                    frame.BeginInvoke((MethodInvoker)delegate
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                            form.DialogResult = DialogResult.No;
                    });
                }
                catch (InvalidOperationException)
                {
                    // the window went in the meantime
                }
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
