using System.Collections.Generic;
using System.Windows.Forms;

namespace EvraRel.FileManager
{
	/// <summary>
	/// A directory of the device's file system as a tree node: its subdirectories are the child
	/// nodes, its files are kept in Files.
	/// </summary>
	public class Directory : TreeNode
	{
		public List<File> Files { get; private set; }

		/// <summary>
		/// The device path, always ending in '/': "/" for the root, "/a/b/" for b below a.
		/// </summary>
		public string FullName
		{
			get
			{
				var parent = Parent as Directory;
				if (parent == null)
				{
					return Name.EndsWith("/") ? Name : Name + "/";
				}
				return parent.FullName + Name + "/";
			}
		}

		public Directory(string name)
			: base(name)
		{
			Name = name;
			Files = new List<File>();
		}
	}
}
