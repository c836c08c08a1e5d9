namespace EvraRel.FileManager
{
	/// <summary>
	/// A file of the device's file system, by its name within its directory.
	/// </summary>
	public class File
	{
		public string Name { get; private set; }

		public File(string name)
		{
			Name = name;
		}
	}
}
