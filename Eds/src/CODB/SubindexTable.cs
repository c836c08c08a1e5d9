/*
 * Hashtable of subindex entries keyed by their byte subindex ID; a repeated ID replaces the
 * earlier entry.
 */
using System.Collections;


namespace Eds.CODB
{
	public class SubindexTable : Hashtable 
	{
		public new SubindexEntry this [ byte subindexID ] { get { return (SubindexEntry)base[subindexID]; } }

		public void Add(SubindexEntry subindexEntry) {
			base [ subindexEntry.Data.SubindexID ] = subindexEntry;
		}
	}
}
