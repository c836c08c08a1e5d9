/*
 * Log window that also accepts protocol packages and reports its protocol.
 */
using System.Windows.Forms;
using CommBase.Protocol;

namespace ControlsBase
{
	public interface IProtocolLogWindow : ILogWindow
	{
		IProtocol GetProtocol();
        void Add(CommBase.Protocol.IPackage package);
	}
}
