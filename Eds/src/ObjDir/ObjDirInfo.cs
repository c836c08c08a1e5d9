using System;

namespace Eds.ObjDir
{
	/// <summary>
	/// Common base of everything an object directory holds (file, device and dummy usage info,
	/// objects and subindexes, sections), so collections and trees can carry any of them.
	/// </summary>
	[Serializable]
	public abstract class ObjDirInfo
	{
	}
}
