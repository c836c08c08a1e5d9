using System;
using System.Collections;
using System.Threading;

namespace ControlsBase
{
	/// <summary>
	/// EventGenericList for untyped elements: producers add, one consumer takes everything added
	/// so far with Wait. Every access locks on the instance.
	/// </summary>
	public class EventArrayList : IDisposable
	{
		bool force = false;
		ArrayList list = new ArrayList();
		AutoResetEvent listEvent = new AutoResetEvent(false);

		public void Add(object obj)
		{
			lock (this)
			{
				list.Add(obj);
				listEvent.Set();
			}
		}

		public void AddRange(ICollection c)
		{
			lock (this)
			{
				list.AddRange(c);
				listEvent.Set();
			}
		}

		/// <summary>
		/// Wakes Wait even when nothing was added.
		/// </summary>
		public void Force()
		{
			lock (this)
			{
				force = true;
				listEvent.Set();
			}
		}

		/// <summary>
		/// Blocks until elements were added (or Force was called) and returns them all; later
		/// Adds go to a fresh list.
		/// </summary>
		public ArrayList Wait()
		{
			while (true)
			{
				listEvent.WaitOne();
				lock (this)
				{
					listEvent.Reset();
					if (list.Count > 0 || force)
					{
						force = false;
						ArrayList answer = list;
						list = new ArrayList();
						return answer;
					}
				}
			}
		}

		public void Clear()
		{
			lock (this)
			{
				list.Clear();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				listEvent.Dispose();
		}
	}
}
