/*
 * Typed list of ParamNode items over the inherited List, exposing add, remove, insert, contains
 * and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class ParamNodeCollection : CollectionWithEvents
    {
        public int Add(ParamNode value) 
        {            
            return List.Add(value);
        }

		public void Remove (ParamNode value)
		{
			List.Remove(value);
		}

		public void Insert(int index, ParamNode value)
        {
            List.Insert(index, value);
        }

        public bool Contains(ParamNode value)
        {
            return List.Contains(value);
        }

        public ParamNode this[int index] 
        {
			get 
			{
				// The as cast yields null for any item that is not a ParamNode.
				return List[index] as ParamNode;
			}
        }
    }
}
