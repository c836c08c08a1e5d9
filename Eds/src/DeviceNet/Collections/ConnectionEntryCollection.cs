/*
 * Typed list of ConnectionEntry items that also numbers newly added entries and writes every entry
 * through an EdsFormatter in list order.
 */
using System;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class ConnectionEntryCollection : CollectionWithEvents
    {
        public int Add(ConnectionEntry value) 
        {
			// A null entry is not stored, and -1 is returned in place of an index.
			if (value==null) return -1;
            return List.Add(value);
        }

		/// <summary>
		/// Numbers the entry one above the highest existing Number: existing 1, 4 and 2 give 5, and
		/// an empty list gives 1. Gaps are not reused. value must not be null, because it is
		/// written to before Add's null check.
		/// </summary>
		public void AddNew(ConnectionEntry value) 
		{
			uint maxNumber=0;
			
			foreach (ConnectionEntry entry in List)
				if (entry.Number>maxNumber) maxNumber=entry.Number;

			value.Number=maxNumber+1;
			this.Add(value);
		}

        public void Remove (ConnectionEntry value)
        {
            List.Remove(value);
        }

        public void Insert(int index, ConnectionEntry value)
        {
            List.Insert(index, value);
        }

        public bool Contains(ConnectionEntry value)
        {
            return List.Contains(value);
        }

        public ConnectionEntry this[int index] 
        {
            get 
			{
                return List[index] as ConnectionEntry;
            }
        }

		/// <summary>
		/// Every entry saves itself with the same keyword, in index order.
		/// </summary>
		internal void Save(EdsFormatter formatter, string keyword)
		{
			for (int i=0; i<List.Count; i++)
			{
				ConnectionEntry entry=this[i];
				entry.Save(formatter, keyword);
			}
		}
    }
}
