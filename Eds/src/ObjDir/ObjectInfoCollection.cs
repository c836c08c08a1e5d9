using System;

namespace Eds.ObjDir
{
	/// <summary>
	/// List of objects (ObjectInfo) of an object directory or of one of its sections.
	/// </summary>
	public class ObjectInfoCollection : ObjDirInfoCollection
	{
		public ObjectInfoCollection()
		{
		}

		public new ObjectInfo this[int index]
		{
			get { return (ObjectInfo)base[index]; }
		}
	}
}
