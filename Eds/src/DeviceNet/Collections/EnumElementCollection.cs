/*
 * Typed list of EnumEntry.Element items over the inherited List, exposing add, remove, insert,
 * contains and a read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class EnumElementCollection : CollectionWithEvents
    {
        public int Add(EnumEntry.Element value) 
        {            
            return List.Add(value);
        }

		public void Remove (EnumEntry.Element value)
		{
			List.Remove(value);
		}

		public void Insert(int index, EnumEntry.Element value)
        {
            List.Insert(index, value);
        }

        public bool Contains(EnumEntry.Element value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// The new modifier marks this typed indexer as hiding any inherited indexer with the same
        /// signature.
        /// </summary>
        public new EnumEntry.Element this[int index] 
        {
			get 
			{
				return List[index] as EnumEntry.Element;
			}
        }
    }
}
