/*
 * CommandSelect names the selectable item kinds, with None and DummyUsageInfo as aliases of
 * Nothing and DummyUsage; commands expose the chosen kind and object.
 */
namespace Eds.ObjDir {
	public enum CommandSelect {Nothing, FileInfo, DeviceInfo, DummyUsage, Object, None = Nothing, DummyUsageInfo = DummyUsage}

	public interface IObjDirCommand
	{
		ObjectInfoBase SelectObject {get;}
		CommandSelect SelectItem {get;}
	}
}
