/*
 * Typed list of ProxiedAssemNode items over the inherited List, exposing add, remove, insert,
 * contains and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class ProxiedAssemNodeCollection : CollectionWithEvents
    {
        public int Add(ProxiedAssemNode value) 
        {            
            return List.Add(value);
        }

		public void Remove (ProxiedAssemNode value)
		{
			List.Remove(value);
		}

		public void Insert(int index, ProxiedAssemNode value)
        {
            List.Insert(index, value);
        }

        public bool Contains(ProxiedAssemNode value)
        {
            return List.Contains(value);
        }

        public ProxiedAssemNode this[int index] 
        {
			get 
			{
				// The as cast gives null when the stored item is not a ProxiedAssemNode.
				return List[index] as ProxiedAssemNode;
			}
        }
    }
}
