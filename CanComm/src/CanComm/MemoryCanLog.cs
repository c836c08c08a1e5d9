/*
 * Keeps a bounded, in-memory log of CAN traffic and comments in arrival order, oldest first, and
 * drops the oldest entries when it fills. Each added entry gets a running ID from packageNo, and
 * the queue is changed only while packagesLocker is held. Instances are shared through reference
 * counting: the count starts at one, AddRef raises it and Dispose lowers it.
 */
using Can;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CanComm {
    public class MemoryCanLog : ICanLog, IReadonlyCanLog, IDisposable {
        private readonly Queue<ICanPackage> packages;
        private readonly int capacity;
        private readonly object packagesLocker = new object();
        private uint packageNo = 0;

        public uint Count => (uint)packages.Count;

        private int referenceCount = 1;

        public MemoryCanLog(int capacity) {
            this.capacity = capacity;
            packages = new Queue<ICanPackage>(capacity);
        }

        /// <summary>
        /// Paging read where start is a zero-based offset: with 10 entries, start 8 and count 5
        /// return 2 entries, start 10 returns an empty array and start 11 returns null.
        /// </summary>
        public ICanPackage[] Get(uint start, int count) {
            lock (packagesLocker) {
                if (start > Count) {
                    return null;
                }

                return packages.Skip((int)start).Take(count).ToArray();
            }
        }

        public void Received(ICanIncoming[] packages) {
            if (packages == null || !packages.Any())
                return;

            lock (packagesLocker) {
                // Drops just enough old entries to fit the whole batch: with capacity 100, 98
                // stored and 5 arriving, 3 are dropped. A batch larger than the capacity empties
                // the queue and is still added in full.
                while (this.packages.Count > 0 && Count + packages.Length > capacity) {
                    this.packages.Dequeue();
                }

                foreach (ICanIncoming package in packages) {
                    ((CommBase.ICommPackage)package).ID = packageNo++;
                    this.packages.Enqueue((ICanPackage)package);
                }
            }
        }

        public void Sent(ICanOutgoing package) {
            Add(package);
        }

        public void Comment(TextCommentPacket package) {
            // Comments are discarded unless the application setting turns them on.
            if (!ApplicationSettings.Settings.Instance.ShowCommentsInCanLog) {
                return;
            }
            Add(package);
        }

        private void Add(ICanPackage package) {
            if (package == null) {
                return;
            }

            lock (packagesLocker) {
                if (Count > capacity) {
                    packages.Dequeue();
                }
                package.ID = packageNo++;
                packages.Enqueue(package);
            }
        }

        /// <summary>
        /// The copy holds the same package objects, not copies of them.
        /// </summary>
        public MemoryCanLog Clone() {
            MemoryCanLog toReturn = new MemoryCanLog(capacity);

            lock (packagesLocker) {
                foreach (ICanPackage package in packages) {
                    toReturn.packages.Enqueue(package);
                }
            }

            return toReturn;
        }

        public void AddRef() {
            Interlocked.Increment(ref referenceCount);
        }

        public void Clear() {
            lock (packagesLocker) {
                packages.Clear();
            }
        }

        public void Dispose() {
            // Only the call that brings the count to zero runs Dispose(true).
            if (Interlocked.Decrement(ref referenceCount) == 0) {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing && referenceCount == 0) {
            }
        }
    }
}
