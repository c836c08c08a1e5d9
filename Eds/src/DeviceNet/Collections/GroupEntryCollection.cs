/*
 * Typed list of GroupEntry items over the inherited List, exposing add, remove, insert, contains
 * and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class GroupEntryCollection : CollectionWithEvents
    {
        public int Add(GroupEntry value) 
        {            
            return List.Add(value);
        }

		public void Remove (GroupEntry value)
		{
			List.Remove(value);
		}

		public void Insert(int index, GroupEntry value)
        {
            List.Insert(index, value);
        }

        public bool Contains(GroupEntry value)
        {
            return List.Contains(value);
        }

        public GroupEntry this[int index] 
        {
			get 
			{
				// The as cast yields null for an item of any other type.
				return List[index] as GroupEntry;
			}
        }
    }
}
