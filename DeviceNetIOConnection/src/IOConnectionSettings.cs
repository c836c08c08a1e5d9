/*
 * Holds the settings of one I/O connection: connection type, tool and target node numbers, packet
 * rate, acknowledgement flag, transmit bytes, produced and consumed class/instance/attribute
 * paths, and a 64-node strobe mask with a produced path per node. Values come in either from an
 * XmlReader placed on a connection element or through the nested PropertyBag. The bag's OnSetValue
 * sends each edit to a private Set method, which returns early on an unchanged value and otherwise
 * raises ModifiedEvent with a Modified code. Serialize writes the same element and attribute names
 * the XML constructors read back. Clone deep-copies the arrays, paths and node settings.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Xml;

namespace DeviceNetIOConnection
{
	/// <summary>
	/// All setters are private, so changes from outside come only through the PropertyBag returned
	/// by Property, or through the XML constructor.
	/// </summary>
	class IOConnectionSettings : ControlsBase.IHaveProperties, ICloneable
	{
		/// <summary>
		/// Member names are written and parsed as text in the "type" XML attribute, so renaming a
		/// member stops saved settings from loading.
		/// </summary>
		public enum ConnectionType
		{
			Poll,
			BitStrobe,
			ChangeOfState,
			Cyclic
		}
		/// <summary>
		/// Read back through the getters below; the XML constructor assigns these directly,
		/// bypassing the setters and their events.
		/// </summary>
		int toolNode = 63;
		int targetNode = 0;
		ConnectionType type;
		int packetRate = 0;
		bool acknowledged = false;
		/// <summary>
		/// Starts as an empty array rather than null, so SetTransmitData's Length comparison,
		/// Serialize and Clone all work before any data is set.
		/// </summary>
		byte[] transmitData = new byte[0];

		/// <summary>
		/// A value type: the property bags copy it into a local, change one field and pass the copy
		/// to a Set method, and == compares all three fields so the setter can detect that nothing
		/// changed.
		/// </summary>
		struct ClassInstanceAttribute : ICloneable
		{
			public int Class;
			public int Instance;
			public int Attribute;
			public ClassInstanceAttribute(int nClass, int instance, int attribute)
			{
				Class = nClass;
				Instance = instance;
				Attribute = attribute;
			}
			/// <summary>
			/// Reads the class, instance and attribute attributes of the element the reader is on;
			/// a missing or non-numeric attribute makes int.Parse throw, and the exception reaches
			/// the caller.
			/// </summary>
			public ClassInstanceAttribute(XmlReader reader)
			{
				string name = reader.Name;
				Class = int.Parse(reader["class"]);
				Instance = int.Parse(reader["instance"]);
				Attribute = int.Parse(reader["attribute"]);
			}
			/// <summary>
			/// Writes an element with attributes only, which XmlWriter closes as an empty element;
			/// the XML constructor depends on that, because its loop ends at the first EndElement
			/// it meets.
			/// </summary>
			public void Serialize(XmlWriter writer, string name, string assembly)
			{
				writer.WriteStartElement(name);
				writer.WriteAttributeString("assembly", assembly);
				Serialize(writer);
				writer.WriteEndElement();
			}
			public void Serialize(XmlWriter writer)
			{
				writer.WriteAttributeString("class", Class.ToString());
				writer.WriteAttributeString("instance", Instance.ToString());
				writer.WriteAttributeString("attribute", Attribute.ToString());
			}
			/// <summary>
			/// Field-by-field comparison used by SetProdConnPath and SetConsConnPath to skip
			/// unchanged paths.
			/// </summary>
			public static bool operator ==(ClassInstanceAttribute lhs, ClassInstanceAttribute rhs)
			{
				return lhs.Class == rhs.Class && lhs.Instance == rhs.Instance && lhs.Attribute == rhs.Attribute;
			}
			public static bool operator !=(ClassInstanceAttribute lhs, ClassInstanceAttribute rhs)
			{
				return !(lhs == rhs);
			}
			public override bool Equals(object obj)
			{
				return base.Equals(obj);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			#region ICloneable Members

			/// <summary>
			/// Returns a boxed copy; callers cast it back to the struct.
			/// </summary>
			public object Clone()
			{
				return new ClassInstanceAttribute(Class, Instance, Attribute);
			}

			#endregion
		}
		/// <summary>
		/// Both paths start at 0/0/0 with the assembly name set to the RM.GetString("default")
		/// value, which DefaultProdConnPath, DefaultConsConnPath and UpdateReadonly test for.
		/// </summary>
		ClassInstanceAttribute prodConnPath = new ClassInstanceAttribute(0, 0, 0);
		ClassInstanceAttribute consConnPath = new ClassInstanceAttribute(0, 0, 0);
		string prodAssemblyName = RM.GetString("default");
		string consAssemblyName = RM.GetString("default");

		/// <summary>
		/// One bit per node: 64 nodes give a mask of 64 / 8 = 8 bytes, plus one
		/// BitStrobeNodeSettings slot per node, filled by Init.
		/// </summary>
		public const int BitStrobeNodes = 64;
		byte[] bitStrobeData = new byte[BitStrobeNodes / 8];
		BitStrobeNodeSettings[] bitStrobeNodeSettings = new BitStrobeNodeSettings[BitStrobeNodes];

		/// <summary>
		/// Raised only by the private setters, after a value actually changes; the XML constructor
		/// and Clone assign fields directly and raise nothing.
		/// </summary>
		public event ModifiedEventHandler ModifiedEvent;

		private void RaiseModifiedEvent(Modified modified)
		{
			if (ModifiedEvent != null)
				ModifiedEvent(this, new ModifiedEventArgs(modified));
		}
		public ConnectionType Type
		{
			get
			{
				return type;
			}
		}
		/// <summary>
		/// Wraps bitStrobeData in a ControlsBase.BitPool and reads the entry at index node; the
		/// callers in this class pass 0 to 63.
		/// </summary>
		public bool GetBitStrobe(int node)
		{
			return new ControlsBase.BitPool(bitStrobeData)[node];
		}
		public int ToolNode
		{
			get
			{
				return toolNode;
			}
		}
		public int TargetNode
		{
			get
			{
				return targetNode;
			}
		}
		public int PackageRate
		{
			get
			{
				return packetRate;
			}
		}
		public bool Acknowledged
		{
			get
			{
				return acknowledged;
			}
		}
		/// <summary>
		/// Builds a new EPath from the stored class, instance and attribute on every read.
		/// </summary>
		public Eds.DeviceNet.EPath ProdConnPath
		{
			get
			{
				return new Eds.DeviceNet.EPath(
					new Eds.DeviceNet.EPath.Class8(prodConnPath.Class),
					new Eds.DeviceNet.EPath.Instance8(prodConnPath.Instance),
					new Eds.DeviceNet.EPath.Attribute8(prodConnPath.Attribute)
					);
			}
		}
		public Eds.DeviceNet.EPath ConsConnPath
		{
			get
			{
				return new Eds.DeviceNet.EPath(
					new Eds.DeviceNet.EPath.Class8(consConnPath.Class),
					new Eds.DeviceNet.EPath.Instance8(consConnPath.Instance),
					new Eds.DeviceNet.EPath.Attribute8(consConnPath.Attribute)
					);
			}
		}
		/// <summary>
		/// True while the produced assembly name still equals the RM.GetString("default") value; in
		/// that state the property bag locks the class, instance and attribute entries.
		/// </summary>
		public bool DefaultProdConnPath
		{
			get
			{
				return prodAssemblyName == RM.GetString("default");
			}
		}
		public bool DefaultConsConnPath
		{
			get
			{
				return consAssemblyName == RM.GetString("default");
			}
		}
		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public byte[] GetTransmitData()
		{
			return transmitData;
		}
		/// <summary>
		/// node indexes the 64-slot array directly, so a value outside 0..63 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public BitStrobeNodeSettings GetBitStrobeNodeSettings(int node)
		{
			return bitStrobeNodeSettings[node];
		}
		public byte[] GetBitStrobeData()
		{
			return bitStrobeData;
		}
		// setters
		private void SetBitStrobe(int node, bool value)
		{
			// The current bit is checked first, so ModifiedEvent fires only when the bit flips:
			// setting all nodes to true when 60 are already set raises four events.
			ControlsBase.BitPool bits = new ControlsBase.BitPool(bitStrobeData);
			if (bits[node] == value)
				return;
			bits[node] = value;
			RaiseModifiedEvent(Modified.BitStrobe);
		}
		/// <summary>
		/// Same early-return pattern as every setter below: an equal value raises nothing.
		/// </summary>
		private void SetType(ConnectionType type)
		{
			if (this.type == type)
				return;
			this.type = type;
			RaiseModifiedEvent(Modified.Type);
		}
		private void SetToolNode(int node)
		{
			if (toolNode == node)
				return;
			toolNode = node;
			RaiseModifiedEvent(Modified.ToolNode);
		}
		private void SetTargetNode(int node)
		{
			if (targetNode == node)
				return;
			targetNode = node;
			RaiseModifiedEvent(Modified.TargetNode);
		}
		private void SetAcknowledged(bool ack)
		{
			if (acknowledged == ack)
				return;
			acknowledged = ack;
			RaiseModifiedEvent(Modified.Acknowledged);
		}

		/// <summary>
		/// A change of assembly name is reported as ProdConnPath, the same code as a change of the
		/// numbers, so listeners see one kind of produced-path change.
		/// </summary>
		private void SetProdAssemblyName(string assembly)
		{
			if (prodAssemblyName == assembly)
				return;
			prodAssemblyName = assembly;
			RaiseModifiedEvent(Modified.ProdConnPath);
		}
		private void SetConsAssemblyName(string assembly)
		{
			if (consAssemblyName == assembly)
				return;
			consAssemblyName = assembly;
			RaiseModifiedEvent(Modified.ConsConnPath);
		}
		private void SetProdConnPath(ClassInstanceAttribute prodConnPath)
		{
			if (this.prodConnPath == prodConnPath)
				return;
			this.prodConnPath = prodConnPath;
			RaiseModifiedEvent(Modified.ProdConnPath);
		}
		private void SetConsConnPath(ClassInstanceAttribute consConnPath)
		{
			if (this.consConnPath == consConnPath)
				return;
			this.consConnPath = consConnPath;
			RaiseModifiedEvent(Modified.ConsConnPath);
		}
		private void SetPacketRate(int packetRate)
		{
			if (this.packetRate == packetRate)
				return;
			this.packetRate = packetRate;
			RaiseModifiedEvent(Modified.PacketRate);
		}
		/// <summary>
		/// Equal lengths with equal bytes return without an event: a current {1,2} and a new {1,2}
		/// match byte for byte. A new {1,3}, or an array of different length such as {1}, falls
		/// through, is stored as the array passed in and raises TransmitData.
		/// </summary>
		private void SetTransmitData(byte[] transmitData)
		{
			if (this.transmitData.Length == transmitData.Length)
			{
				bool modified = false;
				for (int i = 0 ; i < transmitData.Length ; ++i)
				{
					if (this.transmitData[i] != transmitData[i])
					{
						modified = true;
					}
				}
				if (!modified)
					return;
			}
			if (this.transmitData == transmitData)
				return;
			this.transmitData = transmitData;
			RaiseModifiedEvent(Modified.TransmitData);
		}
		/// <summary>
		/// Tells a listener which setting changed.
		/// </summary>
		public class ModifiedEventArgs : EventArgs
		{
			public Modified Modified;
			public ModifiedEventArgs(Modified modified)
			{
				Modified = modified;
			}
		}
		public enum Modified
		{
			ToolNode,
			TargetNode,
			Type,
			BitStrobe,
			Acknowledged,
			ConsConnPath,
			ProdConnPath,
			PacketRate,
			TransmitData
		}
		public delegate void ModifiedEventHandler(object sender, ModifiedEventArgs args);

		// constructors
		public IOConnectionSettings()
		{
			Init();
		}
		/// <summary>
		/// Expects the reader on a connection element as written by Serialize. The attributes are
		/// read first because, once reader.Read() moves off the element, its attributes can no
		/// longer be read.
		/// </summary>
		public IOConnectionSettings(XmlReader reader)
		{
			// Init must run first so every bit-strobe slot holds a default object even without a
			// bitstrobe child, which Serialize writes only for BitStrobe connections.
			Init();
			// SetType is called here, but no handler can be attached during construction, so no
			// event is raised; a missing attribute or an unknown type name throws.
			SetType((ConnectionType)Enum.Parse(typeof(ConnectionType), reader["type"]));
			toolNode = int.Parse(reader["tool"]);
			targetNode = int.Parse(reader["device"]);
			packetRate = int.Parse(reader["rate"]);
			acknowledged = bool.Parse(reader["acknowledged"]);
			// txdata holds the text that ControlsBase.StringToBinary.ToString produced in
			// Serialize.
			transmitData = ControlsBase.StringToBinary.ToBinary(reader["txdata"]);
			// Walks the children. Produced and consumed are empty elements, and LoadBitStrobeNodes
			// reads bitstrobe up to its own end tag, so the first EndElement seen here is the end
			// tag of the connection itself.
			while (reader.Read())
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "produced")
						{
							prodAssemblyName = reader["assembly"];
							prodConnPath = new ClassInstanceAttribute(reader);
						}
						else if (reader.Name == "consumed")
						{
							consAssemblyName = reader["assembly"];
							consConnPath = new ClassInstanceAttribute(reader);
						}
						else if (reader.Name == "bitstrobe")
							LoadBitStrobeNodes(reader);
						break;
					case XmlNodeType.EndElement:
						return;
				}
		}
		/// <summary>
		/// Reads the mask from the data attribute, then each nodeN child: for node12 the name minus
		/// "node" is "12", so slot 12 is replaced.
		/// </summary>
		private void LoadBitStrobeNodes(XmlReader reader)
		{
			bitStrobeData = ControlsBase.StringToBinary.ToBinary(reader["data"]);
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Elements whose name does not start with node are passed over.
						if (!reader.Name.StartsWith("node"))
							break;
						// A bad index such as node64 or nodex, or a failure while reading that
						// node, is swallowed, and the slot keeps the default object that Init put
						// there.
						try
						{
							bitStrobeNodeSettings[int.Parse(reader.Name.Substring("node".Length))] = new BitStrobeNodeSettings(reader);
						}
						catch (Exception)
						{
							// ignore, it's not important
						}
						break;
					// Only the bitstrobe end tag stops the loop; other end tags are passed over.
					case XmlNodeType.EndElement:
						if (reader.Name == "bitstrobe")
							return;
						break;
				}
			}
		}
		/// <summary>
		/// Fills all 64 slots with default settings, because Serialize, Clone and
		/// GetBitStrobeNodeSettings use the slots without null checks.
		/// </summary>
		private void Init()
		{
			for (int i = 0 ; i < bitStrobeNodeSettings.Length ; ++i)
				bitStrobeNodeSettings[i] = new BitStrobeNodeSettings();
		}

		// serializer
		public void Serialize(XmlWriter writer)
		{
			// The attribute names must match those the XML constructor reads; renaming any of them
			// breaks loading of saved files.
			writer.WriteStartElement("connection");
			writer.WriteAttributeString("type", Type.ToString());
			writer.WriteAttributeString("tool", toolNode.ToString());
			writer.WriteAttributeString("device", targetNode.ToString());
			writer.WriteAttributeString("rate", packetRate.ToString());
			writer.WriteAttributeString("acknowledged", acknowledged.ToString());
			writer.WriteAttributeString("txdata", ControlsBase.StringToBinary.ToString(transmitData));
			prodConnPath.Serialize(writer, "produced", prodAssemblyName);
			consConnPath.Serialize(writer, "consumed", consAssemblyName);
			// The mask and per-node paths are written only for BitStrobe, so after a reload any
			// other type has a zero mask and default node settings.
			if (Type == ConnectionType.BitStrobe)
			{
				writer.WriteStartElement("bitstrobe");
				writer.WriteAttributeString("data", ControlsBase.StringToBinary.ToString(bitStrobeData));
				for (int i = 0 ; i < bitStrobeNodeSettings.Length ; ++i)
					bitStrobeNodeSettings[i].Serialize(writer, string.Format("node{0}", i));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		/// <summary>
		/// Builds the editable property list for the connection's current type, and maps each get
		/// and set, by property name and category, back onto the connection's fields and setters.
		/// </summary>
		private class PropertyBag : ControlsBase.CanPropertyBag
		{
			IOConnectionSettings connection;
			/// <summary>
			/// Kept so UpdateReadonly can toggle them; they stay null when the connection type
			/// leaves out that group, hence the null checks there.
			/// </summary>
			ControlsBase.PropertySpec consumedClassPs;
			ControlsBase.PropertySpec consumedInstancePs;
			ControlsBase.PropertySpec consumedAttributePs;
			ControlsBase.PropertySpec producedClassPs;
			ControlsBase.PropertySpec producedInstancePs;
			ControlsBase.PropertySpec producedAttributePs;
			public PropertyBag(IOConnectionSettings connection)
			{
				this.connection = connection;
				// connection
				int nConn = 0;
				// nConn numbers the categories in order; the path, bit-strobe and data categories
				// are that digit followed by a text, which OnGetValue and OnSetValue strip with
				// Substring(1). For Poll they run 1 node, 2 connection, 3 produced, 4 consumed, 5
				// data.
				nConn++;
				string nConnStr = string.Format(RM.GetString("properties.Node"), nConn);
				Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.toolNode"), typeof(string), nConnStr, RM.GetString("properties.desc.toolNode"), new BraveNex.NodeNumberTypeConverter(0, 63)));
				ControlsBase.PropertySpec ps = new ControlsBase.PropertySpec(RM.GetString("properties.targetNode"), typeof(string), nConnStr, RM.GetString("properties.desc.targetNode"), new BraveNex.NodeNumberTypeConverter(0, 63));
				// A BitStrobe connection has no editable target node.
				ps.ReadOnly = connection.Type == ConnectionType.BitStrobe;
				Properties.Add(ps);
				nConn++;
				nConnStr = string.Format(RM.GetString("properties.connection"), nConn);
				Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.type"), typeof(ConnectionType), nConnStr, RM.GetString("properties.desc.type"), null));
				Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.packetRate(ms)"), typeof(string), nConnStr, RM.GetString("properties.desc.packetRate(ms)"), null));
				ps = new ControlsBase.PropertySpec(RM.GetString("properties.acknowledged"), typeof(bool), nConnStr, RM.GetString("properties.desc.acknowledged"), null);
				// Acknowledged is editable only for Cyclic and ChangeOfState.
				ps.ReadOnly = connection.Type != ConnectionType.Cyclic && connection.Type != ConnectionType.ChangeOfState;
				Properties.Add(ps);
				// Every type except BitStrobe gets a produced path group.
				if (connection.Type == ConnectionType.ChangeOfState || connection.Type == ConnectionType.Cyclic || connection.Type == ConnectionType.Poll)
				{
					nConn++;
					nConnStr = nConn.ToString() + RM.GetString("properties.producedConnectionPath");
					Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.assembly"), typeof(string), nConnStr, string.Empty, new AssemblyObjectTypeConverter()));
					producedClassPs = new ControlsBase.PropertySpec(RM.GetString("properties.class"), typeof(string), nConnStr, string.Empty, null);
					Properties.Add(producedClassPs);
					producedInstancePs = new ControlsBase.PropertySpec(RM.GetString("properties.instance"), typeof(string), nConnStr, string.Empty, null);
					Properties.Add(producedInstancePs);
					producedAttributePs = new ControlsBase.PropertySpec(RM.GetString("properties.attribute"), typeof(string), nConnStr, string.Empty, null);
					Properties.Add(producedAttributePs);
				}
				// Only Poll gets a consumed path group.
				if (connection.Type == ConnectionType.Poll)
				{
					nConn++;
					nConnStr = nConn.ToString() + RM.GetString("properties.consumedConnectionPath");
					Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.assembly"), typeof(string), nConnStr, string.Empty, new AssemblyObjectTypeConverter()));
					consumedClassPs = new ControlsBase.PropertySpec(RM.GetString("properties.class"), typeof(string), nConnStr, string.Empty, null);
					Properties.Add(consumedClassPs);
					consumedInstancePs = new ControlsBase.PropertySpec(RM.GetString("properties.instance"), typeof(string), nConnStr, string.Empty, null);
					Properties.Add(consumedInstancePs);
					consumedAttributePs = new ControlsBase.PropertySpec(RM.GetString("properties.attribute"), typeof(string), nConnStr, string.Empty, null);
					Properties.Add(consumedAttributePs);
				}
				// BitStrobe gets one all-nodes switch plus 64 per-node entries named with the node
				// number appended, 65 entries in all.
				if (connection.Type == ConnectionType.BitStrobe)
				{
					nConn++;
					nConnStr = nConn.ToString() + RM.GetString("properties.bitStrobe");
					Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.allNodes"), typeof(bool), nConnStr, string.Empty, null));
					for (int i = 0; i < IOConnectionSettings.BitStrobeNodes; i++)
						Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.nodeNo")+i.ToString() , typeof(bool), nConnStr, string.Empty, null));
				}
				// Only Poll gets the transmit data entry.
				if (connection.Type == ConnectionType.Poll)
				{
					nConn++;
					nConnStr = nConn.ToString() + RM.GetString("Data2");
					Properties.Add(new ControlsBase.PropertySpec(RM.GetString("column.transmit"), typeof(string), nConnStr, string.Empty, null));
				}
				// Applies the assembly-name locks to the path specs just created.
				UpdateReadonly();
			}
			// get
			protected override void OnGetValue(ControlsBase.PropertySpecEventArgs e)
			{
				string name = e.Property.Name;
				// Drops the leading category digit: "3" followed by the produced path text leaves
				// the produced path text. Grouped entries are matched on this suffix, because the
				// assembly, class, instance and attribute names repeat in the produced and
				// consumed groups.
				string nConnStr = e.Property.Category.Substring(1);
				if (name == RM.GetString("properties.toolNode"))
				{
					e.Value = connection.toolNode.ToString();
				}
				else if (name == RM.GetString("properties.targetNode"))
				{
					e.Value = connection.targetNode.ToString();
				}
				else if (name == RM.GetString("properties.type"))
				{
					e.Value = connection.Type;
				}
				else if (name == RM.GetString("properties.packetRate(ms)"))
				{
					e.Value = connection.packetRate.ToString();
				}
				else if (name == RM.GetString("properties.acknowledged"))
				{
					e.Value = connection.acknowledged;
				}
				else if (nConnStr == RM.GetString("properties.producedConnectionPath"))
				{
					if (name == RM.GetString("properties.assembly"))
						e.Value = connection.prodAssemblyName;
					if (name == RM.GetString("properties.class"))
						e.Value = connection.prodConnPath.Class.ToString();
					else if (name == RM.GetString("properties.instance"))
						e.Value = connection.prodConnPath.Instance.ToString();
					else if (name == RM.GetString("properties.attribute"))
						e.Value = connection.prodConnPath.Attribute.ToString();
				}
				else if (nConnStr == RM.GetString("properties.consumedConnectionPath"))
				{
					if (name == RM.GetString("properties.assembly"))
						e.Value = connection.consAssemblyName;
					if (name == RM.GetString("properties.class"))
						e.Value = connection.consConnPath.Class.ToString();
					else if (name == RM.GetString("properties.instance"))
						e.Value = connection.consConnPath.Instance.ToString();
					else if (name == RM.GetString("properties.attribute"))
						e.Value = connection.consConnPath.Attribute.ToString();
				}
				else if (nConnStr == RM.GetString("Data2"))
				{
					if (name == RM.GetString("column.transmit"))
						e.Value = ControlsBase.StringToBinary.ToString(connection.transmitData);
				}
				else if (nConnStr == RM.GetString("properties.bitStrobe"))
				{
					if (name == RM.GetString("properties.allNodes"))
					{
						// All nodes reads true only when every one of the 64 bits is set; the loop
						// stops at the first clear bit.
						bool bit = true;
						for (int i = 0; i < IOConnectionSettings.BitStrobeNodes; i++)
						{
							if (connection.GetBitStrobe(i) == false)
							{
								bit = false;
								break;
							}
						}
						e.Value = bit;
					}
					else if (name.StartsWith(RM.GetString("properties.nodeNo")))
					{
						// The text after the nodeNo prefix is the index, so the prefix followed by
						// 7 reads node 7; text that does not parse reads as false.
						string snode = name.Substring(RM.GetString("properties.nodeNo").Length);
						try
						{
							int node = int.Parse(snode);
							e.Value = connection.GetBitStrobe(node);
						}
						catch
						{
							e.Value = false;
						}
					}
				}
			}

			// set
			protected override void OnSetValue(ControlsBase.PropertySpecEventArgs e)
			{
				string name = e.Property.Name;
				string nConnStr = e.Property.Category.Substring(1);
				if (name == RM.GetString("properties.toolNode"))
				{
					// int.Parse throws on non-numeric text, and nothing here catches it.
					connection.SetToolNode(int.Parse((string)e.Value));
				}
				else if (name == RM.GetString("properties.targetNode"))
				{
					connection.SetTargetNode(int.Parse((string)e.Value));
				}
				else if (name == RM.GetString("properties.type"))
				{
					connection.SetType((ConnectionType)e.Value);
					// Changing the type changes which entries exist, so a new bag is built for the
					// updated connection and handed to RaiseReplaced.
					RaiseReplaced(new PropertyBag(connection));
				}
				else if (name == RM.GetString("properties.packetRate(ms)"))
				{
					connection.SetPacketRate(int.Parse((string)e.Value));
				}
				else if (name == RM.GetString("properties.acknowledged"))
				{
					connection.SetAcknowledged((bool)e.Value);
				}
				else if (nConnStr == RM.GetString("properties.producedConnectionPath"))
				{
					// A copy of the struct: one field is changed on the copy, and SetProdConnPath
					// stores it only if it differs from the current path.
					ClassInstanceAttribute prodConnPath = connection.prodConnPath;
					if (name == RM.GetString("properties.assembly"))
					{
						connection.SetProdAssemblyName((string)e.Value);
						// A new assembly name can lock or unlock the class, instance and attribute
						// entries.
						UpdateReadonly();
					}
					else if (name == RM.GetString("properties.class"))
					{
						prodConnPath.Class = int.Parse((string)e.Value);
						connection.SetProdConnPath(prodConnPath);
					}
					else if (name == RM.GetString("properties.instance"))
					{
						prodConnPath.Instance = int.Parse((string)e.Value);
						connection.SetProdConnPath(prodConnPath);
					}
					else if (name == RM.GetString("properties.attribute"))
					{
						prodConnPath.Attribute = int.Parse((string)e.Value);
						connection.SetProdConnPath(prodConnPath);
					}
				}
				else if (nConnStr == RM.GetString("properties.consumedConnectionPath"))
				{
					// Same copy-and-set pattern as the produced path above.
					ClassInstanceAttribute consConnPath = connection.consConnPath;
					if (name == RM.GetString("properties.assembly"))
					{
						connection.SetConsAssemblyName((string)e.Value);
						UpdateReadonly();
					}
					else if (name == RM.GetString("properties.class"))
					{
						consConnPath.Class = int.Parse((string)e.Value);
						connection.SetConsConnPath(consConnPath);
					}
					else if (name == RM.GetString("properties.instance"))
					{
						consConnPath.Instance = int.Parse((string)e.Value);
						connection.SetConsConnPath(consConnPath);
					}
					else if (name == RM.GetString("properties.attribute"))
					{
						consConnPath.Attribute = int.Parse((string)e.Value);
						connection.SetConsConnPath(consConnPath);
					}
				}
				else if (nConnStr == RM.GetString("Data2"))
				{
					if (name == RM.GetString("column.transmit"))
						connection.SetTransmitData(ControlsBase.StringToBinary.ToBinary((string)e.Value));
				}
				else if (nConnStr == RM.GetString("properties.bitStrobe"))
				{
					if (name == RM.GetString("properties.allNodes"))
					{
						// Sets each of the 64 bits in turn; each SetBitStrobe raises its own event
						// only when that bit flips.
						for (int i = 0; i < IOConnectionSettings.BitStrobeNodes; i++)
							connection.SetBitStrobe(i, (bool)e.Value);
						// Called once after the loop, because all 64 node entries can change
						// together.
						RaisePropertyChanged();
					}
					else if (name.StartsWith(RM.GetString("properties.nodeNo")))
					{
						string snode = name.Substring(RM.GetString("properties.nodeNo").Length);
						// An unparsable node number, or any exception from the cast or the setter,
						// is swallowed.
						try
						{
							int node = int.Parse(snode);
							connection.SetBitStrobe(node, (bool)e.Value);
						}
						catch
						{
						}
					}
				}
			}
			/// <summary>
			/// Locks class, instance and attribute while the assembly name equals the
			/// RM.GetString("default") value, separately for the consumed and produced groups, then
			/// calls RaisePropertyChanged.
			/// </summary>
			private void UpdateReadonly()
			{
				bool isDefault = connection.consAssemblyName == RM.GetString("default");
				if (consumedClassPs != null)
					consumedClassPs.ReadOnly = isDefault;
				if (consumedInstancePs != null)
					consumedInstancePs.ReadOnly = isDefault;
				if (consumedAttributePs != null)
					consumedAttributePs.ReadOnly = isDefault;
				isDefault = connection.prodAssemblyName == RM.GetString("default");
				if (producedClassPs != null)
					producedClassPs.ReadOnly = isDefault;
				if (producedInstancePs != null)
					producedInstancePs.ReadOnly = isDefault;
				if (producedAttributePs != null)
					producedAttributePs.ReadOnly = isDefault;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Produced path for one strobed node: an assembly name plus class, instance and attribute,
		/// with the same default-name rule and change events as the connection-level paths.
		/// </summary>
		public class BitStrobeNodeSettings : ControlsBase.IHaveProperties, ICloneable
		{
			ClassInstanceAttribute prodConnPath = new ClassInstanceAttribute(0, 0, 0);
			string prodAssemblyName = RM.GetString("default");
			public enum Modified
			{
				ConsConnPath,
				ProdConnPath
			}
			public class ModifiedEventArgs : EventArgs
			{
				public Modified Modified;
				public ModifiedEventArgs(Modified modified)
				{
					Modified = modified;
				}
			}
			public delegate void ModifiedEventHandler(object sender, ModifiedEventArgs args);
			public event ModifiedEventHandler ModifiedEvent;

			private void RaiseModifiedEvent(Modified modified)
			{
				if (ModifiedEvent != null)
					ModifiedEvent(this, new ModifiedEventArgs(modified));
			}
			public BitStrobeNodeSettings()
			{
			}
			/// <summary>
			/// Expects the reader on a nodeN element. It reads the prodconnpath child and returns
			/// at the first end tag, which is the node's own, because prodconnpath is written as an
			/// empty element.
			/// </summary>
			public BitStrobeNodeSettings(XmlReader reader)
			{
				string name = reader.Name;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == "prodconnpath")
							{
								prodAssemblyName = reader["assembly"];
								prodConnPath = new ClassInstanceAttribute(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			public bool DefaultProdConnPath
			{
				get
				{
					return prodAssemblyName == RM.GetString("default");
				}
			}
			public Eds.DeviceNet.EPath ProdConnPath
			{
				get
				{
					return new Eds.DeviceNet.EPath(
						new Eds.DeviceNet.EPath.Class8(prodConnPath.Class),
						new Eds.DeviceNet.EPath.Instance8(prodConnPath.Instance),
						new Eds.DeviceNet.EPath.Attribute8(prodConnPath.Attribute)
						);
				}
			}
			// setters
			private void SetProdAssemblyName(string assembly)
			{
				if (prodAssemblyName == assembly)
					return;
				prodAssemblyName = assembly;
				RaiseModifiedEvent(Modified.ProdConnPath);
			}
			private void SetProdConnPath(ClassInstanceAttribute prodConnPath)
			{
				if (this.prodConnPath == prodConnPath)
					return;
				this.prodConnPath = prodConnPath;
				RaiseModifiedEvent(Modified.ProdConnPath);
			}
			// serializer
			public void Serialize(XmlWriter writer, string name)
			{
				// Writes nodeN holding one prodconnpath element with assembly, class, instance and
				// attribute attributes, the shape the XmlReader constructor reads.
				writer.WriteStartElement(name);
				writer.WriteStartElement("prodconnpath");
				writer.WriteAttributeString("assembly", prodAssemblyName);
				prodConnPath.Serialize(writer);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			/// <summary>
			/// Edits one node's produced path; all four entries share one category.
			/// </summary>
			private class PropertyBag : ControlsBase.CanPropertyBag
			{
				BitStrobeNodeSettings settings;
				ControlsBase.PropertySpec classPs;
				ControlsBase.PropertySpec instancePs;
				ControlsBase.PropertySpec attributePs;
				public PropertyBag(BitStrobeNodeSettings settings)
				{
					this.settings = settings;
					Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.assembly"), typeof(string), RM.GetString("properties.desc.assembly"), string.Empty, new AssemblyObjectTypeConverter()));
					classPs = new ControlsBase.PropertySpec(RM.GetString("properties.class"), typeof(string), RM.GetString("properties.desc.assembly"), string.Empty, new ControlsBase.NumberTypeConverter(256));
					Properties.Add(classPs);
					instancePs = new ControlsBase.PropertySpec(RM.GetString("properties.instance"), typeof(string), RM.GetString("properties.desc.assembly"), string.Empty, new ControlsBase.NumberTypeConverter(256));
					Properties.Add(instancePs);
					attributePs = new ControlsBase.PropertySpec(RM.GetString("properties.attribute"), typeof(string), RM.GetString("properties.desc.assembly"), string.Empty, new ControlsBase.NumberTypeConverter(256));
					Properties.Add(attributePs);
					// Class, instance and attribute start locked while the assembly name is the
					// default value.
					UpdateReadonly();
				}
				protected override void OnGetValue(ControlsBase.PropertySpecEventArgs e)
				{
					string name = e.Property.Name;
					if (name == RM.GetString("properties.assembly"))
						e.Value = settings.prodAssemblyName;
					else if (name == RM.GetString("properties.class"))
						e.Value = settings.prodConnPath.Class.ToString();
					else if (name == RM.GetString("properties.instance"))
						e.Value = settings.prodConnPath.Instance.ToString();
					else if (name == RM.GetString("properties.attribute"))
						e.Value = settings.prodConnPath.Attribute.ToString();
				}
				protected override void OnSetValue(ControlsBase.PropertySpecEventArgs e)
				{
					string name = e.Property.Name;
					// A struct copy, changed in one field and passed back so the setter can skip
					// an unchanged path.
					ClassInstanceAttribute prodConnPath = settings.prodConnPath;
					if (name == RM.GetString("properties.assembly"))
					{
						settings.SetProdAssemblyName((string)e.Value);
						UpdateReadonly();
					}
					else if (name == RM.GetString("properties.class"))
					{
						prodConnPath.Class = int.Parse((string)e.Value);
						settings.SetProdConnPath(prodConnPath);
					}
					else if (name == RM.GetString("properties.instance"))
					{
						prodConnPath.Instance = int.Parse((string)e.Value);
						settings.SetProdConnPath(prodConnPath);
					}
					else if (name == RM.GetString("properties.attribute"))
					{
						prodConnPath.Attribute = int.Parse((string)e.Value);
						settings.SetProdConnPath(prodConnPath);
					}
				}
				/// <summary>
				/// Unlike the connection bag, all three specs always exist here, so there are no
				/// null checks.
				/// </summary>
				private void UpdateReadonly()
				{
					bool isDefault = settings.prodAssemblyName == RM.GetString("default");
					classPs.ReadOnly = isDefault;
					instancePs.ReadOnly = isDefault;
					attributePs.ReadOnly = isDefault;
					RaisePropertyChanged();
				}
			}

			/// <summary>
			/// Returns a new bag on every read, bound to this node's settings.
			/// </summary>
			public ControlsBase.CanPropertyBag Property
			{
				get
				{
					return new PropertyBag(this);
				}
			}
			/// <summary>
			/// Copies the path and the assembly name; event subscribers are not carried over.
			/// </summary>
			public object Clone()
			{
				BitStrobeNodeSettings settings = new BitStrobeNodeSettings();
				settings.prodConnPath = (ClassInstanceAttribute)prodConnPath.Clone();
				settings.prodAssemblyName = prodAssemblyName;
				return settings;
			}
		}
		#region IHaveProperties Members

		/// <summary>
		/// A new bag on every read, built for the connection type current at that moment.
		/// </summary>
		public ControlsBase.CanPropertyBag Property
		{
			get
			{
				return new PropertyBag(this);
			}
		}

		#endregion
		#region ICloneable Members

		/// <summary>
		/// Deep copy: the arrays are cloned and each node's settings are cloned, so edits to the
		/// copy never reach the original. Strings are shared since they are immutable, and
		/// ModifiedEvent handlers are not copied.
		/// </summary>
		public object Clone()
		{
			// The constructor's Init fills node slots that the loop below replaces with clones.
			IOConnectionSettings clone = new IOConnectionSettings();
			clone.toolNode = toolNode;
			clone.targetNode = targetNode;
			clone.type = type;
			clone.packetRate = packetRate;
			clone.acknowledged = acknowledged;
			clone.transmitData = (byte[])transmitData.Clone();
			clone.prodAssemblyName = prodAssemblyName;
			clone.prodConnPath = (ClassInstanceAttribute)prodConnPath.Clone();
			clone.consAssemblyName = consAssemblyName;
			clone.consConnPath = (ClassInstanceAttribute)consConnPath.Clone();
			clone.bitStrobeData = (byte[])bitStrobeData.Clone();
			clone.bitStrobeNodeSettings = new BitStrobeNodeSettings[BitStrobeNodes];
			for (int i = 0 ; i < BitStrobeNodes ; ++i)
				clone.bitStrobeNodeSettings[i] = (BitStrobeNodeSettings)bitStrobeNodeSettings[i].Clone();
			return clone;
		}

		#endregion
	}
}
