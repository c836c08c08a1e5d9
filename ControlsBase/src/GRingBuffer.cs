using System;

namespace ControlsBase
{
    /// <summary>
    /// A generic implementation of a ringbuffer.
    /// Add new items to the end, remove old ones from the start.
    /// </summary>
    public class GRingBuffer<T> : ICloneable
    {    
        /// <summary>
        /// Slots are reused in place; nothing is cleared when an element is pushed out or removed,
        /// so old values stay referenced.
        /// </summary>
        T[] buffer;
        
        const int EMPTY = -1;

        /// <summary>
        /// The maximum number of elements.
        /// </summary>
        public int Size { get { return buffer.Length; } }

        /// <summary>
        /// first is EMPTY (-1) only while the buffer holds nothing; first == last then means the
        /// buffer is full, not empty.
        /// </summary>
        int first = EMPTY;
        int last;

        /// <summary>
        /// The number of elements in the buffer.
        /// </summary>
        public int Count
        {
            get
            {
                // last equal to first falls to the final branch and gives buffer.Length, i.e. a
                // full buffer. Example: size 4, first 3, last 1 gives 4 - 3 + 1 = 2.
                if (first == EMPTY)
                    return 0;
                else if (last > first)
                    return last - first;
                else
                    return buffer.Length - first + last;
            }
        }

        /// <summary>
        /// Free elements left.
        /// </summary>
        int Free { get { return buffer.Length - Count; } }

        /// <summary>
        /// A shared field rather than a local, so concurrent reads through the indexer interfere
        /// with each other.
        /// </summary>
        int firstIndex;

        /// <summary>
        /// Access an element.
        /// This read and write access an element at an index relative
        /// to the first element. Thus the index does not depend on
        /// the position of first within the buffer.
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Negative indexes are not rejected here; they reach the array and fail there or
                // read a slot before first.
                if (index >= Count)
                    throw new IndexOutOfRangeException
                        ("Index was " + index.ToString("D") + ", but maximum available is " + (Count-1).ToString("D"));
                // Example: size 4, first 3, index 2 gives 5, which wraps to slot 1.
                firstIndex = first + index;
                if (firstIndex < buffer.Length)
                    return buffer[firstIndex];
                else
                    return buffer[firstIndex - buffer.Length];
            }
            set
            {
                if (index >= Count)
                    throw new IndexOutOfRangeException
                        ("Index was " + index.ToString("D") + ", but maximum available is " + (Count-1).ToString("D"));
                firstIndex = first + index;
                if (firstIndex < buffer.Length)
                    buffer[firstIndex] = value;
                else
                    buffer[firstIndex - buffer.Length] = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="size">Maximum number of elements. Must be at least 1.</param>
        public GRingBuffer(int size)
        {
            buffer = new T[size];
        }


        /// <summary>
        /// Delete all elements in the buffer.
        /// </summary>
        public void Clear()
        {
            first = EMPTY;
            last = 0;
        }

 
        /// <summary>
        /// Add a new element at the end of the buffer.
        /// The front element is pushed out if the buffer is already full.
        /// </summary>
        public void Add(T item)
        {
            // Must be read before last moves; afterwards first == last cannot tell a full buffer
            // from one that just became full.
            bool full = first == last;
            buffer[last] = item;
            last = (last + 1)%buffer.Length;

            // When full, the oldest element was just overwritten, so first follows last to the
            // next oldest.
            if (full)
                first = last;
            else if (first == EMPTY)
                first = 0;
        }


        /// <summary>
        /// Add n elements at the end of the buffer.
        /// The front element is pushed out n times if n is greater
        /// than the free space in the buffer.
        /// </summary>
        public void AddRange(GRingBuffer<T> items)
        {
            // Count is taken once, so passing this buffer to itself adds only the elements present
            // at the start.
            int n = items.Count;
            
            // Buffers are of the same size and values where there.
            // I.e. we copy everything (including the last position) over.
            if (n == Size && items.Size == Size)
            {
                // Only taken when the source is full and the same size, so copying the raw array
                // keeps its order through first and last.
                CopyAll(items.buffer);
                first = items.first;
                last = items.last;
            }
            else
            {
                for (int i = 0; i < n; ++i)
                    Add(items[i]);
            }
        }


        /// <summary>
        /// Add n elements at the end of the buffer.
        /// The front element is pushed out n times if n is greater
        /// than the free space in the buffer.
        /// </summary>
        public void AddRange(T[] items)
        {
            int n = items.Length;
            if (n == 0)
            {
                return; // Could do a needless initialization of first otherwise.
            }
            else if (n >= buffer.Length)
            {
                // Only the last buffer.Length items are kept, leaving first and last at 0, which
                // marks the buffer as full.
                CopyAll(items);
            }
            else
            {            
                int free = Free;
                // part1 is the room from last to the end of the array; the rest wraps to slot 0.
                // Example: size 5, last 3, n 4 gives part1 2 and two items at slots 0 and 1.
                int part1 = buffer.Length - last < n ? buffer.Length - last : n;
                Array.Copy(items, 0, buffer, last, part1);
                if (part1 < n)
                    Array.Copy(items, part1, buffer, 0, n - part1);

                // Both are judged before last moves; if n fills or overflows the free space, the
                // oldest surviving element sits at the new last.
                bool resetFirst = first==last || n >= free;
                last = (last + n) % buffer.Length;

                if (resetFirst)
                    first = last;
                else if (first == EMPTY)
                    first = 0;
                else if (n > free)
                    first += (n - free) % buffer.Length;
            }
        }


        void CopyAll(T[] items)
        {
            Array.Copy(items, items.Length - buffer.Length, buffer, 0, buffer.Length);
            first = 0;
            last = 0;
        }

        /// <summary>
        /// Search linearly for an item.
        /// </summary>
        /// <returns>The index of the found item or -1 if nothing was found.</returns>
        public int IndexOf(T item)
        {
            // Empty buffer.
            if (first == EMPTY)
                return -1;

            // Search first to end.
            // last <= first is true if a search end was reached before.
            int d = last <= first ? buffer.Length - first : last - first;
            // The search covers first up to the wrap point or up to last, whichever comes first.
            int i = Array.IndexOf(buffer, item, first, d);
            // EMPTY doubles as the -1 returned by Array.IndexOf when nothing is found.
            if (i != EMPTY)
                return i - first;

            // Search start to last.
            // last <= first means that everything was searched already.
            if (last > first)
                return EMPTY;
            i = Array.IndexOf(buffer, item, 0, last);
            if (i != EMPTY)
                return i + buffer.Length - first;
                
            return EMPTY;
        }


        /// <summary>
        /// Delete count elements from the front of the buffer.
        /// </summary>
        public void RemoveFront(int count)
        {
            // The exception message reports Count - 1, although up to Count elements may be
            // removed.
            if (count > Count)
                throw new IndexOutOfRangeException
                    ("Count was " + count.ToString("D") + ", but maximum available is " + (Count-1).ToString("D"));

            if (count == Count)
            {
                Clear();
                return;
            }

            // Example: size 5, first 4, count 2 gives first 2 - 1 = 1.
            if (first + count >= buffer.Length)
                first = count - (buffer.Length - first);
            else
                first += count;
        }


        public object Clone()
        {
            // A size 0 array is a placeholder; it is replaced by a copy of this buffer's array
            // right below.
            GRingBuffer<T> clone = new GRingBuffer<T>(0);
            clone.buffer = (T[])buffer.Clone();
            clone.first = this.first;
            clone.last = this.last;
            return clone;
        }
    }
}
