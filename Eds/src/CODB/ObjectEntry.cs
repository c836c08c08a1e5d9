/*
 * Wraps an ObjectEntryData with its object ID. The second constructor reuses another entry's data
 * instance under a new ID.
 */
using System;
using System.Windows.Forms;
using Eds.ObjDir;


namespace Eds.CODB
{
	public class ObjectEntry
	{
		public readonly ObjectEntryData Entry;
		public readonly UInt16 ObjectID;

		public ObjectEntry (string[] parts)
		{
			Entry = new ObjectEntryData(parts);
			ObjectID = Entry.Data.ObjectID;
		}

		public ObjectEntry (UInt16 objectID, ObjectEntry entry) 
		{ 
			ObjectID = objectID;
			Entry = entry.Entry; 
		}
	}
}
