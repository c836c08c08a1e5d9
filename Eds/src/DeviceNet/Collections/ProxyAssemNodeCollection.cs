/*
 * Typed list of ProxyAssemNode items over the inherited List, exposing add, remove, insert,
 * contains and a read-only indexer.
 */
using System;

namespace Eds.DeviceNet.Collections
{
    public class ProxyAssemNodeCollection : CollectionWithEvents
    {
        public int Add(ProxyAssemNode value) 
        {            
            return List.Add(value);
        }

		public void Remove (ProxyAssemNode value)
		{
			List.Remove(value);
		}

		public void Insert(int index, ProxyAssemNode value)
        {
            List.Insert(index, value);
        }

        public bool Contains(ProxyAssemNode value)
        {
            return List.Contains(value);
        }

        public ProxyAssemNode this[int index] 
        {
			get 
			{
				// The as cast yields null for any item that is not a ProxyAssemNode.
				return List[index] as ProxyAssemNode;
			}
        }
    }
}
