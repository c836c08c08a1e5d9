/*
 * Lazily created shared instance whose GetBase returns the COB-ID unchanged, e.g. GetBase(0x185)
 * gives 0x185.
 */
using ControlsBase;
using XmlFileTools;

namespace SysaTix.CANOpenTree
{
	public class COBIDTable
	{
		private static COBIDTable instanceCOBIDTable = null;

		private COBIDTable()
		{
		}

		static public COBIDTable Instance()
		{
			if(instanceCOBIDTable == null)
				instanceCOBIDTable = new COBIDTable();

			return instanceCOBIDTable;
		}

		public int GetBase(int cobID)
		{
			return cobID;
		}

	}
}
