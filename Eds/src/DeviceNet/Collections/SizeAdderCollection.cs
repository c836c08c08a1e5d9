/*
 * Typed list of SizeAdder items over the inherited List, exposing add, remove, insert, contains
 * and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class SizeAdderCollection : CollectionWithEvents
    {
        public int Add(SizeAdder value) 
        {            
            return List.Add(value);
        }

		public void Remove (SizeAdder value)
		{
			List.Remove(value);
		}

		public void Insert(int index, SizeAdder value)
        {
            List.Insert(index, value);
        }

        public bool Contains(SizeAdder value)
        {
            return List.Contains(value);
        }

        public SizeAdder this[int index] 
        {
			get 
			{
				// The as cast yields null for any item that is not a SizeAdder.
				return List[index] as SizeAdder;
			}
        }
    }
}
