/*
 * File information for a DCF: the base FileInfo plus the LastEds text, which DcfReader fills from
 * the LastEDS key and which starts empty rather than null.
 */
using Command;

namespace Eds.ObjDir
{
	/// <summary>
	/// Summary description for DcfFileInfo.
	/// </summary>
	public class DcfFileInfo : FileInfo
	{
		#region Private member

        private string lastEds = string.Empty;

		#endregion

		//-------------------------------------------------------------------------------------------
		#region Properties

		public string LastEds
		{
			get { return lastEds; }
			set
			{
				// An equal value returns early; no event is raised either way.
				if (lastEds == value) return;;
				lastEds = value;
			}
		}

		#endregion

		// **************************************************************************************

		#region Constructor

		public DcfFileInfo(ICommandProcessor cp) : base(cp)
		{
		}

		#endregion

	}
}
