/*
 * Typed list of DnEds items over the inherited List, exposing add, remove, insert, contains and a
 * read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class EdsCollection : CollectionWithEvents
    {
        public int Add(DnEds value) 
        {            
            return List.Add(value);
        }

		public void Remove (DnEds value)
		{
			List.Remove(value);
		}

		public void Insert(int index, DnEds value)
        {
            List.Insert(index, value);
        }

        public bool Contains(DnEds value)
        {
            return List.Contains(value);
        }

        public DnEds this[int index] 
        {
			get 
			{
				// The as cast gives null for an item that is not a DnEds.
				return List[index] as DnEds;
			}
        }
    }
}
