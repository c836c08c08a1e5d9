/*
 * Keeps an in-memory copy of a device's settings: node, emergency, sync and time values, SDO
 * block-transfer options, COB-IDs per SDO and PDO number, and PDO mapping tables. Load fills it
 * from any IDeviceInfo. Every setter and Add/Set method first updates the local copy, then
 * forwards the same call to the optional layer given to SetPromoteChanges, so both stay in step.
 * Reads are answered from the local copy only. Clone builds a new proxy from this one and hands
 * the forwarding layer over to it, which leaves this instance detached.
 */
using System;
using System.Collections.Generic;
using Command;
using Eds.ObjDir;

using CanComm;
using Can;

namespace CanOpenProtocol
{
	/// <summary>
	/// Generic proxy class to link IDeviceWritable interface to epanded for more capabilities
	/// </summary>
	public class DeviceInfoProxy : IDeviceWritable
	{
		/// <summary>
		/// Plain copies of the device values; the matching property setters also forward each new
		/// value to promoteChanges.
		/// </summary>
		private int node;
		private int emcy;
		private int sync;
		private int time;

		private bool useSdoBlockTransfer;
		private int sdoBlockTransferSize;
		private bool useSdoBlockTransferFallback;

		/// <summary>
		/// COB-IDs indexed by SDO or PDO number. SetID grows each array on demand and pads new
		/// slots with -1, which the GetCobIDFor methods also return for numbers past the end.
		/// </summary>
		private int[] rSdos = new int[0];
		private int[] tSdos = new int[0];
		private int[] rPdos = new int[0];
		private int[] tPdos = new int[0];

		/// <summary>
		/// Editable PDO mapping: an array of entries indexed by entry number, where unset slots are
		/// null, plus a count of enabled entries that is stored apart from the array length.
		/// </summary>
		private class Mapping : IMapping
		{
			private class Entry : IMappingEntry
			{
				private ushort index;
				private byte subIndex;
				private byte bits;
				private string name;
				private string comment;

				/// <summary>
				/// Entries made here have no name or comment; only the copy constructor carries
				/// those over.
				/// </summary>
				public Entry(byte bits, ushort index, byte sub)
				{
					this.bits = bits;
					this.index = index;
					this.subIndex = sub;
				}

				public Entry(IMappingEntry entry)
				{
					index = entry.Index;
					subIndex = entry.Subindex;
					bits = entry.Bits;
					name = entry.Name;
					comment = entry.Comment;
				}

				#region IMappingEntry Members

				public ushort Index
				{
					get	{ return this.index; }
				}

				public byte Subindex
				{
					get	{ return this.subIndex;	}
				}

				public byte Bits
				{
					get { return this.bits;	}
				}

				public string Name
				{
					get { return this.name; }
				}

				public string Comment
				{
					get { return this.comment; }
				}

				#endregion
			}

			private Entry[] entries;
			private int enabledEntries = 0;

			public Mapping()
			{
				this.entries = new Entry[0];
			}
			/// <summary>
			/// Copies the entry array slot by slot into new Entry objects, so later edits to either
			/// mapping don't reach the other; null slots stay null.
			/// </summary>
			public Mapping(IMapping mapping)
			{
				enabledEntries = mapping.EnabledEntries;
				IMappingEntry[] mEntries = mapping.Entries;
				this.entries = new Entry[mEntries.Length];
				for (int i = 0; i < mEntries.Length; i ++)
					if (mEntries[i] != null)
						entries[i] = new Entry(mEntries[i]);
			}

			/// <summary>
			/// Grows the array to entry + 1 when needed and leaves any skipped slots null, then
			/// replaces the slot; for example, entry 3 on an empty mapping gives [null, null, null,
			/// e].
			/// </summary>
			public void SetEntry(byte entry, byte bits, ushort index, byte sub)
			{
				if (entry >= this.entries.Length)
				{
					Entry[] newEntries = new Entry[entry + 1];
					this.entries.CopyTo(newEntries, 0);
					this.entries = newEntries;
				}
				this.entries[entry] = new Entry(bits, index, sub);
			}

			/// <summary>
			/// Removes the slot and shifts later entries down one, so the array shrinks and later
			/// entry numbers drop by one; for [A, B, C], RemoveAt(1) gives [A, C]. Indexes past the
			/// end are ignored, and EnabledEntries is left as it was.
			/// </summary>
			public void RemoveAt(int index)
			{
				if (index >= this.entries.Length)
					return;
				Entry[] newEntries = new Entry[this.entries.Length - 1];
				Array.Copy(this.entries, 0, newEntries, 0, index);
				if (this.entries.Length > index + 1)
					Array.Copy(this.entries, index + 1, newEntries, index, this.entries.Length - 1 - index);
				this.entries = newEntries;
			}

			#region IMapping Members

			public IMappingEntry[] Entries
			{
				get { return this.entries; }
			}

			public int EnabledEntries
			{
				get { return this.enabledEntries; }
				set { this.enabledEntries = value; }
			}

			#endregion
		}

		/// <summary>
		/// Mappings indexed by PDO number; a slot stays null until a mapping is set or loaded for
		/// it.
		/// </summary>
		private Mapping[] rPdoMapping = new Mapping[0];
		private Mapping[] tPdoMapping = new Mapping[0];

		/// <summary>
		/// Optional writable layer that receives each change after it is applied here; while null,
		/// changes stay local.
		/// </summary>
		private IDeviceWritable promoteChanges;
		/// <summary>
		/// Set by Clone.
		/// </summary>
		private bool cloned;

		public DeviceInfoProxy()
		{}

		/// <summary>
		/// Copies everything from load; nothing is forwarded, because no promote layer is set yet.
		/// </summary>
		public DeviceInfoProxy(IDeviceInfo load)
		{
			Load(load);
		}
		/// <summary>
		/// Load all settings from the given device info
		/// </summary>
		public void Load(IDeviceInfo load)
		{
			// Scalar values are assigned to the fields directly, so they are not forwarded to
			// promoteChanges even if one is set. The SDO and PDO COB-IDs below go through the Add
			// methods and are forwarded.
			this.node = load.Node;
			this.emcy = load.Emcy;
			this.sync = load.Sync;
			this.time = load.Time;
			this.useSdoBlockTransfer = load.UseSdoBlockTransfer;
			this.sdoBlockTransferSize = load.SdoBlockTransferSize;
			this.useSdoBlockTransferFallback = load.UseSdoBlockTransferFallback;

			int cobid;

			// load Sdo data
			for (int sdo = 0; sdo < 128; sdo ++)
			{
				// Only SDO numbers 0 to 127 and PDO numbers 0 to 511 are scanned, and a -1 result
				// skips the number. Existing ids are not cleared first, so a second Load only
				// overwrites numbers that the new source defines.
				if ((cobid = load.GetCobIDForRSdo(sdo)) == -1)
					continue;
				AddRSdo(cobid, sdo);
			}
			for (int sdo = 0; sdo < 128; sdo ++)
			{
				if ((cobid = load.GetCobIDForTSdo(sdo)) == -1)
					continue;
				AddTSdo(cobid, sdo);
			}

			// propagate Pdo stuff
			for (int pdo = 0; pdo < 512; pdo ++)
			{
				if ((cobid = load.GetCobIDForRPdo(pdo)) == -1)
					continue;
				AddRPdo(cobid, pdo);
			}
			for (int pdo = 0; pdo < 512; pdo ++)
			{
				if((cobid = load.GetCobIDForTPdo(pdo)) == -1)
					continue;
				AddTPdo(cobid, pdo);
			}

			IMapping[] mapping;

			// A null array from the source keeps the current mappings; otherwise they are replaced
			// by deep copies of the source's mappings, and these are not forwarded to
			// promoteChanges.
			mapping = load.GetRPdoMapping();
			if (mapping != null)
			{
				this.rPdoMapping = new Mapping[mapping.Length];
				for (int i = 0; i < mapping.Length; i ++)
				{
					if (mapping[i] != null)
						this.rPdoMapping[i] = new Mapping(mapping[i]);
				}
			}
			mapping = load.GetTPdoMapping();
			if (mapping != null)
			{
				this.tPdoMapping = new Mapping[mapping.Length];
				for (int i = 0; i < mapping.Length; i ++)
				{
					if (mapping[i] != null)
						this.tPdoMapping[i] = new Mapping(mapping[i]);
				}
			}

		}

		/// <summary>
		/// Add a writable layer
		/// </summary>
		public void SetPromoteChanges(IDeviceWritable device)
		{
			this.promoteChanges = device;
		}

		/// <summary>
		/// Stores cobID at index and grows ids first if needed: for ids of length 2 and index 5,
		/// the new array has length 6, slots 2 to 4 hold -1 and slot 5 holds cobID. The array is
		/// passed by ref because growing replaces it.
		/// </summary>
		private void SetID(int cobID, int index, ref int[] ids)
		{
			if (index >= ids.Length)
			{
				int[] newIds = new int[index + 1];
				ids.CopyTo(newIds, 0);
				for (int i = ids.Length; i < newIds.Length; i ++)
					newIds[i] = -1;
				ids = newIds;
			}
			ids[index] = cobID;
		
		}
		/// <summary>
		/// Each Add method always returns true; the local array is updated before the call is
		/// forwarded.
		/// </summary>
		public bool AddRSdo(int cobID, int sdoNumber)
		{
			this.SetID(cobID, sdoNumber, ref rSdos);
			if (promoteChanges != null)
				promoteChanges.AddRSdo(cobID, sdoNumber);
			return true;
		}
		public bool AddTSdo(int cobID, int sdoNumber)
		{
			this.SetID(cobID, sdoNumber, ref tSdos);
			if (promoteChanges != null)
				promoteChanges.AddTSdo(cobID, sdoNumber);
			return true;
		}
		public bool AddRPdo(int cobID, int pdoNumber)
		{
			this.SetID(cobID, pdoNumber, ref rPdos);
			if (promoteChanges != null)
				promoteChanges.AddRPdo(cobID, pdoNumber);
			return true;
		}
		public bool AddTPdo(int cobID, int pdoNumber)
		{
			this.SetID(cobID, pdoNumber, ref tPdos);
			if (promoteChanges != null)
				promoteChanges.AddTPdo(cobID, pdoNumber);
			return true;
		}

		#region IDeviceInfo Members

		public int Node
		{
			get { return this.node; }
			set { this.node = value; if (promoteChanges != null) promoteChanges.Node = value; }
		}

		public int Emcy
		{
			get { return this.emcy; }
			set { this.emcy = value; if (promoteChanges != null) promoteChanges.Emcy= value; }
		}
		
		public int Time
		{
			get { return this.time; }
			set { this.time = value; if (promoteChanges != null) promoteChanges.Time  = value; }
		}

		public int Sync
		{
			get { return this.sync; }
			set { this.sync = value; if (promoteChanges != null) promoteChanges.Sync = value; }
		}

		public bool UseSdoBlockTransfer
		{
			get
			{
				return this.useSdoBlockTransfer;
			}
			set
			{
				this.useSdoBlockTransfer = value;
				if (promoteChanges != null) promoteChanges.UseSdoBlockTransfer = value;
			}
		}

		public int SdoBlockTransferSize
		{
			get
			{
				return this.sdoBlockTransferSize;
			}
			set
			{
				this.sdoBlockTransferSize = value;
				if (promoteChanges != null) promoteChanges.SdoBlockTransferSize = value;
			}
		}

		public bool UseSdoBlockTransferFallback
		{
			get
			{
				return this.useSdoBlockTransferFallback;
			}
			set
			{
				this.useSdoBlockTransferFallback = value;
				if (promoteChanges != null) promoteChanges.UseSdoBlockTransferFallback = value;
			}
		}

		/// <summary>
		/// These four have no effect here, because every change is applied at once and forwarded
		/// call by call.
		/// </summary>
		public void UpdateRPdoMapping()
		{}

		public void UpdateTPdoMapping()
		{}

		public void BeginUpdate()
		{}
		
		public void EndUpdate()
		{}

		/// <summary>
		/// Grows the mapping array to pdo + 1 if needed, creates an empty mapping for an unused
		/// PDO, sets the entry and then forwards. The RPDO and enabled-count methods below follow
		/// the same steps.
		/// </summary>
		public bool AddTPdoMapEntry(int pdo, byte entry, byte bits, ushort index, byte sub)
		{
			if (pdo >= this.tPdoMapping.Length)
			{
				Mapping[] nPdo = new Mapping[pdo + 1];
				this.tPdoMapping.CopyTo(nPdo, 0);
				this.tPdoMapping = nPdo;
			}
			if (this.tPdoMapping[pdo] == null)
				this.tPdoMapping[pdo] = new Mapping();
			this.tPdoMapping[pdo].SetEntry(entry, bits, index, sub);
			if (promoteChanges != null) promoteChanges.AddTPdoMapEntry(pdo, entry, bits, index, sub);
			return true;
		}
		public bool AddRPdoMapEntry(int pdo, byte entry, byte bits, ushort index, byte sub)
		{
			if (pdo >= this.rPdoMapping.Length)
			{
				Mapping[] nPdo = new Mapping[pdo + 1];
				this.rPdoMapping.CopyTo(nPdo, 0);
				this.rPdoMapping = nPdo;
			}
			if (this.rPdoMapping[pdo] == null)
				this.rPdoMapping[pdo] = new Mapping();
			this.rPdoMapping[pdo].SetEntry(entry, bits, index, sub);
			if (promoteChanges != null) promoteChanges.AddRPdoMapEntry(pdo, entry, bits, index, sub);
			return true;
		}
		public void SetRPdoMapEnabled(int pdo, int enabledEntries)
		{
			if (pdo >= this.rPdoMapping.Length)
			{
				Mapping[] nPdo = new Mapping[pdo + 1];
				this.rPdoMapping.CopyTo(nPdo, 0);
				this.rPdoMapping = nPdo;
			}
			if (this.rPdoMapping[pdo] == null)
				this.rPdoMapping[pdo] = new Mapping();
			this.rPdoMapping[pdo].EnabledEntries = enabledEntries;
			if (promoteChanges != null) promoteChanges.SetRPdoMapEnabled(pdo, enabledEntries);
		}
		public void SetTPdoMapEnabled(int pdo, int enabledEntries)
		{
			if (pdo >= this.tPdoMapping.Length)
			{
				Mapping[] nPdo = new Mapping[pdo + 1];
				this.tPdoMapping.CopyTo(nPdo, 0);
				this.tPdoMapping = nPdo;
			}
			if (this.tPdoMapping[pdo] == null)
				this.tPdoMapping[pdo] = new Mapping();
			this.tPdoMapping[pdo].EnabledEntries = enabledEntries;
			if (promoteChanges != null) promoteChanges.SetTPdoMapEnabled(pdo, enabledEntries);
		}
		/// <summary>
		/// Silently ignores an unknown PDO, a missing mapping or an entry past the end. Removal
		/// shifts later entries (see Mapping.RemoveAt) and, unlike adding, is not passed on to
		/// promoteChanges.
		/// </summary>
		public void RemoveTPdoMapEntry(int pdo, byte entry)
		{
			if (pdo >= this.tPdoMapping.Length || this.tPdoMapping[pdo] == null ||
				entry >= this.tPdoMapping[pdo].Entries.Length)
				return;
			this.tPdoMapping[pdo].RemoveAt(entry);
		}
		public void RemoveRPdoMapEntry(int pdo, byte entry)
		{
			if (pdo >= this.rPdoMapping.Length || this.rPdoMapping[pdo] == null ||
				entry >= this.rPdoMapping[pdo].Entries.Length)
				return;
			this.rPdoMapping[pdo].RemoveAt(entry);
		}

		/// <summary>
		/// Returns the lowest SDO number whose COB-ID equals cobID, or -1 if none matches. Unset
		/// slots hold -1, so searching for -1 finds the first unset number.
		/// </summary>
		public int GetRSdoFromCobID(int cobID)
		{
			return Array.IndexOf(this.rSdos, cobID);
		}

		public int GetTSdoFromCobID(int cobID)
		{
			return Array.IndexOf(this.tSdos, cobID);
		}

		public int GetRPdoFromCobID(int cobID)
		{
			return Array.IndexOf(this.rPdos, cobID);
		}

		public int GetTPdoFromCobID(int cobID)
		{
			return Array.IndexOf(this.tPdos, cobID);
		}

		/// <summary>
		/// Numbers beyond the array give -1, the same value a padded unset slot holds.
		/// </summary>
		public int GetCobIDForRSdo(int sdoNumber)
		{
			return sdoNumber < this.rSdos.Length ? this.rSdos[sdoNumber] : -1;
		}

		public int GetCobIDForTSdo(int sdoNumber)
		{
			return sdoNumber < this.tSdos.Length ? this.tSdos[sdoNumber] : -1;
		}

		public int GetCobIDForRPdo(int pdoNumber)
		{
			return pdoNumber < this.rPdos.Length ? this.rPdos[pdoNumber] : -1;
		}

		public int GetCobIDForTPdo(int pdoNumber)
		{
			return pdoNumber < this.tPdos.Length ? this.tPdos[pdoNumber] : -1;
		}
		/// <summary>
		/// Returns the internal array itself, so changes a caller makes through it affect this
		/// proxy.
		/// </summary>
		public IMapping[] GetRPdoMapping()
		{
			return this.rPdoMapping;
		}

		public IMapping[] GetTPdoMapping()
		{
			return this.tPdoMapping;
		}

		/// <summary>
		/// The proxy holds no object directory, so this is always null.
		/// </summary>
		public IObjectDirectory ObjectDirectory
		{
			get { return null; }
		}


		#endregion

		#region ICloneable Members

		/// <summary>
		/// The new proxy is filled through the Load constructor, so its ids and mappings are copies
		/// rather than shared arrays. The forwarding layer moves to the clone: afterwards only the
		/// clone passes changes on, and this instance keeps its changes local.
		/// </summary>
		public object Clone()
		{
			cloned = true;
			DeviceInfoProxy prx = new DeviceInfoProxy(this);
			if (promoteChanges != null)
				prx.SetPromoteChanges(promoteChanges);
			promoteChanges = null;
			return prx;
		}
		#endregion
	}
}
