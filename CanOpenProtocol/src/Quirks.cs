/*
 * Keeps per-node device quirks in a static table keyed by node number. Nodes with no entry, or
 * with null set, share one default instance whose AcceptSdoLess8Bytes flag is false, so changing
 * that instance affects all of them.
 */
using System.Collections;

namespace CanOpenProtocol
{
	/// <summary>
	/// Summary description for Quirks.
	/// </summary>
	public class Quirks
	{
		private static Quirks StandardQuirks = new Quirks();
		private static Hashtable quirks = new Hashtable();

		public bool AcceptSdoLess8Bytes;

		public static Quirks GetQuirks(IDeviceInfo device)
		{
			return GetQuirks(device.Node);
		}
		public static Quirks GetQuirks(int node)
		{
			Quirks q = (Quirks)quirks[node];
			return q != null ? q : StandardQuirks;
		}

		public static void SetQuirks(IDeviceInfo device, Quirks q)
		{
			SetQuirks(device.Node, q);
		}
		public static void SetQuirks(int node, Quirks q)
		{
			quirks[node] = q;
		}


	}
}
