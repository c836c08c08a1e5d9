/*
 * Aborts registered worker threads when a Windows Forms thread exits. Each wrapper registers
 * itself with a singleton manager, which subscribes to Application.ThreadExit and aborts every
 * registered wrapper, newest first. Calling Exited or Dispose unregisters the wrapper, so its
 * thread is no longer aborted. The exited flag makes unregistering happen once.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace CanAccess
{
	public class ThreadAbortOnExit : IDisposable
	{
		Thread thread;
		bool exited = false;
		bool disposed = false;

		class ThreadAbortOnExitManager
		{
			public static ThreadAbortOnExitManager Instance
			{
				get { return instance; }
			}
			static ThreadAbortOnExitManager instance = new ThreadAbortOnExitManager();

			System.Collections.ArrayList threads =
				new System.Collections.ArrayList();

			private ThreadAbortOnExitManager ()
			{
				Application.ThreadExit +=
					new EventHandler(Application_ThreadExit);
			}

			public void Attach(ThreadAbortOnExit thread)
			{
				threads.Add(thread);
            }

			public void Detach(ThreadAbortOnExit thread)
			{
				try
				{
					threads.Remove(thread);
				}
				catch (Exception exc)
				{
					log4net.LogManager.GetLogger(GetType()).Fatal("thread.Remove", exc);
				}
			}

			private void Application_ThreadExit(object sender, EventArgs e)
			{
				// Runs backwards because each Abort calls Exited, which removes that entry. The
				// indexes below i therefore stay valid.
				for (int i = threads.Count - 1; i >= 0; i--)
					 ((ThreadAbortOnExit)threads[i]).Abort();
			}
		}

		public ThreadAbortOnExit(Thread thread)
		{
			this.thread = thread;
			ThreadAbortOnExitManager.Instance.Attach(this);
		}

		public void Abort()
		{
			lock (this)
			{
				Exited();
			}
			// Called outside the lock, after the wrapper has already unregistered.
			thread.Abort();
		}

		public void Exited()
		{
			lock (this)
			{
				if (exited)
					return;

				exited = true;
				ThreadAbortOnExitManager.Instance.Detach(this);
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				Dispose(true);
				disposed = true;
			}
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Exited();
			}
		}
	}
}
