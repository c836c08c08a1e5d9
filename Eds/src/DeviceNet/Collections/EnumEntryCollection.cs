/*
 * Typed list of EnumEntry items over the inherited List, exposing add, remove, insert, contains
 * and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class EnumEntryCollection : CollectionWithEvents
    {
        public int Add(EnumEntry value) 
        {            
            return List.Add(value);
        }

		public void Remove (EnumEntry value)
		{
			List.Remove(value);
		}

		public void Insert(int index, EnumEntry value)
        {
            List.Insert(index, value);
        }

        public bool Contains(EnumEntry value)
        {
            return List.Contains(value);
        }

        public EnumEntry this[int index] 
        {
			get 
			{
				// An item that is not an EnumEntry is returned as null.
				return List[index] as EnumEntry;
			}
        }
    }
}
