/*
 * A DataObject that carries a source command tree and a collection of items under a custom
 * clipboard format, so whoever reads it knows where the items came from.
 */
using System.Windows.Forms;

namespace SysaTix.CANOpenTree
{
	public class CANClipboard:DataObject
	{
		private CommandTree sourceTree;
		private CANBaseCollection virtualRoot;
		public static readonly DataFormats.Format CANFormat = DataFormats.GetFormat("CANCommands");

		public CANClipboard(CommandTree sourceTree, CANBaseCollection p_virtualRroot) : base()
		{
			this.sourceTree = sourceTree;
			this.virtualRoot = p_virtualRroot;
			// Stores itself as the data, so reading CANFormat returns this whole object.
			SetData(CANFormat.Name, this);
		}

		public CommandTree SourceTree
		{
			get
			{
				return sourceTree;
			}
		}

		public CANBaseCollection VirtualRoot
		{
			get
			{
				return virtualRoot;
			}
		}

	}
}
