using System.Collections;

namespace Eds.DeviceNet.Reader
{
	/// <summary>
	/// This interface is used by AST nodes to give repackaging information about standard values.
	/// </summary>
	public interface IStandardValues
	{
		/// <summary>
		/// Standard values the node offers when repackaging.
		/// </summary>
		ArrayList Values { get; }
	}
}
