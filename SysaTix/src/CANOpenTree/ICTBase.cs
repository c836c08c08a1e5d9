/*
 * Contract for a tree-view entry that wraps an ICANBase node, covering editing by sub-index,
 * sending over a CAN interface, stopping, casts and send-state flags.
 */
using CanComm;
using System.Windows.Forms;

namespace SysaTix.CANOpenTree
{
	public interface ICTBase
	{
		bool Edit( int nSubIdx );
		ICANBase CANBase { get; }
		CommandTree ListView { get; }
		TreeListViewItem TreeItem { get; }
		void Send( ICanInterface canInterface, bool bWithFolders );
		void Stop();
		CTFolder castCTFolder();
		CTCommand castCTCommand();
		CTSymbol castCTSymbol();
		bool IsSended { get; }
		bool IsToSend { get; }
	}
}
