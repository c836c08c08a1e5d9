/*
 * Pairs a subindex row with the object ID it is filed under.
 */
using System;


namespace Eds.CODB
{
	public class ImportSubindexEntry
	{
		public UInt16 ObjectID;
		public SubindexEntry SubindexEntry;

		public ImportSubindexEntry (UInt16 objectID, SubindexEntry subindexEntry) {
			this.ObjectID		= objectID;
			this.SubindexEntry	= subindexEntry;
		}
	}
}
