/*
 * Turns a PDO frame into a package that can be analysed. It resolves the PDO number from the
 * COB-ID through the device info and checks the frame length against the device's PDO mapping. It
 * also exposes the raw data, the mapped fields and the producer and consumer nodes. The
 * constructor calls the virtual GetPdoFromCobId, which uses transmit PDOs here and receive PDOs in
 * RPdo. NodeMapping, MappingField and PropertyBag each read mapped entries out of the frame as
 * big-endian bit ranges, and ProducerConsumerBag lists the other nodes whose PDO tables contain
 * this COB-ID.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

using CommBase;
using CommBase.Protocol;

using CanOpenProtocol.Controls;
using ControlsBase;

namespace CanOpenProtocol
{
	/// <summary>
	/// This is a variant of RPdo or TPdo; it is used if the PDO is not identified yet - maybe the device detection is pending... 
	/// </summary>
	public class Pdo : IPdoPackage, IPackage, ICanOpenPackage, IProducerConsumer
	{
		private CanComm.ICanPackage canPackage;
		protected IDeviceInfo deviceInfo;
		/// <summary>
		/// Set only by RPdo, after construction. It stays false for a plain Pdo, which selects the
		/// TPDO lookups in GetMapping and the "TxPDO" prefix in Object.
		/// </summary>
		protected bool rxPdo;
		/// <summary>
		/// pdoNumber and node stay 0 when the COB-ID does not resolve, so an unidentified PDO reads
		/// as number 0 of node 0.
		/// </summary>
		private int pdoNumber = 0;
		private int node = 0;

		public int PdoNumber
		{
			get { return pdoNumber; }
		}

		public CanUserFilter.CanOpenInfo.KindOf KindOf
		{
			get { return CanUserFilter.CanOpenInfo.KindOf.PdoAccess;	}
		}

		/// <summary>
		/// Runs from the base constructor, before any derived constructor body. An override may
		/// therefore use only canPackage and deviceInfo, which are assigned before the call.
		/// </summary>
		protected virtual int GetPdoFromCobId()
		{
			return deviceInfo.GetTPdoFromCobID(((CanComm.ICanPackage)CommPackage).COBID);
		}

		private IBusInfo busInfo;

		protected Pdo(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo bi)
		{
			this.canPackage = canPackage;
			this.deviceInfo = deviceInfo; 
			busInfo = bi;

			// -1 means the COB-ID is not a PDO of this device.
			int n = GetPdoFromCobId();
			if (n != -1)
			{
				pdoNumber = n;
				node = deviceInfo.Node;
			}
		}

		/// <summary>
		/// A plain Pdo recognises transmit PDOs only.
		/// </summary>
		public static bool Check(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo)
		{
			return deviceInfo.GetTPdoFromCobID(canPackage.COBID)!=-1;
		}

		public static IPackage Make(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo bi, out IError[] error)
		{
			Pdo ret = new Pdo(canPackage, deviceInfo, bi);
			return Check(ret, out error);
		}

		/// <summary>
		/// Checks the mapping after construction and returns the same object as an IPackage. The
		/// bits of the enabled entries, capped at the number of entries present, are summed and
		/// compared with the frame size. Example: entries of 16, 16 and 8 bits in a 4-byte frame
		/// give 40 &gt; 32, an Error naming (40+7)/8 = 5 bytes. A separate Warning is raised when
		/// EnabledEntries exceeds Entries.Length, and error is null when nothing is found.
		/// </summary>
		protected static IPackage Check(Pdo ret, out IError[] error)
		{
			IPackage p = (IPackage)ret;
			ArrayList errors = new ArrayList();
			IMapping mapping = ret.GetMapping();

			if (mapping!=null && mapping.Entries!=null)
			{
				int bits = 0;
				for (int i=0; i<mapping.EnabledEntries && i<mapping.Entries.Length; i++)
					bits += mapping.Entries[i].Bits;
				if (bits > ret.CommPackage.Data.Length*8)
				{
					string msg = string.Format(RM.GetString("cao.analyze.error.pdo.length"), (bits+7)/8);
					errors.Add(new ErrorPackage(ErrorLevel.Error, msg, p)); // "Error in Mapping - too much data for the character count";
				}

				if (mapping.EnabledEntries>mapping.Entries.Length)
				{
					errors.Add(new ErrorPackage(ErrorLevel.Warning, RM.GetString("cao.analyze.num_mapping"), p, null, 
						string.Format(RM.GetString("cao.analyze.num_mapping.desc"), mapping.Entries.Length, mapping.EnabledEntries))); // "Number entries in mapping exceeds number of valid entries";
				}
			}

			if (errors.Count>0)
				error = (IError[])errors.ToArray(typeof(IError));
			else
				error = null;
			return p;
		}
	#region IPackage Member

		public IStream Stream
		{
			get { return null; }
		}

		public int Node
		{
			get { return node; }
		}

		public ICommPackage CommPackage
		{
			get { return canPackage; }
		}
		#endregion
	#region IPackage Member

		public string Object
		{
			// Numbers are shown 1-based, so pdoNumber 0 becomes "TxPDO 1" or "RxPDO 1".
			get { return (rxPdo?"RxPDO ":"TxPDO ")+(pdoNumber+1).ToString(CultureInfo.CurrentUICulture); }
		}

		public string Description
		{
			get { return StringToBinary.ToString(canPackage.Data); }
		}

		public IField[]	GetFields()
		{
			return new IField[] {
					new Field (0xFFFFFFFFFFFFFFFF, RM.GetString("field.data"), StringToBinary.ToString(canPackage.Data), 
						RM.GetString("dataTransmitedWithThisPDO")),
					new Field (0, RM.GetString("dataLength"), canPackage.Data.Length.ToString(CultureInfo.CurrentUICulture), 
						RM.GetString("dataTransmitedWithThisPDO"))};
		}

		public object Properties
		{
			get
			{
				return new PropertyBag(this);
			}
		}

		/// <summary>
		/// Picks the RPDO or TPDO mapping table by rxPdo and indexes it by PdoNumber. A missing
		/// table, or a number past its end, gives null, which turns off the mapping checks and
		/// mapping properties.
		/// </summary>
		private IMapping GetMapping()
		{
			IMapping[] mapping = rxPdo?deviceInfo.GetRPdoMapping():deviceInfo.GetTPdoMapping();
			return (mapping!=null && mapping.Length>PdoNumber)?mapping[PdoNumber]:null;
		}

	#endregion
	#region IPdoPackage Member

		/// <summary>
		/// Builds one slot per device on the bus and leaves a slot null when that device does not
		/// transmit this COB-ID. The slot order matches GetDeviceInfos, which GetNodes relies on.
		/// </summary>
		IPdoNodePackageMapping[] IPdoPackage.TransmitNodeMapping
		{
			get
			{
				IDeviceInfo[] deviceInfos = busInfo.GetDeviceInfos();
				IPdoNodePackageMapping[] maps = new IPdoNodePackageMapping[deviceInfos.Length];
				for (int i=0; i<deviceInfos.Length; i++)
				{
					if (deviceInfos[i].GetTPdoFromCobID(((CanComm.ICanPackage)CommPackage).COBID) != -1)
						maps[i] = new NodeMapping(deviceInfos[i], this, NodeMapping.PdoType.TPDO);
				}
				return maps;
			}
		}

		/// <summary>
		/// Same shape as TransmitNodeMapping, but it tests each device's RPDO table.
		/// </summary>
		IPdoNodePackageMapping[] IPdoPackage.ReceiveNodeMapping
		{
			get
			{
				IDeviceInfo[] deviceInfos = busInfo.GetDeviceInfos();
				IPdoNodePackageMapping[] maps = new IPdoNodePackageMapping[deviceInfos.Length];
				for (int i=0; i<deviceInfos.Length; i++)
				{
					if (deviceInfos[i].GetRPdoFromCobID(((CanComm.ICanPackage)CommPackage).COBID) != -1)
						maps[i] = new NodeMapping(deviceInfos[i], this, NodeMapping.PdoType.RPDO);
				}
				return maps;
			}
		}
	#endregion
	#region IProducerConsumer Member

		public int[] ConsumerNodes
		{
			get { return GetNodes(((IPdoPackage)this).ReceiveNodeMapping); }
		}

		public int[] ProducerNodes
		{
			get { return GetNodes(((IPdoPackage)this).TransmitNodeMapping); }
		}

		/// <summary>
		/// Turns the non-null slots into node numbers by indexing a fresh GetDeviceInfos call, so
		/// the device list must keep its order between the two calls. Example: slots [null, map,
		/// map] over nodes 1, 2 and 3 give {2, 3}.
		/// </summary>
		private int[] GetNodes(IPdoNodePackageMapping[] maps)
		{
			if (maps == null) return null;
			ArrayList nodes = new ArrayList();
			for (int i=0; i<maps.Length; i++)
			{
				if (maps[i] != null)
					nodes.Add(busInfo.GetDeviceInfos()[i].Node);
			}
			return (int[])nodes.ToArray(typeof(int));
		}
	#endregion
	#region NodeMapping
		/// <summary>
		/// One device's view of this frame. Its pdoNumber is that device's own PDO number for the
		/// COB-ID, or -1, and can differ from the frame's pdoNumber.
		/// </summary>
		private class NodeMapping : IPdoNodePackageMapping
		{
			private IDeviceInfo device;
			private IPdoPackage package;
			private int pdoNumber;
			private PdoType pdoType;

			public NodeMapping(IDeviceInfo dev, IPdoPackage p, PdoType t)
			{
				device = dev;
				package = p;
				pdoNumber = (t == PdoType.RPDO) ? device.GetRPdoFromCobID(((CanComm.ICanPackage)p.CommPackage).COBID)
					: device.GetTPdoFromCobID(((CanComm.ICanPackage)p.CommPackage).COBID);
				pdoType = t;
			}

			/// <summary>
			/// Returns null when the device has no such PDO or no mapping. Otherwise each enabled
			/// entry becomes a field whose offset is the sum of the bits of the entries before it.
			/// Example: entries of 8, 16 and 8 bits get offsets 0, 8 and 24.
			/// </summary>
			public IPdoField[] GetFields()
			{
				if (pdoNumber < 0) return null;
				IMapping[] maps;
				if (pdoType == PdoType.RPDO)
					maps = device.GetRPdoMapping();
				else
					maps = device.GetTPdoMapping();
				if (maps == null || pdoNumber >= maps.Length) return null;
				
				IMapping map = maps[pdoNumber];
				if (map == null) return null;

				// This takes EnabledEntries, limited to Entries.Length.
				IPdoField[] fields = new MappingField[Math.Min(map.EnabledEntries, map.Entries.Length)];
				int off = 0;
				for (int i=0; i<fields.Length; i++)
				{
					IMappingEntry e = map.Entries[i];
					fields[i] = new MappingField(e, package.CommPackage.Data, off);
					off += e.Bits;
				}
				return fields;
			}

			public enum PdoType{RPDO, TPDO};
		}

		/// <summary>
		/// Holds one mapping entry with the frame bytes and its bit offset, counted from the most
		/// significant bit of the first byte.
		/// </summary>
		private class MappingField: IPdoField
		{
			private byte[] data;
			private int offset;
			private int index;
			private byte sub;
			private byte bits;
			private string name;
			private string comment;

			public MappingField(IMappingEntry mapping, byte[] d, int off)
			{
				data = d;
				offset = off;
				index = mapping.Index;
				sub = mapping.Subindex;
				bits = mapping.Bits;
				name = mapping.Name;
				comment = mapping.Comment;
			}
			#region IPdoField Member

			public int Index
			{
				get
				{
					return index;
				}
			}

			public int SubIndex
			{
				get
				{
					return sub;
				}
			}

			public BitStrings Bits
			{
				get
				{
					// Builds a mask of bits ones that starts offset bits below the top of a 64-bit
					// word. Example: offset 8 and 16 bits give posRight 40. All ones shifted left
					// by 8 and then right by 48 leave 0xFFFF, and a shift left by 40 gives
					// 0x00FFFF0000000000.
					int posRight = 64-offset-bits;
					ulong mask = 0xFFFFFFFFFFFFFFFF;
					mask = mask << offset;
					mask = mask >> (offset + posRight);
					mask = mask << posRight;
					return new BitStrings(mask);
				}
			}

			public string Description
			{
				get
				{
					return comment;
				}
			}

			public string Value
			{
				get
				{
					// Packs up to 8 frame bytes big-endian and zero-fills any that are missing,
					// then masks and right-aligns the field. Example: data 12 34 56 with offset 8
					// and 8 bits packs to 0x1234560000000000 and masks to 0x0034000000000000.
					// Shifting right by 48 gives "34".
					ulong val = 0;
					for (int i=0; i<8; i++)
					{
						val <<= 8;
						if (i < data.Length)
							val += data[i];
					}
					return ((val & Bits.Mask)>>(64-offset-bits)).ToString("X");
				}
			}

			public string Name
			{
				get
				{
					return name;
				}
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Property-grid view with one read-only string property per mapping entry, plus the
		/// producer and consumer entries. Values are computed on demand in OnGetValue.
		/// </summary>
		public class PropertyBag: PackagePropertyBag
		{
			protected Pdo package = null;
			private static string objName = "PDO"; 
			private ulong data = 0;
			private IMapping GetMapping()
			{
				if (package != null)
					return package.GetMapping();
				return null;
			}
			/// <summary>
			/// Adds no mapping or node properties itself and leaves data at 0.
			/// </summary>
			protected PropertyBag (Pdo p, bool small): base(p, small)
			{
				package = p;
			}

			public PropertyBag (Pdo package): base(package)
			{
				this.package = package;
				AddMappingProps(MappingCategory);
				new ProducerConsumerBag(this).AddProducerConsumerProps(objName, typeof(PdoNodeMapping.TypeConverter));
			}

			/// <summary>
			/// Prefers the object-directory name of the mapped object: the subindex name, or else
			/// the index name. Without a directory entry it uses the entry's own name with its
			/// position, e.g. "Name (2)". Property names and the lookups in GetTheMappingValue both
			/// come from here and count idx the same way, so the two must stay in step.
			/// </summary>
			private string GetMapName(IMappingEntry map, int idx)
			{
				IObjectDirectory od;
				IIndex index;
				if (package == null || (od = package.deviceInfo.ObjectDirectory)==null || (index = od[map.Index])==null)
					return string.Format("{0} ({1})", map.Name, idx);
				else
				{
					ISubIndex subIndex = index[map.Subindex];
					return subIndex==null?index.Name:subIndex.Name;
				}
			}

			public string MappingCategory
			{
				get { return RM.GetString("properties.mapping"); }
			}
		
			/// <summary>
			/// Adds every entry, not only the enabled ones, and only then fills data. With no
			/// mapping or no entries, data stays 0.
			/// </summary>
			protected void AddMappingProps(string category)
			{
				IMapping map = GetMapping();
				if (map==null) return;

				IMappingEntry[] e = map.Entries;
				if (e==null) return;
				int idx=0;
				foreach(IMappingEntry me in e)
				{
					PropertySpec psc=new PropertySpec(GetMapName(me, idx++), typeof(string), category, me.Comment, null);
					psc.ReadOnly=true;
					Properties.Add(psc);
				}

				// Packs the frame into 'data' big-endian. For frames under 8 bytes the low end is
				// zero-padded, like MappingField.
				for (int i=0; i<8; i++)
				{
					data <<= 8;
					if (i < package.CommPackage.Data.Length)
						data |= package.CommPackage.Data[i];
				}
			}
		
			/// <summary>
			/// Finds the property's entry by rebuilding the names in order, summing the offsets of
			/// all earlier entries as it goes, then cuts that bit range out of data. If two entries
			/// share a name, the first one wins. Returns false when there is no mapping or no entry
			/// with that name.
			/// </summary>
			protected bool GetTheMappingValue(PropertySpecEventArgs e)
			{
				IMapping map = GetMapping();
				if (map==null) return false;

				IMappingEntry[] mes = map.Entries;
				if (mes==null) return false;

				int offset = 0;
				int idx=0;
				foreach(IMappingEntry me in mes)
				{
					if (GetMapName(me, idx++) == e.Property.Name)
					{
						// Example: with offset 0 and 16 bits, 2 bytes are required, so only a
						// frame shorter than that reports insufficient data for the first entry.
						if((offset+me.Bits+7)/8 > package.CommPackage.Data.Length)
						{
							e.Value = RM.GetString("invalidInsufficientData");
							return true;
						}

						ulong mask=0;
						// Sets bits 64-offset-Bits through 63-offset. Example: offset 8 with 16
						// bits sets bits 40 to 55, the same range as MappingField.Bits.
						for (int i=64-offset-me.Bits; i<64-offset; i++)
							mask |= ((ulong)1<<i);

						ulong val = (data & mask)>>(64-offset-me.Bits);

						e.Value = val.ToString("X", CultureInfo.CurrentUICulture);
						return true;
					}
					offset += me.Bits;
				}
				return false;
			}

			/// <summary>
			/// Mapping properties are filled by GetTheMappingValue and are still passed on to
			/// base.OnGetValue. Producer and consumer properties with a known node get a
			/// PdoNodeMapping instead and skip the base call.
			/// </summary>
			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				if (e.Property.Category == RM.GetString("properties.mapping"))
				{
					GetTheMappingValue(e);	
				}
				else if (e.Property.Category == ProducerConsumerBag.CategoryConsumer(objName))
				{
					int node = new ProducerConsumerBag(this).GetConsumerNode(e.Property.Name);
					if (node != -1)
					{
						e.Value = new PdoNodeMapping(node, package, package.busInfo, true);
						return;
					}
				}
				else if (e.Property.Category == ProducerConsumerBag.CategoryProducer(objName))
				{
					int node = new ProducerConsumerBag(this).GetProducerNode(e.Property.Name);
					if (node != -1)
					{
						e.Value = new PdoNodeMapping(node, package, package.busInfo, false);
						return;
					}
				}
				base.OnGetValue(e);
			}
		}

		public class ProducerConsumerBag
		{
			private PackagePropertyBag theBag;

			public ProducerConsumerBag (PackagePropertyBag bag)
			{
				theBag = bag;
			}

			/// <summary>
			/// Property names carry the node's index in ConsumerNodes or ProducerNodes. The
			/// package's own node is skipped but the indices are not renumbered, so GetConsumerNode
			/// and GetProducerNode can map a name straight back to its node. Example: consumers {3,
			/// 5, 7} on node 5 give "Consumer 0" and "Consumer 2".
			/// </summary>
			public void AddProducerConsumerProps(string kind, Type converter)
			{
				ControlsBase.PropertyBag.PropertySpecCollection col = ((ControlsBase.PropertyBag)theBag).Properties;
				IPackage p = theBag.Package;

				if (p as IProducerConsumer == null)
					return;
				IProducerConsumer pp = (IProducerConsumer)p;

				string convertName = converter!=null?converter.AssemblyQualifiedName:string.Empty;
				
				// Each access to ConsumerNodes rebuilds the mapping across the whole bus.
				if (pp.ConsumerNodes.Length > 0)
				{
					string descText = string.Format(RM.GetString("properties.pdo.consumer.desc"), kind); // "All the nodes which are able to received data containded in a {0} package. Click on (...) for detailed information on the mapping process.";
					string catText = string.Format(RM.GetString("properties.pdo.consumer"), kind); // "{0}s consumed";
					for (int i=0; i<pp.ConsumerNodes.Length; i++)
					{
						if (pp.ConsumerNodes[i] == p.Node)
							continue; // not useful to display internal mapping
						PropertySpec psc=new PropertySpec(GetConsumer(i), typeof(string), catText, descText, null, (string)null, convertName);
						psc.ReadOnly=true;
						col.Add(psc);
					}
				}
				if (pp.ProducerNodes.Length > 0)
				{
					string descText = string.Format(RM.GetString("properties.pdo.producer.desc"), kind); // "All the nodes which are able to transmit data containded in a {0} package. Click on (...) for detailed information on the mapping process.";
					string catText = string.Format(RM.GetString("properties.pdo.producer"), kind); // "{0}s produced";
					for (int i=0; i<pp.ProducerNodes.Length; i++)
					{
						if (pp.ProducerNodes[i] == p.Node)
							continue; // not useful to display internal mapping
						PropertySpec psc=new PropertySpec(GetProducer(i), typeof(string), catText, descText, null, (string)null, convertName);
						psc.ReadOnly=true;
						col.Add(psc);
					}
				}
			}

			private static string GetConsumer(int idx)
			{
				return "Consumer "+idx;
			}

			public static string CategoryConsumer(string objName)
			{
				return string.Format(RM.GetString("properties.pdo.consumer"), objName);
			}

			private static string GetProducer(int idx)
			{
				return "Producer "+idx;
			}

			public static string CategoryProducer(string objName)
			{
				return string.Format(RM.GetString("properties.pdo.producer"), objName);
			}

			/// <summary>
			/// Returns -1 when no name matches, which OnGetValue treats as not a consumer property.
			/// </summary>
			public int GetConsumerNode(string name)
			{
				IPackage p = theBag.Package;
				IProducerConsumer pp = (IProducerConsumer)p;
				for (int i=0; i<pp.ConsumerNodes.Length; i++)
				{
					if (name==GetConsumer(i))
					{
						return pp.ConsumerNodes[i];
					}
				}
				return -1;
			}

			public int GetProducerNode(string name)
			{
				IPackage p = theBag.Package;
				IProducerConsumer pp = (IProducerConsumer)p;
				for (int i=0; i<pp.ProducerNodes.Length; i++)
				{
					if (name == GetProducer(i))
						return pp.ProducerNodes[i];
				}
				return -1;
			}
			
		}
	}
}
