/*
 * Type-safe wrapper over the inherited List that takes and returns only AssemNode items for add,
 * remove, insert, membership and indexed reads.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class AssemNodeCollection : CollectionWithEvents
    {
        public int Add(AssemNode value) 
        {            
            return List.Add(value);
        }

		public void Remove (AssemNode value)
		{
			List.Remove(value);
		}

		public void Insert(int index, AssemNode value)
        {
            List.Insert(index, value);
        }

        public bool Contains(AssemNode value)
        {
            return List.Contains(value);
        }

        public AssemNode this[int index] 
        {
			get 
			{
				// The as cast returns null for an item of another type instead of throwing.
				return List[index] as AssemNode;
			}
        }
    }
}
