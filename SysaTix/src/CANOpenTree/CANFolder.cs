using System;
using System.Xml;
using CanOpenProtocol;
using Command;

namespace SysaTix.CANOpenTree
{
	/// <summary>
	/// A folder of the command tree: holds commands, symbols and folders. Changes of its items
	/// are raised as events, which the tree view follows.
	/// </summary>
	[Serializable]
	public class CANFolder : ICANBase
	{
		public delegate void CANFolderDelegate(CANFolder folder, ICANBase item);

		/// <summary>
		/// The folder's items: adding, inserting and removing set the item's owner and raise the
		/// folder's events.
		/// </summary>
		[Serializable]
		public class FolderItems : CANBaseCollection
		{
			private CANFolder folder;

			public FolderItems(CANFolder folder)
			{
				this.folder = folder;
			}

			public override int Add(object value)
			{
				int index = base.Add(value);
				((ICANBase)value).Owner = folder;
				folder.RaiseItemAdded((ICANBase)value);
				return index;
			}

			public override void Insert(int index, object value)
			{
				base.Insert(index, value);
				((ICANBase)value).Owner = folder;
				folder.RaiseItemAdded((ICANBase)value);
			}

			public override void Remove(object obj)
			{
				int index = IndexOf(obj);
				if (index >= 0)
					RemoveAt(index);
			}

			public override void RemoveAt(int index)
			{
				ICANBase item = this[index];
				base.RemoveAt(index);
				folder.RaiseItemRemoved(item);
			}

			public override void Clear()
			{
				base.Clear();
				folder.RaiseItemsCleared();
			}

			/// <summary>
			/// Links every item, down through the sub-folders, to the folder holding it (items
			/// taken from the clipboard arrive without their owners).
			/// </summary>
			public void FixOwner()
			{
				foreach (ICANBase item in this)
				{
					item.Owner = folder;
					if (item is CANFolder)
						((CANFolder)item).Items.FixOwner();
				}
			}
		}

		private string name;
		private FolderItems items;

		[NonSerialized]
		private CANFolder owner = null;
		[NonSerialized]
		private ICommandProcessor cp;
		[NonSerialized]
		private IUseCanInterface useCanInterface;

		[field: NonSerialized]
		public event CANFolderDelegate ItemAdded;
		[field: NonSerialized]
		public event CANFolderDelegate ItemRemoved;
		[field: NonSerialized]
		public event CANFolderDelegate NameChanged;
		[field: NonSerialized]
		public event EventHandler ItemsCleared;

		public CANFolder(ICommandProcessor cp, IUseCanInterface useCanInterface, string name)
		{
			this.cp = cp;
			this.useCanInterface = useCanInterface;
			this.name = name;
			items = new FolderItems(this);
		}

		public CANFolder(ICommandProcessor cp, IUseCanInterface useCanInterface, XmlReader reader)
			: this(cp, useCanInterface, string.Empty)
		{
			Serialize(reader);
		}

		public FolderItems Items
		{
			get { return items; }
		}

		public ICommandProcessor CP
		{
			get { return cp; }
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (name == value)
					return;
				name = value;
				if (NameChanged != null)
					NameChanged(this, this);
			}
		}

		public CANFolder Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		/// <summary>
		/// Inserts the items before the given one (at the end when before is null or not in
		/// this folder).
		/// </summary>
		public void Insert(CANBaseCollection insertItems, ICANBase before)
		{
			int index = (before != null) ? items.IndexOf(before) : -1;
			if (index < 0)
				index = items.Count;
			foreach (ICANBase item in insertItems)
				items.Insert(index++, item);
		}

		public void Remove()
		{
			Owner.Items.Remove(this);
		}

		public CANCommand castCANCommand()
		{
			return null;
		}

		public CANFolder castCANFolder()
		{
			return this;
		}

		public Symbol castSymbol()
		{
			return null;
		}

		/// <summary>
		/// Deep copy: the folder with copies of all its items, without an owner.
		/// </summary>
		public object Clone()
		{
			CANFolder clone = new CANFolder(cp, useCanInterface, name);
			foreach (ICANBase item in items)
				clone.items.Add(item.Clone());
			return clone;
		}

		public void DoSetNameCommand(string name)
		{
			cp.Do(new SetNameCommand(this, name));
		}

		#region Serialization
		/// <summary>
		/// Writes the folder as a "folder" element holding its items.
		/// </summary>
		public void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("folder");
			writer.WriteAttributeString("name", Name);
			foreach (ICANBase item in items)
				item.Serialize(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the folder element the reader stands on with its items; the reader is left on
		/// the folder's end element (or on the element itself when it is empty).
		/// </summary>
		public void Serialize(XmlReader reader)
		{
			items.Clear();
			name = reader["name"];
			if (reader.IsEmptyElement)
				return;

			reader.Read();
			while (reader.NodeType == XmlNodeType.Element)
			{
				ICANBase item;
				switch (reader.Name)
				{
					case "command":
						item = new CANCommand(cp, useCanInterface, reader);
						break;
					case "symbol":
						item = new Symbol(cp, useCanInterface, reader);
						break;
					case "folder":
						item = new CANFolder(cp, useCanInterface, reader);
						break;
					default:
						reader.Skip();
						continue;
				}
				items.Add(item);
				reader.Read();
			}
		}

		public void PostSerialize(ICommandProcessor cp, IUseCanInterface useCanInterface)
		{
			this.cp = cp;
			this.useCanInterface = useCanInterface;
			foreach (ICANBase item in items)
				item.PostSerialize(cp, useCanInterface);
		}
		#endregion

		#region Events
		private void RaiseItemAdded(ICANBase item)
		{
			if (ItemAdded != null)
				ItemAdded(this, item);
		}

		private void RaiseItemRemoved(ICANBase item)
		{
			if (ItemRemoved != null)
				ItemRemoved(this, item);
		}

		private void RaiseItemsCleared()
		{
			if (ItemsCleared != null)
				ItemsCleared(this, EventArgs.Empty);
		}
		#endregion

		private class SetNameCommand : ICommand, ICANOpenTreeCommand
		{
			private CANFolder folder;
			private string newName;
			private string oldName;

			public SetNameCommand(CANFolder folder, string name)
			{
				this.folder = folder;
				newName = name;
			}

			public bool Reversible
			{
				get { return true; }
			}

			public string Name
			{
				get { return RM.GetString("command.setName") + newName; }
			}

			public bool Do()
			{
				oldName = folder.Name;
				folder.Name = newName;
				return true;
			}

			public bool Undo()
			{
				folder.Name = oldName;
				return true;
			}

			public CANCommand SelectCommand
			{
				get { return null; }
			}

			public CANFolder SelectFolder
			{
				get { return folder; }
			}
		}
	}
}
