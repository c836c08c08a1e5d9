/*
 * Typed list of ProxyParamNode items over the inherited List, exposing add, remove, insert,
 * contains and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class ProxyParamNodeCollection : CollectionWithEvents
    {
        public int Add(ProxyParamNode value) 
        {            
            return List.Add(value);
        }

		public void Remove (ProxyParamNode value)
		{
			List.Remove(value);
		}

		public void Insert(int index, ProxyParamNode value)
        {
            List.Insert(index, value);
        }

        public bool Contains(ProxyParamNode value)
        {
            return List.Contains(value);
        }

        public ProxyParamNode this[int index] 
        {
			get 
			{
				// The as cast gives null when the stored item is not a ProxyParamNode.
				return List[index] as ProxyParamNode;
			}
        }
    }
}
