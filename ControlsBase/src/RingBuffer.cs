using System;

namespace ControlsBase
{
	/// <summary>
	/// RingBuffer for fast buffering of objects.
	/// Objects are referenced by index. No resizing and memory copies needed.
	/// </summary>
	public class RingBuffer : ICloneable
	{
		/// <summary>
		/// first is EMPTY (-1) when the buffer is empty. Otherwise elements run from first up to
		/// last, exclusive, wrapping around. first == last means full.
		/// </summary>
		private object[] buffer;
		private const int EMPTY = -1;
		private int first = EMPTY;
		private int last = 0;
		/// <summary>
		/// 
		/// </summary>
		/// <param name="size">Maximum number of Elements</param>
		public RingBuffer(int size)
		{
			buffer = new object[size];
		}

		/// <summary>
		/// Current size of RingBuffer. Does not change after object instantiation.
		/// </summary>
		public int Size {get{return buffer.Length;}}
		/// <summary>
		/// Clear Ringbuffer. 
		/// </summary>
		public void Clear()
		{
			first = EMPTY;
			last = 0;
		}

		/// <summary>
		/// Current count of elements in buffer
		/// </summary>
		public int Count 
		{
			get
			{
				if ( first == EMPTY) return 0; 
				else if ( last > first) return last - first;
				else return buffer.Length - first + last;
			}
		}

		/// <summary>
		/// Maximum free entries to add.
		/// </summary>
		private int Free
		{
			get
			{
				return buffer.Length - Count;
			}
		}


		/// <summary>
		/// Get element at index. Indexing is done from first to last element.
		/// That means buffer[0] is the oldest in the buffer. buffer[Size-1] is the newest.
		/// </summary>
		/// <exception cref="IndexOutOfRangeException">Index is to big.</exception>
		public object this[int index]
		{
			get
			{
				if (index >= Count) throw new IndexOutOfRangeException();
				int firstIndex = first+index;
				if (firstIndex < buffer.Length) return buffer[firstIndex];
				else
				{
					int rem = firstIndex - buffer.Length;
					return buffer[rem];
				}
			}
			set
			{
				if (index >= Count) throw new IndexOutOfRangeException();
				int firstIndex = first+index;
				if (firstIndex < buffer.Length) buffer[firstIndex] = value;
				else 
				{
					int rem = firstIndex - buffer.Length;
					buffer[rem] = value;
				}
			}
		}

		/// <summary>
		/// Add an object to the RingBuffer.
		/// If Buffer is full, the oldest element gets overwritten.
		/// </summary>
		public void Add(object add)
		{
			buffer[last] = add;
			last = ( last + 1 ) % buffer.Length;
			// After wrapping onto first the buffer is full, and the oldest element has been
			// overwritten by this add, which leaves first == last.
			if ( first == ( last + buffer.Length - 1 ) % buffer.Length )
			{
				first = last;
			}
			else if ( first == EMPTY)
			{
				first = 0;
			}
		}

		/// <summary>
		/// Add Range to ringbuffer.
		/// Note: If range has the same size than RingBuffer, all its entries are copied.
		/// </summary>
		/// <param name="add"></param>
		public void AddRange(RingBuffer add)
		{
			int ac = add.Count;
			if ( ac == Size && add.Size == Size)
			{
				CopyAll(add.buffer);
				first = add.first;
				last = add.last;
			}
			else
				for (int i = 0; i < ac; i ++ ) Add(add[i]);
		}


		private void CopyAll(object[] add)
		{
			// Keeps only the newest Size entries of add, for example with Size 5 and 8 entries,
			// elements 3 to 7. first == last == 0 then marks the buffer as full.
			Array.Copy(add,add.Length-buffer.Length,buffer,0,buffer.Length);
			first = 0;
			last = 0;
		}


		/// <summary>
		/// Add range to RingBuffer.
		/// If "add" is at least as big as the RingBuffer, only its newest entries are kept.
		/// </summary>
		/// <param name="add">Range to add.</param>
		public void AddRange(object[] add)
		{
			int l = add.Length;
			if (l == 0) return;

			if (l >=  buffer.Length)
			{
				CopyAll(add);
				return;
			}

			int free = Free;

			// Copies up to the physical end first; whatever remains wraps to index 0.
			int copy = buffer.Length - last < l ? buffer.Length - last : l;
						
			Array.Copy(add,0,buffer,last,copy);

			if ( copy < l) //second array copy needed
			{
				Array.Copy(add,copy,buffer,0,l - copy);
			}
			// Free must be read before last moves. Filling all free slots or more leaves the
			// buffer full, with the oldest element at last.
			bool firstIsLast = first == last || l >= free; //last overwrites first!
			last = last + l;
			last %= buffer.Length;

			if ( firstIsLast) first = last;
			else if ( first == EMPTY ) 
				first = 0;
			else if ( l > free)
				first += (l - free) % buffer.Length;

		}

		public int IndexOf(object obj)
		{
			if (first == EMPTY ) return EMPTY;
			// Searches from first to the physical end, or to last if there is no wrap, then the
			// wrapped part, and returns a logical index.
			int range =  last <= first ? buffer.Length- first : last - first;
			int index;
			index = Array.IndexOf(buffer, obj, first, range);
			if ( index != -1 )return index - first;
			if (last <= first) 
			{
				index = Array.IndexOf(buffer,obj,0,last);
				if ( index != -1) return index + ( buffer.Length - first);
			}
			return -1;
		}

		public void RemoveFront(int count)
		{
			if (count > Count) throw new IndexOutOfRangeException();
			if (count == Count)
			{
				Clear();
				return;
			}
			if (first + count < buffer.Length)
			{
				first += count;
			}
			else
			{
				// Wraps first around the end, for example Length 10, first 8, count 4 gives first
				// 2. Removing every element is handled above and marks the buffer EMPTY.
				first = count-(buffer.Length - first);
			}
		}

		public object Clone()
		{
			// Size 0 is only a placeholder; the buffer array is replaced right away with a shallow
			// copy.
			RingBuffer newRB = new RingBuffer(0);
			newRB.buffer = (object[]) buffer.Clone();
			newRB.first = first;
			newRB.last = last;
			return newRB;
		}

	}
}
