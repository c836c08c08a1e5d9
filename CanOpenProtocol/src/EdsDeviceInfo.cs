/*
 * Presents a device-description object directory through the IObjectDirectory, IIndex and
 * ISubIndex interfaces, so that DeviceInfoFromObjDir can read it for a given node. StdObjectDir
 * looks up objects by index and wraps each hit in a fresh StdIndex, which in turn wraps subindexes
 * in StdSubIndex. The wrappers hold no data of their own and read and write the underlying
 * ObjectInfo entries directly.
 */
using System;
using Eds.ObjDir;
using Command;


namespace CanOpenProtocol
{
	/// <summary>
	/// Device info based on the object directory of a device description file
	/// </summary>

	public class EdsDeviceInfo : DeviceInfoFromObjDir
	{

		public EdsDeviceInfo(ObjectDirectory directory, int node) :
			base(node, new StdObjectDir(directory, node))
		{
		}
	}

	internal class StdObjectDir : IObjectDirectory
	{
		private ObjectDirectory dir;
		private int node;

		public StdObjectDir(ObjectDirectory dir, int node)
		{
			this.dir = dir;
			this.node = node;
		}

		#region IObjectDirectory Members
		public IIndex this[int i]
		{
			get
			{
				ObjectInfo inf = dir.FindObject((ushort)i);
				return inf == null ? null : new StdIndex(inf, node);
			}
		}

		/// <summary>
		/// Makes sure the index and subindex exist. A missing object is added with the command
		/// processor of the directory's first object, so the directory must already hold at least
		/// one object. Subindexes are then appended up to sub: with 1 existing subindex and sub 3,
		/// subindexes 1, 2 and 3 are added. Always returns true.
		/// </summary>
		public bool CreateSubIdx(int index, byte sub)
		{
			var objInf = dir.FindObject((ushort)index);
			if ((objInf == null))
			{
				var defaultCommandProcessor = dir.Objects[0].CP;
				dir.Objects.Add((objInf = new ObjectInfo(defaultCommandProcessor, (ushort)index)));
			}
			if (objInf.Items.Count <= sub)
			{
				// cp stays null when no object has subindexes; otherwise it is the first object's
				// processor.
				ICommandProcessor cp = null;
				foreach(ObjectInfo o in dir.Objects)
				{
					if(o.Items.Count > 0)
					{
						cp = dir.Objects[0].CP;
						break;
					}
				}
				while (objInf.Items.Count <= sub)
					objInf.Items.Add(new SubindexInfo(cp, (byte)objInf.Items.Count));
				
			}

			return true;
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// ObjectDirectory (Eds) has no Clone, so the copy shares the directory, as a CODB
			// directory's copy shares its CODB. Only writeable directories are cloned by
			// DeviceInfoFromObjDir.Clone, and this one is not.
			return new StdObjectDir(dir, node);
		}

		#endregion

		private class StdIndex : IIndex
		{
			private ObjectInfo obj;
			private int node;

			public StdIndex(ObjectInfo obj, int node)
			{
				this.obj = obj;
				this.node = node;
			}

			#region IIndex Members

			public ISubIndex this[byte i]
			{
				get
				{
					// When no subindex 0 exists, the object itself stands in as subindex 0; any
					// other missing subindex gives null.
					SubindexInfo info = obj.Items.Find(i);
					if (info == null)
						if (i == 0)
							return new StdSubIndex(obj, node);
						else
							return null;
					return new StdSubIndex(info, node);
				}
			}

			public int Length
			{
				get { return this.obj.Items.Count; }
				// Setting Length has no effect.
				set {}
			}

			public string Name
			{
				get { return obj.ParameterName; }
			}

			public ushort DataType
			{
				get { return obj.DataType;  }
			}

			public string Description
			{
				get	{ return obj.Comment; }
			}

			#endregion

			private class StdSubIndex : ISubIndex
			{
				private ObjectInfoBase sub;
				private int node;

				public StdSubIndex(ObjectInfoBase sub, int node)
				{
					this.sub = sub;
					this.node = node;
				}
				#region ISubIndex Members

				public ushort DataType
				{
					get { return this.sub.DataType; }
				}

				public string Name
				{
					get { return this.sub.ParameterName; }
				}

				public string Description
				{
					get { return this.sub.Comment; }
				}

				public int Value
				{
					// The stored default value text is converted using the node number; setting
					// the value stores it as decimal text.
					get { return (int)CodbDeviceInfo.TextToValue(this.sub.DefaultValue, node);}
					set { this.sub.DefaultValue = value.ToString(); }
				}

				public bool ReadOnly
				{
					get { return this.sub.AccessType == ObjectInfoBase.Access.RO || this.sub.AccessType == ObjectInfoBase.Access.CONST; }
				}

				#endregion
			}

		}
	}

}
