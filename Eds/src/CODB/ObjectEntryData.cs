/*
 * Holds an object row's data plus a table of its subindex rows, and rejects rows whose subindex
 * column is filled. Instances are ordered by object ID when compared against an ObjectEntry.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Eds.ObjDir;


namespace Eds.CODB
{
	public class ObjectEntryData : IComparable, ICloneable
	{
		public readonly EntryData Data;
		public SubindexTable Subindex = new SubindexTable ();

		public ObjectEntryData (string[] parts)
		{
			Data = new EntryData (parts);
			if (Data.SubindexID != EntryData.InvalidSubindexID)
				throw new EntryData.EntryDataException (RM.GetString ("err.objectItemCannotContainSubindex"));
		}

		#region IComparable Members

		public int CompareTo (object obj)
		{
			// obj must be an ObjectEntry; passing an ObjectEntryData throws InvalidCastException.
			ObjectEntry tgt = (ObjectEntry)obj;
			if (Data.ObjectID < tgt.Entry.Data.ObjectID)
				return -1;
			else if (Data.ObjectID > tgt.Entry.Data.ObjectID)
				return 1;
			else	// equal to
				return 0;
		}

		#endregion

		#region ICloneable Members

		// Private because we can't create one without assigning the readonly field.
		ObjectEntryData () { }

		public object Clone ()
		{
			ObjectEntryData clone = new ObjectEntryData ();
			return clone;
		}

		#endregion
	}
}
