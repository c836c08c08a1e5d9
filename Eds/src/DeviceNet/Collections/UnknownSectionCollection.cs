/*
 * Typed list of UnknownSection items over the inherited List, exposing add, remove, insert,
 * contains and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class UnknownSectionCollection : CollectionWithEvents
    {
        public int Add(UnknownSection value) 
        {            
            return List.Add(value);
        }

		public void Remove (UnknownSection value)
		{
			List.Remove(value);
		}

		public void Insert(int index, UnknownSection value)
        {
            List.Insert(index, value);
        }

        public bool Contains(UnknownSection value)
        {
            return List.Contains(value);
        }

        public UnknownSection this[int index] 
        {
			get 
			{
				// The as cast gives null when the stored item is not an UnknownSection.
				return List[index] as UnknownSection;
			}
        }
    }
}
