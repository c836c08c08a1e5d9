/*
 * Pairs a numeric vendor ID with its name; ToString shows only the name.
 */
namespace Eds.DeviceNet
{
	public struct VendorID
	{
		public ushort ID;
		public string Name;

		public VendorID(ushort id, string name) { ID = id; Name = name; }

		public override string ToString() { return Name; }
	}
}
