/*
 * Contract for receiving parsed object rows together with their subindex rows.
 */
namespace Eds.CODB
{
	public interface IImportCODBEntry
	{
		void Import (ObjectEntry[] objectEntrys, ImportSubindexEntry[] subindexEntrys);
	}
}
