/*
 * Exposes an item's unknown key values as an array.
 */
namespace Eds.ObjDir
{
	public interface IUnknownKeyValues
	{
		KeyValue[] UnknownKeyValues {get;}
	}
}
