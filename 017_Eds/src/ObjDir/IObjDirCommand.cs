namespace Eds.ObjDir {
	/// <summary>
	/// Non-object items a command can select; Nothing means no such selection.
	/// </summary>
	public enum CommandSelect {Nothing, FileInfo, DeviceInfo, DummyUsage}

	public interface IObjDirCommand
	{
		ObjectInfoBase SelectObject {get;}
		CommandSelect SelectItem {get;}
	}
}
