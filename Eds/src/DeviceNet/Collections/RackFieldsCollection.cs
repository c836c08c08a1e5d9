/*
 * Typed list of RackFields items over the inherited List, exposing add, remove, insert, contains
 * and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class RackFieldsCollection : CollectionWithEvents
    {
        public int Add(RackFields value) 
        {            
            return List.Add(value);
        }

		public void Remove (RackFields value)
		{
			List.Remove(value);
		}

		public void Insert(int index, RackFields value)
        {
            List.Insert(index, value);
        }

        public bool Contains(RackFields value)
        {
            return List.Contains(value);
        }

        public RackFields this[int index] 
        {
			get 
			{
				// The as cast yields null for any item that is not a RackFields.
				return List[index] as RackFields;
			}
        }
    }
}
