using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Eds.ObjDir
{
	/// <summary>
	/// List of object directory items that tells listeners when an item was added or removed or
	/// the list was cleared. The NoEvent methods move items without telling anyone (used to keep
	/// a list sorted).
	/// </summary>
	[Serializable]
	public class ObjDirInfoCollection : ArrayList, ISerializable
	{
		public delegate void ObjDirDelegate(ObjDirInfoCollection collection, ObjDirInfo item);

		[field: NonSerialized]
		public event ObjDirDelegate ItemAdded;
		[field: NonSerialized]
		public event ObjDirDelegate ItemRemoved;
		/// <summary>
		/// Raised after Clear with a null item.
		/// </summary>
		[field: NonSerialized]
		public event ObjDirDelegate ItemsCleared;

		public ObjDirInfoCollection()
		{
		}

		public override int Add(object value)
		{
			int index = base.Add(value);
			if (ItemAdded != null)
				ItemAdded(this, (ObjDirInfo)value);
			return index;
		}

		public override void AddRange(ICollection c)
		{
			foreach (object value in c)
				Add(value);
		}

		public override void Insert(int index, object value)
		{
			base.Insert(index, value);
			if (ItemAdded != null)
				ItemAdded(this, (ObjDirInfo)value);
		}

		public override void Remove(object obj)
		{
			int index = IndexOf(obj);
			if (index >= 0)
				RemoveAt(index);
		}

		public override void RemoveAt(int index)
		{
			ObjDirInfo item = (ObjDirInfo)base[index];
			base.RemoveAt(index);
			if (ItemRemoved != null)
				ItemRemoved(this, item);
		}

		public override void Clear()
		{
			base.Clear();
			if (ItemsCleared != null)
				ItemsCleared(this, null);
		}

		public void InsertNoEvent(int index, object value)
		{
			base.Insert(index, value);
		}

		public void RemoveAtNoEvent(int index)
		{
			base.RemoveAt(index);
		}

		#region Serialization
		protected ObjDirInfoCollection(SerializationInfo info, StreamingContext context)
		{
			base.AddRange((object[])info.GetValue("items", typeof(object[])));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("items", base.ToArray(), typeof(object[]));
		}
		#endregion
	}
}
