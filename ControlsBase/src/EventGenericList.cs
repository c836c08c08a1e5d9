/*
 * Collects items from producer threads and hands the whole accumulated batch to a consumer that
 * blocks in Wait. Add, AddRange and Force work under a lock on the instance and signal an
 * auto-reset event. Wait blocks on that event, then under the same lock swaps the filled list for
 * a fresh one and returns the old list. Dispose releases the event, after which any Set or WaitOne
 * on it would fail.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web.UI.WebControls;
using System.Threading;
using System.Windows.Forms;


namespace ControlsBase
{
    public class EventGenericList<T> : IDisposable
    {
        public void Add(T obj)
        {
            lock (this)
            {
                list.Add(obj);
                listEvent.Set();
            }
        }

        public void AddRange( IEnumerable<T> c)
        {
            lock (this)
            {
                list.AddRange(c);
                listEvent.Set();
            }
        }

        public void AddRange(T[] items)
        {
            lock (this)
            {
                list.AddRange(items);
                listEvent.Set();
            }
        }

        /// <summary>
        /// Force an event on the Wait()
        /// </summary>
        public void Force()
        {
            lock (this)
            {
                // Lets Wait return even when nothing has been added, so the returned list may be
                // empty.
                force = true;
                listEvent.Set();
            }

        }

        bool force = false;
        List<T> list = new List<T>();
        AutoResetEvent listEvent = new AutoResetEvent(false);

        /// <summary>
        /// Wait until at least one element is added and than return alle list with all elements
        /// </summary>
        /// <returns></returns>
        public List<T> Wait()
        {
            List<T> newList = new List<T>();

            // The loop handles wakeups that find nothing to take, such as after Clear empties the
            // list between a Set and this check; the thread then waits again.
            while(true)
            {
                listEvent.WaitOne();
                lock (this)
                {
                    listEvent.Reset();
                    if (list.Count > 0 || force)
                    {
                        // The caller receives the list itself, not a copy, and producers continue
                        // into the new empty list, so the returned list is no longer touched here.
                        List<T> answer = list;
                        list = newList;

                        return answer;
                    }
                }
            }
        }

        public void Clear()
        {
            lock(this)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Final disposal of resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // dispose any managed resources here
                listEvent.Dispose();
            }
        }

    }

}
