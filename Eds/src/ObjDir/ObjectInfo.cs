using System;
using System.Collections;
using System.Runtime.Serialization;
using Command;
using Eds.CODB;

namespace Eds.ObjDir
{
	/// <summary>
	/// One object (index) of the object dictionary with its subindexes. Objects sort by index.
	/// </summary>
	[Serializable]
	public class ObjectInfo : ObjectInfoBase, IComparable
	{
		private ushort objectID;
		private byte compactSubObj = 0;
		private SubindexInfo.SubindexInfoCollection items;

		public ObjectInfo(ICommandProcessor cp, ushort objectID)
			: base(cp)
		{
			this.objectID = objectID;
			items = new SubindexInfo.SubindexInfoCollection(this);
		}

		/// <summary>
		/// An object from the database; its subindexes are not taken over here.
		/// </summary>
		public ObjectInfo(ICommandProcessor cp, ObjectEntry objectEntry)
			: base(cp, objectEntry.Entry.Data)
		{
			objectID = objectEntry.ObjectID;
			items = new SubindexInfo.SubindexInfoCollection(this);
		}

		#region Properties
		public ushort ObjectID
		{
			get { return objectID; }
			set
			{
				if (objectID == value) return;
				objectID = value;
				RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.ObjectIndex));
			}
		}

		/// <summary>
		/// Non-zero: the subindexes 1..CompactSubObj are implied and not listed one by one.
		/// </summary>
		public byte CompactSubObj
		{
			get { return compactSubObj; }
			set
			{
				if (compactSubObj == value) return;
				compactSubObj = value;
				RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.CompactSubObj));
			}
		}

		public SubindexInfo.SubindexInfoCollection Items
		{
			get { return items; }
		}
		#endregion

		#region IComparable
		/// <summary>
		/// Sorts by object index.
		/// </summary>
		public int CompareTo(object obj)
		{
			ObjectInfo other = (ObjectInfo)obj;
			return objectID.CompareTo(other.objectID);
		}

		/// <summary>
		/// Compares objects and plain indexes (ushort) by index, so a sorted list of objects can be
		/// searched for an index.
		/// </summary>
		public class IndexComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return Index(x).CompareTo(Index(y));
			}

			static ushort Index(object o)
			{
				ObjectInfo info = o as ObjectInfo;
				return info != null ? info.ObjectID : (ushort)o;
			}
		}
		#endregion

		#region Commands
		private class SetObjectIDCommand : ICommand, IObjDirCommand
		{
			private ObjectInfo objectInfo;
			private ushort oldObjectID;
			private ushort objectID;
			public SetObjectIDCommand(ObjectInfo objectInfo, ushort objectID)
			{
				this.objectInfo = objectInfo;
				this.objectID = objectID;
			}

			bool ICommand.Reversible { get { return true; } }
			string ICommand.Name { get { return string.Format(RM.GetString("cmd.setObjectID"), objectID.ToString("X4")); } }
			public bool Do()
			{
				oldObjectID = objectInfo.ObjectID;
				objectInfo.ObjectID = objectID;
				return true;
			}
			public bool Undo()
			{
				objectInfo.ObjectID = oldObjectID;
				return true;
			}
			public ObjectInfoBase SelectObject { get { return objectInfo; } }
			public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
		}

		private class SetCompactSubObjCommand : ICommand, IObjDirCommand
		{
			private ObjectInfo objectInfo;
			private byte oldCompactSubObj;
			private byte compactSubObj;
			public SetCompactSubObjCommand(ObjectInfo objectInfo, byte compactSubObj)
			{
				this.objectInfo = objectInfo;
				this.compactSubObj = compactSubObj;
			}

			bool ICommand.Reversible { get { return true; } }
			string ICommand.Name { get { return string.Format(RM.GetString("cmd.setCompactSubObj"), compactSubObj); } }
			public bool Do()
			{
				oldCompactSubObj = objectInfo.CompactSubObj;
				objectInfo.CompactSubObj = compactSubObj;
				return true;
			}
			public bool Undo()
			{
				objectInfo.CompactSubObj = oldCompactSubObj;
				return true;
			}
			public ObjectInfoBase SelectObject { get { return objectInfo; } }
			public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
		}

		public void DoSetObjectIDCommand(ushort objectID) { CP.Do(new SetObjectIDCommand(this, objectID)); }
		public void DoSetCompactSubObjCommand(byte compactSubObj) { CP.Do(new SetCompactSubObjCommand(this, compactSubObj)); }
		#endregion

		#region Serialization
		/// <summary>
		/// The subindexes travel as an array and are put into a fresh list owned by this object.
		/// </summary>
		protected ObjectInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			objectID = info.GetUInt16("objectID");
			compactSubObj = info.GetByte("compactSubObj");
			subindexes = (SubindexInfo[])info.GetValue("items", typeof(SubindexInfo[]));
			items = new SubindexInfo.SubindexInfoCollection(this);
		}

		[NonSerialized]
		private SubindexInfo[] subindexes;

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("objectID", objectID);
			info.AddValue("compactSubObj", compactSubObj);
			info.AddValue("items", (SubindexInfo[])items.ToArray(typeof(SubindexInfo)), typeof(SubindexInfo[]));
		}

		/// <summary>
		/// Gives this object and its subindexes the command processor; the subindexes read with
		/// it are put into the list here, when they are complete.
		/// </summary>
		public override void InitDeserialized(ICommandProcessor cp)
		{
			base.InitDeserialized(cp);
			if (subindexes != null)
			{
				foreach (SubindexInfo subindexInfo in subindexes)
				{
					subindexInfo.InitDeserialized(cp);
					items.Add(subindexInfo);
				}
				subindexes = null;
			}
		}
		#endregion
	}
}
