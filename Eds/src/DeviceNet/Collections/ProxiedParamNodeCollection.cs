/*
 * Typed list of ProxiedParamNode items over the inherited List, exposing add, remove, insert,
 * contains and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class ProxiedParamNodeCollection : CollectionWithEvents
    {
        public int Add(ProxiedParamNode value) 
        {            
            return List.Add(value);
        }

		public void Remove (ProxiedParamNode value)
		{
			List.Remove(value);
		}

		public void Insert(int index, ProxiedParamNode value)
        {
            List.Insert(index, value);
        }

        public bool Contains(ProxiedParamNode value)
        {
            return List.Contains(value);
        }

        public ProxiedParamNode this[int index] 
        {
			get 
			{
				// The as cast gives null when the stored item is not a ProxiedParamNode.
				return List[index] as ProxiedParamNode;
			}
        }
    }
}
