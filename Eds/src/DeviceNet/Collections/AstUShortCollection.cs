/*
 * Typed list of AstUShort items over the inherited List, with add, remove, insert, contains and a
 * read-only indexer.
 */
using System;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class AstUShortCollection : CollectionWithEvents
    {
        public int Add(AstUShort value) 
        {            
            return List.Add(value);
        }

		public void Remove (AstUShort value)
		{
			List.Remove(value);
		}

		public void Insert(int index, AstUShort value)
        {
            List.Insert(index, value);
        }

        public bool Contains(AstUShort value)
        {
            return List.Contains(value);
        }

        public AstUShort this[int index] 
        {
			get 
			{
				// An item of another type comes back as null because of the as cast.
				return List[index] as AstUShort;
			}
        }
    }
}
