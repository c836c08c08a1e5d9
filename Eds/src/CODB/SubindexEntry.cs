/*
 * Wraps a subindex row's data and rejects rows whose subindex is empty or FF, so every stored ID
 * is usable.
 */
using System.Text;
using System.Windows.Forms;
using Eds.ObjDir;


namespace Eds.CODB
{
	public class SubindexEntry
	{
		public readonly EntryData Data;

		public SubindexEntry (string[] parts)
		{
			Data = new EntryData (parts);
			if (Data.SubindexID == EntryData.InvalidSubindexID)
				throw new EntryData.EntryDataException(RM.GetString ("err.subindexInvalid"));
		}
	}
}
