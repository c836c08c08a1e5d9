/*
 * Represents one subindex of an object-directory entry and keeps lists of them sorted by subindex
 * number. Changing Subindex raises a changed event only when the number really differs.
 * SubindexInfoCollection subscribes to that event on Add and moves the entry to its new sorted
 * place, and it sets or clears each entry's objectInfo back-reference as entries come and go.
 * Undoable edits go through DoSetSubindexCommand, which hands a SetSubindexCommand to the command
 * processor.
 */
using System;
using System.Runtime.Serialization;

using Command;
using Eds.CODB;

namespace Eds.ObjDir
{
	/// <summary>
	/// Summary description for SubindexInfo.
	/// </summary>
	[Serializable]
	public class SubindexInfo: ObjectInfoBase, IComparable, ICloneable
	{
		public ObjectInfo ObjectInfo { get { return objectInfo; } }

		public byte Subindex
		{
			get { return subindex; }
			set
			{
				// Returning early on an equal value keeps the owning collection from re-sorting
				// when nothing moved.
				if (subindex == value)
					return;

				subindex = value;
				RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.Subindex));
			}
		}

		internal ObjectInfo objectInfo = null;
		private byte subindex = 0;
		
		public SubindexInfo(ICommandProcessor cp, byte subindex): base(cp)
		{
			Subindex = subindex;
		}

		/// <summary>
		/// Assigns the field directly, so no changed event is raised for the number read from the
		/// entry data.
		/// </summary>
		public SubindexInfo(ICommandProcessor cp, SubindexEntry subindexEntry)
			: base(cp, subindexEntry.Data)
		{
			subindex = subindexEntry.Data.SubindexID;
		}

		/// <summary>
		/// objectInfo is not copied, so a clone has no owner until a collection adds it.
		/// </summary>
		private SubindexInfo(SubindexInfo copy): base(copy)
		{
			Subindex = copy.subindex;
		}

		/// <summary>
		/// Sorts based on subindex.
		/// </summary>
		/// <param name="obj">The other SubindexInfo to compare to.</param>
		/// <returns>-1, 0 or 1.</returns>
		public int CompareTo(object obj)
		{
			// Throws InvalidCastException for an object of another type; the collection's
			// BinarySearch relies on this ordering.
			SubindexInfo SubindexInfoToCompareTo = (SubindexInfo)obj;

			if (this.Subindex < SubindexInfoToCompareTo.Subindex)
				return -1;
			
			if (this.Subindex > SubindexInfoToCompareTo.Subindex)
				return 1;
			
			return 0;
		}

		#region Set Command

		private class SetSubindexCommand: ICommand
		{
			private SubindexInfo subindexInfo;
			byte newIndex;
			byte oldIndex;
			
			public SetSubindexCommand(SubindexInfo subindexInfo, byte newIndex)
			{
				this.subindexInfo = subindexInfo;
				this.newIndex = newIndex;
			}

			public bool Reversible
			{
				get { return true; }
			}

			string ICommand.Name
			{
				get { return string.Format(RM.GetString("cmd.setSubindex"), newIndex); }
			}

			public bool Do()
			{
				// Reads the old number when Do runs rather than at construction, so Undo restores
				// whatever the subindex was just before that Do.
				oldIndex = subindexInfo.Subindex;
				subindexInfo.Subindex = newIndex;

				return true;
			}

			public bool Undo()
			{
				subindexInfo.Subindex = oldIndex;

				return true;
			}
		}

		public void DoSetSubindexCommand(byte index)
		{
			CP.Do(new SetSubindexCommand(this, index));
		}
		#endregion

		#region Collection

		[Serializable]
		public class SubindexInfoCollection : ObjDirInfoCollection, ISerializable
		{
			private ObjectInfo objectInfo;

			public SubindexInfoCollection(ObjectInfo objectInfo)
			{
				this.objectInfo = objectInfo;
			}

			public SubindexInfo this[int index]
			{
				get { return (SubindexInfo)base[index]; }
			}

			/// <summary>
			/// Finds the SubindexInfo with the given subindex.
			/// </summary>
			/// <param name="subindex">The subindex to look for.</param>
			/// <returns>The SubindexInfo found, or null if none found.</returns>
			public SubindexInfo Find(byte subindex)
			{
				foreach (SubindexInfo subInfo in this)
					if (subInfo.Subindex == subindex)
						return subInfo;

				return null;
			}

			// We override the 'functions that can fire off events' to keep a sorted list.
			public override int Add(object value)
			{
				SubindexInfo subindexInfoToInsert = (SubindexInfo)value;

				// Subscribing here is what lets later Subindex changes keep this list sorted.
				subindexInfoToInsert.ChangedEvent += subindexInfo_ChangedEvent;
				subindexInfoToInsert.objectInfo = objectInfo;

				// With subindices 1, 3, 5, adding 4 gives ~2, so it is inserted at 2. An equal
				// subindex is not rejected; the new entry goes in at the found index, ahead of
				// that match. The position used is returned.
				int index = this.BinarySearch(subindexInfoToInsert);
				if (index < 0)
				{
					this.Insert(~index, subindexInfoToInsert);
					return ~index;
				}
				else
				{
					this.Insert(index, subindexInfoToInsert);
					return index;
				}
			}

			public override void AddRange(System.Collections.ICollection c)
			{
				foreach (SubindexInfo newSubindex in c)
					this.Add(newSubindex);
			}

			public override void RemoveAt(int index)
			{
				this[index].ChangedEvent -= subindexInfo_ChangedEvent;
				this[index].objectInfo = null;
				base.RemoveAt(index);
			}

			/// <summary>
			/// Unhooks every entry and clears its owner before emptying the list, so removed
			/// entries no longer trigger re-sorting here.
			/// </summary>
			public virtual void Clear()
			{
				foreach (SubindexInfo subindexInfo in this)
				{
					subindexInfo.ChangedEvent -= subindexInfo_ChangedEvent;
					subindexInfo.objectInfo = null;
				}

				base.Clear();
			}

			void subindexInfo_ChangedEvent(ObjectInfoBase sender, ObjectInfoEventArgs args)
			{
				if (args.Changed != ObjectInfoEventArgs.ChangedEle.Subindex)
					return;

				int IndexOfChangedObject = this.IndexOf(sender);
				if (IndexOfChangedObject < 0)
					return;

				// The entry is taken out and reinserted without raising collection events: with 1,
				// 3, 5, changing 1 to 4 removes it, searching 3, 5 gives ~1, and the list becomes
				// 3, 4, 5.
				this.RemoveAtNoEvent(IndexOfChangedObject);

				IndexOfChangedObject = this.BinarySearch(sender);
				if (IndexOfChangedObject < 0)
					IndexOfChangedObject = ~IndexOfChangedObject;

				InsertNoEvent(IndexOfChangedObject, sender);
			}

			#region Serialization

			protected SubindexInfoCollection(SerializationInfo si, StreamingContext context): base(si, context)
			{
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
			#endregion
		}
		#endregion

		#region Serialization
		protected SubindexInfo(SerializationInfo si, StreamingContext context): base(si, context)
		{
			// Read under the same "subindex" key that GetObjectData writes.
			subindex = si.GetByte("subindex");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("subindex", subindex);
		}

		public override void InitDeserialized(ICommandProcessor cp)
		{
			base.InitDeserialized(cp);
		}
		#endregion

		#region ICloneable Members
		public object Clone()
		{
			return new SubindexInfo(this);
		}
		#endregion
	}
}
