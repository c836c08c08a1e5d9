/*
 * Keeps the devices of one CAN bus, converts each device's identity, COB-IDs, SDO slots and PDO
 * mappings to XML and back, and shows them in a property grid. BusInfo owns the collection. It
 * hooks each device's Changed event when the device is inserted and re-raises it, and it caches an
 * IDeviceInfo array sorted by node until the collection changes. Device keeps identity values with
 * their own valid flags next to a DeviceInfoProxy, which carries the node number and the
 * communication settings. Grid edits run as a transaction: PropertyBag asks the owning bus for a
 * copy in which only the edited device is cloned, applies the edit to that clone, then hands the
 * copy to BusInfoChanged subscribers and replaces its own bag.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.IO;
using System.Collections;
using System.Text;
using System.Xml;
using log4net;


using Eds.ObjDir;

using EdsReader = Eds.ObjDir.EdsReader;
using ControlsBase;

using System.Globalization;
using Eds;
using Eds.DeviceNet.Collections;

namespace CanOpenProtocol
{
	/// <summary>
	/// Owns the devices of one bus. A device's CurrentBusInfo points back at the bus holding it:
	/// AddDevice and InsertDevice set it, and removal or Clear sets it to null.
	/// </summary>
	public class BusInfo : IBusInfo
	{
        /// <summary>
        /// Cache for GetDeviceInfos. Null means it must be rebuilt, and InvalidateDeviceList sets
        /// it to null on every insert, removal and clear.
        /// </summary>
        private IDeviceInfo[] deviceList;
		private Collections.DeviceCollection devices = new Collections.DeviceCollection();
	
	
		public Device[] Devices
		{
			get
			{
                // Copying into a new array gives callers a snapshot they can iterate while devices
                // are unhooked, as Devices_Clearing does. Changing the array does not change the
                // bus.
                int count = devices.Count;
				Device[] actValue = new Device[count];
				for(int r=0;r<count;r++)
					actValue[r] = devices[r];
				return actValue;
			}
		}
	
		/// <summary>
		/// Payload of DeviceInserted and DeviceRemoved. Index is the collection position the device
		/// was put at or taken from.
		/// </summary>
		public class DeviceEventArgs : EventArgs
		{
			public int Index;
			public Device Device;
			public DeviceEventArgs(int index, Device device)
			{
				Index = index;
				Device = device;
			}
		}
	
		public delegate void DeviceEventHandler(object sender, DeviceEventArgs args);

		public event DeviceEventHandler DeviceInserted;
		public event DeviceEventHandler DeviceRemoved;
		public event EventHandler DevicesCleared;
	
		/// <summary>
		/// The index returned by Add is passed on, so DeviceInserted reports where the device
		/// landed. Hooking Changed and raising the event happen in Devices_Inserted, which is
		/// called directly here rather than from a collection event.
		/// </summary>
		public void AddDevice(Device device)
		{
            int index = devices.Add(device);
            device.CurrentBusInfo = this;
            Devices_Inserted(index, device);
		}
	
		/// <summary>
		/// Ownership is set before Devices_Inserted runs, so DeviceInserted handlers already see
		/// device.CurrentBusInfo pointing at this bus.
		/// </summary>
		public void InsertDevice(int index, Device device)
		{
			devices.Insert(index, device);
            device.CurrentBusInfo = this;
			Devices_Inserted(index, device);
		}
	
		/// <summary>
		/// Unhooking Changed, raising DeviceRemoved and dropping the cached list are left to
		/// Devices_Removing, which the constructor subscribes to the collection's Removing event.
		/// The property editor selection is cleared so the grid no longer shows the removed device.
		/// </summary>
		public void RemoveDevice(Device device)
		{
			devices.Remove(device);
            device.CurrentBusInfo = null;
            if (ControlsBase.CommonWindows.Instance.PropertyEditor != null)
                ControlsBase.CommonWindows.Instance.PropertyEditor.SelectProperties(null);
		}
	
		public void RemoveDeviceAt(int index)
		{
            // The owner link is cleared before RemoveAt, while the index still addresses the
            // device being removed.
            devices[index].CurrentBusInfo = null;

			devices.RemoveAt(index);
            if (ControlsBase.CommonWindows.Instance.PropertyEditor != null)
                ControlsBase.CommonWindows.Instance.PropertyEditor.SelectProperties(null);
		}
	
	
	
		/// <summary>
		/// Only clear and remove notifications are subscribed, not inserts. That is why AddDevice
		/// and InsertDevice call Devices_Inserted themselves.
		/// </summary>
		public BusInfo()
		{
			devices.Clearing += new CollectionWithEvents.CollectionClear(Devices_Clearing);
			devices.Cleared += new CollectionWithEvents.CollectionClear(devices_Cleared);
			devices.Removing += new CollectionWithEvents.CollectionChange(Devices_Removing);
		}
	
		/// <summary>
		/// Runs before the collection empties: each device has Changed unhooked and its owner
		/// cleared. A clear raises no DeviceRemoved events; listeners get a single DevicesCleared
		/// afterwards through devices_Cleared.
		/// </summary>
		private void Devices_Clearing()
		{
			foreach(Device device in Devices)
			{
                device.Changed -= Device_Changed;
                device.CurrentBusInfo = null;
                InvalidateDeviceList();
			}
		}

		private void devices_Cleared()
		{
			RaiseDevicesCleared();
		}

		/// <summary>
		/// Hooks the device so its Changed events come out of DeviceChanged, tells listeners, then
		/// drops the cached sorted list because the set of devices grew.
		/// </summary>
		private void Devices_Inserted(int index, object value)
		{
			Device	device = (Device)value;
			device.Changed += new Device.DeviceEventHandler(Device_Changed);
			RaiseDeviceInserted(index, device);
            InvalidateDeviceList();
		}

		/// <summary>
		/// Mirror of Devices_Inserted. Delegates compare by target and method, so removing a new
		/// delegate for the same Device_Changed still unhooks the one added there.
		/// </summary>
		private void Devices_Removing(int index, object value)
		{
			Device	device = (Device)value;
			device.Changed -= new Device.DeviceEventHandler(Device_Changed);
			RaiseDeviceRemoved(index, device);
            InvalidateDeviceList();
		}

		/// <summary>
		/// Single subscription point for changes to any device on this bus; the device is passed as
		/// sender.
		/// </summary>
		public event Device.DeviceEventHandler DeviceChanged;

		private void Device_Changed(Device sender, Device.ChangedElement changed)
		{
			if(DeviceChanged != null)
			{
				DeviceChanged(sender, changed);
			}
		}

		private void RaiseDeviceInserted(int index, Device device)
		{
			if(DeviceInserted != null)	DeviceInserted(this, new DeviceEventArgs(index, device));
		}
	
		private void RaiseDeviceRemoved(int index, Device device)
		{
			if(DeviceRemoved != null)	DeviceRemoved(this, new DeviceEventArgs(index, device));
		}
	
		private void RaiseDevicesCleared()
		{
			if(DevicesCleared != null) DevicesCleared(this, new EventArgs());
		}

		/// <summary>
		/// Writes each device as a sibling Device element, in collection order and without an
		/// enclosing root element. Load reads that fragment back.
		/// </summary>
		public string Save()
		{
			StringWriter	stringWriter = new StringWriter();
			XmlTextWriter	writer = new XmlTextWriter(stringWriter);
			writer.Formatting = Formatting.Indented;
	
			foreach(Device device in Devices)
				device.Save(writer);
	
			writer.Close();

			return stringWriter.ToString();
		}

		/// <summary>
		/// Parses the fragment written by Save. The fragment context with XmlNodeType.Element lets
		/// the reader accept several top-level Device elements. The reader starts at NodeType None,
		/// so the first pass takes the default branch and reads the first node. The loop ends when
		/// Read returns false at end of input.
		/// </summary>
		public void Load(string xmlString)
		{
			XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
			XmlTextReader	reader = new XmlTextReader(xmlString, XmlNodeType.Element, context);
	
			while(true)
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						// The Device constructor consumes the Device element, so this branch
						// continues without reading, while any other element advances one node.
						// AddDevice runs before ApplyPredefMscs, so the predefined values already
						// raise Changed through the bus-level DeviceChanged event.
						if(reader.Name == "Device")
						{
							try
							{
								Device	device = new Device(reader);
								try
								{
									AddDevice(device);
									if (ApplicationSettings.Settings.Instance.BusInfoApplyPredefOnStartup)
									{
										device.ApplyPredefMscs();
									}
								}
								catch(Exception Ex)
								{
									// A failure while adding the device or applying predefined
									// values is printed to the message window under the localized
									// bus-info caption, and the loop moves on to the next node.
									CommonWindows.Instance.MessageWindow.Print(RM.GetString("window.BusInfo"), -1, -1, Ex.Message);
								}
							}
							catch(System.Exception)
							{
							}
						}
						else 
						{
							reader.Read();
						}
						continue;
	
					default:
						if(!reader.Read()) return;
						continue;

				}
			}
		}
	
        private void InvalidateDeviceList()
        {
            deviceList = null;
        }

        /// <summary>
        /// While the cache is set, every caller gets the same array instance, and so the same
        /// order. Only inserts, removals and clears drop the cache.
        /// </summary>
        public IDeviceInfo[] GetDeviceInfos()
        {
            if(deviceList != null)
                return deviceList;
            
            // create sorted list of all devices so that all clients see the same order of devices
            ArrayList list = new ArrayList();
            foreach(Device device in devices)
                list.Add(device.DeviceInfo);

            // Sorts by node number. For example, nodes 5, -1 and 2 come out as -1, 2, 5, since an
            // unknown node is stored as -1. ArrayList.Sort is not stable, so devices sharing a
            // node number have no fixed relative order.
            IComparer comp = new NodeSorter();
            list.Sort(comp);

            return deviceList = (IDeviceInfo[])list.ToArray(typeof(IDeviceInfo));
        }

        /// <summary>
        /// Orders IDeviceInfo entries by ascending Node and puts a null entry before any non-null
        /// one.
        /// </summary>
        private class NodeSorter : IComparer
        {

            int IComparer.Compare(object xx, object yy)
            {
                IDeviceInfo x = (IDeviceInfo)xx;
                IDeviceInfo y = (IDeviceInfo)yy;

                if(x == null)
                    return -1;

                if(y == null)
                    return 1;

                if(x.Node < y.Node)
                    return -1;
                else if(x.Node == y.Node)
                    return 0;
                
                return 1;
            }
        }



        /// <summary>
        /// task: create a copy of a device info bus and replace changeDevice by a copy to which
        /// client modifications are applied before the end of the transaction, takes care that this
        /// device can be identified in the copy.
        /// </summary>
        /// <param name="changeDevice"></param>
        /// <returns></returns>
        private Device CopyBusInfo(Device changeDevice)
        {
            // The copy receives the same Device objects as this bus, except changeDevice, which is
            // cloned. Every device placed in the copy, shared ones included, gets CurrentBusInfo
            // pointed at the copy. Only the original changeDevice keeps referring to this bus.
            BusInfo busInfo = new BusInfo(); // result
            Device found = null;

            foreach(Device device in devices)
            {
                Device newDevice;
                // `==` is reference equality here, because Device overrides Equals but not the
                // operator. The clone keeps the original's objNumber, so Equals still matches it
                // with the original afterwards.
                if(device == changeDevice)
                {
                    newDevice = (Device)device.Clone();
                    found = newDevice;
                }
                else
                {
                    newDevice = device;
                }

                newDevice.CurrentBusInfo = busInfo;
                // Adding straight to the copy's collection bypasses AddDevice and
                // Devices_Inserted. That is why the Changed hookup is moved by hand just below,
                // from this bus's relay to the copy's.
                busInfo.devices.Add(newDevice);

                // update event handlers to new bus info object
                newDevice.Changed -= new Device.DeviceEventHandler(Device_Changed);
                newDevice.Changed += new Device.DeviceEventHandler(busInfo.Device_Changed);
            }

            // we are rudely simply copying references to the client handlers!
            if(DeviceChanged != null)
                busInfo.DeviceChanged = (Device.DeviceEventHandler)DeviceChanged.Clone();

            if(DeviceInserted != null)
                busInfo.DeviceInserted = (DeviceEventHandler)DeviceInserted.Clone();

            if(DeviceRemoved != null)
                busInfo.DeviceRemoved = (DeviceEventHandler)DeviceRemoved.Clone();

            if(DevicesCleared != null)
                busInfo.DevicesCleared = (EventHandler)DevicesCleared.Clone();

            // Null when changeDevice is not on this bus. Otherwise it is the clone, which
            // PrepareForChanges hands to the property bag for editing.
            return found;
        }


        /// <summary>
        /// Raised from PropertyBag.ApplyChanges with the edited copy of the bus as sender and the
        /// original device as the second argument.
        /// </summary>
        public event BusInfoEventHandler BusInfoChanged;

        /// <summary>
        /// One device on the bus. Vendor, product, revision, serial and device type each have a
        /// flag that stays false until their setter first runs, and Save writes only valid values.
        /// Node number, COB-IDs, SDO and PDO settings and the block-transfer options live in
        /// deviceInfo. Setters raise Changed with a ChangedElement naming what moved, and most skip
        /// the event when the value is unchanged.
        /// </summary>
        public class Device : IHaveProperties, IComparable
        {
         
            /// <summary>
            /// Set by BusInfo when the device is added and reassigned by CopyBusInfo. It is null
            /// for a device on no bus, and then the property bag drops edits.
            /// </summary>
            public BusInfo CurrentBusInfo;

            private uint vendorID;
            private bool vendorIDValid = false;
            private uint deviceType;
            private bool deviceTypeValid = false;
            private string edsFileName = string.Empty;
            private string ccdFileName = string.Empty;
            private uint productCode;
            private bool productCodeValid = false;
            private uint revisionNumber;
            private bool revisionNumberValid = false;
            private uint serialNumber;
            private bool serialNumberValid = false;
            /// <summary>
            /// Static fields are initialized before any instance, so the first Device gets 1 and
            /// each later one the next number. This number is the identity used by CompareTo and
            /// Equals, and Clone keeps it.
            /// </summary>
            private int objNumber = nxtNumber++;

            private static int nxtNumber = 1;

            /// <summary>
            /// When true, the node-number property is built read-only. Clone copies the flag.
            /// </summary>
            public bool Scanned = false;
			
            /// <summary>
            /// Node value meaning "not known". Save leaves it out, and value lookups in LoadDcfFile
            /// use 0 in its place.
            /// </summary>
            const int UnknownNodeNumber = -1;

            private uint standardNodeId;

            private PropertyBag properties;
			
			/// <summary>
			/// Holds the node number and every communication setting. Clone gives the copy its own
			/// proxy from deviceInfo.Clone().
			/// </summary>
			private DeviceInfoProxy deviceInfo = new DeviceInfoProxy();

			public Device()
			{
				this.deviceInfo.Node = UnknownNodeNumber;
                this.InitDelegates();
            }

            private string name;

            /// <summary>
            /// Reads one Device element as written by Save. Each attribute is applied only when
            /// present. uint.Parse throws on malformed numbers, which ends in the catch below.
            /// After the attributes, an optional cobids child gives Sync, Time and Emcy, followed
            /// by sdos, rpdos and tpdos in that order.
            /// </summary>
            public Device(XmlTextReader reader)
            {
                this.deviceInfo.Node = UnknownNodeNumber; // unknown
                this.InitDelegates();

                try
                {
                    string obj;
                    if ((obj = reader["vendor"]) != null) this.VendorID = uint.Parse(obj);
                    if ((obj = reader["product"]) != null) this.ProductCode = uint.Parse(obj);
                    if ((obj = reader["node"]) != null) this.NodeNumber = int.Parse(obj);
                    if ((obj = reader["type"]) != null) this.DeviceType = uint.Parse(obj);
                    if ((obj = reader["revision"]) != null) this.RevisionNumber = uint.Parse(obj);
                    if ((obj = reader["serial"]) != null) this.SerialNumber = uint.Parse(obj);
                    if ((obj = reader["name"]) != null) this.name = obj;
                    // Compared case-insensitively with "true". Save writes bool.ToString(), "True"
                    // or "False", so "True" reads back as true, and any other text, such as "yes",
                    // gives false.
                    if ((obj = reader["useSdoBlockTransfer"]) != null) UseSdoBlockTransfer =  (bool.TrueString.ToLower() == obj.ToLower() ? true : false);
                    if ((obj = reader["sdoBlockTransferSize"]) != null) 
                        {
                        Int32 tmp;
                        // A size that does not parse as Int32 is ignored and the current value
                        // kept, whereas bad uint attributes throw.
                        if (Int32.TryParse(obj, out tmp)){SdoBlockTransferSize = tmp;}
                        }
                    if ((obj = reader["useSdoBlockTransferFallback"]) != null) UseSdoBlockTransferFallback =  (bool.TrueString.ToLower() == obj.ToLower() ? true : false);
                    if ((obj = reader["StandardNodeID"]) != null) this.StandardNodeID = uint.Parse(obj);

                    // EdsFileName goes through its setter, but ccdFileName is assigned to the
                    // field, so CcdFileChanged is not raised while loading. A missing attribute
                    // yields null for either.
                    this.EdsFileName = reader["eds"];
                    this.ccdFileName = reader["CcdFileName"];

                    // Without a cobids child, construction stops with the reader on whatever node
                    // follows, and the Load loop handles it from there.
                    if (!reader.Read() || !reader.IsStartElement("cobids"))
                        return;

                    // Save writes these with ToString("X"), so they are parsed base 16: "80" gives
                    // 128.
                    if ((obj = reader["Sync"]) != null) this.deviceInfo.Sync = Convert.ToInt32(reader["Sync"], 16); 
                    if ((obj = reader["Time"]) != null) this.deviceInfo.Time = Convert.ToInt32(reader["Time"], 16);
                    if ((obj = reader["Emcy"]) != null) this.deviceInfo.Emcy = Convert.ToInt32(reader["Emcy"], 16);

                    // Steps from the cobids start tag to its first child, which LoadSdos expects
                    // to be sdos.
                    reader.Read();
                    
                    this.LoadSdos(reader);
                    if (reader.IsStartElement("rpdos"))
                        this.LoadPdoMapping(reader);

                    if (reader.IsStartElement("tpdos"))
                        this.LoadPdoMapping(reader);
                }
                catch (Exception ex)
                {
                    // Any parse failure is logged. If the reader is still on the Device start tag,
                    // the whole element is skipped so the reader moves past it. Values read before
                    // the failure stay on the device.
                    log4net.LogManager.GetLogger("Bus-Info").Error(ex);
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Device")
                        reader.Skip();
                }
            }

            /// <summary>
            /// The file numbers SDO slots from 1 and deviceInfo from 0, so number="1" fills slot 0.
            /// sdo elements are empty tags, so each Read lands on the next sibling, and the loop
            /// stops at the first node that is not an sdo start tag. An empty list, written as
            /// "&lt;sdos /&gt;", moves straight on to rpdos.
            /// </summary>
            private void LoadSdos(XmlTextReader reader)
            {
                if (!reader.IsStartElement("sdos"))
                    return;

                while (reader.Read() && reader.IsStartElement("sdo"))
                {
                    int nr   = XmlConvert.ToInt32(reader["number"]) - 1;
                    int rSdo = XmlConvert.ToInt32(reader["rxcobid"]);
                    int tSdo = XmlConvert.ToInt32(reader["txcobid"]);

                    this.deviceInfo.AddRSdo(rSdo, nr);
                    this.deviceInfo.AddTSdo(tSdo, nr);

                    if (reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                // Consumes </sdos> when the list was written with an end tag, leaving the reader
                // on rpdos.
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }

            /// <summary>
            /// The start tag the reader sits on picks the direction, so the same code loads rpdos
            /// and tpdos. On any other node it returns without moving the reader.
            /// </summary>
            private void LoadPdoMapping(XmlTextReader reader)
            {
                bool rPdo;
                if (reader.IsStartElement("rpdos"))
                    rPdo = true;
                else if (reader.IsStartElement("tpdos"))
                    rPdo = false;
                else
                    return;

                if (!reader.Read())
                    return;

                while (reader.IsStartElement("pdo"))
                {
                    // PDO numbers are 1-based in the file and 0-based in deviceInfo.
                    int nr =    XmlConvert.ToInt32(reader["number"]) - 1;
                    int cob =   XmlConvert.ToInt32(reader["cobid"]);

                    if (rPdo)
                        this.deviceInfo.AddRPdo(cob, nr);
                    else
                        this.deviceInfo.AddTPdo(cob, nr);

                    reader.Read();

                    if (reader.IsStartElement("mapping"))
                    {
                        reader.Read();

                        // Map positions are not stored in the file. They are counted here from 0
                        // in document order, so the third entry becomes position 2.
                        byte subindex = 0;
                        while (reader.IsStartElement("entry"))
                        {
                            byte bits;
                            ushort index;
                            byte sub;

                            this.ReadMappingEntry(reader, out bits, out index, out sub);

                            if (rPdo)
                                this.deviceInfo.AddRPdoMapEntry(nr, subindex++, bits, index, sub);
                            else
                                this.deviceInfo.AddTPdoMapEntry(nr, subindex++, bits, index, sub);

                            // Moves past the empty entry tag to the next sibling, so the loop
                            // tests the next entry.
                            reader.Read();
                        }
                        if (reader.NodeType == XmlNodeType.EndElement)
                            reader.ReadEndElement();
                    }

                    // MoveToContent skips whitespace, so the closing pdo tag is found and consumed
                    // before the next pdo is tested.
                    if (reader.MoveToContent() == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }

            /// <summary>
            /// Attributes are decimal, as WritePdoMapping writes them. ToByte throws above 255 and
            /// ToUInt16 above 65535, which ends construction in the constructor's catch.
            /// </summary>
            private void ReadMappingEntry(XmlTextReader reader, out byte bits, out ushort index, out byte subindex)
            {
                bits =      XmlConvert.ToByte(reader["bits"]);
                index =     XmlConvert.ToUInt16(reader["index"]);
                subindex =  XmlConvert.ToByte(reader["sub"]);
            }

            /// <summary>
            /// Creation number, shared by a device and its clones.
            /// </summary>
            public int ObjectNumber
            {
                get
                {
                    return this.objNumber;
                }
            }

            public string EdsFileName
            {
                get
                {
                    return edsFileName;
                }
                set
                {
                    if(edsFileName == value) return;
                    edsFileName = value;
                    RaiseChanged(ChangedElement.EdsFileName);
                }
            }

            /// <summary>
            /// Setting a different name raises both the device's Changed event and the static
            /// CcdFileChanged event that every listener sees.
            /// </summary>
            public string CcdFileName
            {
                get
                {
                    return ccdFileName;
                }
                set
                {
                    if(ccdFileName == value) return;
                    ccdFileName = value;
                    RaiseChanged(ChangedElement.CcdFileName);
                    OnCcdFileChanged(this);
                }
            }

            /// <summary>
            /// Name is resolved in order: an explicitly set name, then the vendor database entry
            /// for the vendor and product codes when both are valid, then the localized "unknown"
            /// text.
            /// </summary>
            public string Name
            {
                get
                {
                    if (name != null)
                        return name;

                    if (this.IsVendorIDValid && this.IsProductCodeValid)
                        return VendorDB.Instance[this.VendorID][this.ProductCode].Name;

                    return RM.GetString("unknown");
                }

                set
                {
                    if (value == this.name)
                        return;

                    // Empty text or the localized "unknown" text is stored as null, so the getter
                    // falls back to the database again. Assigning the text the getter showed for
                    // an unnamed device therefore does not pin it as a real name.
                    name = (value == RM.GetString("unknown") || value == string.Empty) ? null : value;

                    RaiseChanged(ChangedElement.ProductName);
                }
            }

            /// <summary>
            /// True when Name does not fall back to the localized "unknown" text.
            /// </summary>
            public bool IsNameValid
            {
                get
                {
                    return (this.IsVendorIDValid && this.IsProductCodeValid) || name != null;
                }
            }

            public bool IsNodeNumberValid
            {
                get
                {
                    return ((int)deviceInfo.Node != UnknownNodeNumber);
                }
            }

            public bool IsVendorIDValid
            {
                get
                {
                    return this.vendorIDValid;
                }
            }

            public bool IsDeviceTypeValid
            {
                get
                {
                    return this.deviceTypeValid;
                }
            }

            public bool IsProductCodeValid
            {
                get
                {
                    return this.productCodeValid;
                }
            }

            public bool IsRevisionNumberValid
            {
                get
                {
                    return this.revisionNumberValid;
                }
            }

            public bool IsSerialNumberValid
            {
                get
                {
                    return this.serialNumberValid;
                }
            }

			/// <summary>
			/// Set only by SetStandardNodeID and never cleared.
			/// </summary>
			public bool IsStandardNodeIdValid { get; private set; }
			

            /// <summary>
            /// Reads -1 while the node is unknown.
            /// </summary>
            public int NodeNumber
            {
                get
                {
                    return (int)deviceInfo.Node;
                }
                set
                {
                    SetNodeNumber(value);
                }
            }

            public uint VendorID
            {
                get
                {
                    return vendorID;
                }
                set
                {
                    SetVendorID(value);
                }
            }

            public uint DeviceType
            {
                get
                {
                    return deviceType;
                }
                set
                {
                    SetDeviceType(value);
                }
            }

            public uint ProductCode
            {
                get
                {
                    return productCode;
                }
                set
                {
                    SetProductCode(value);
                }
            }

            public uint RevisionNumber
            {
                get
                {
                    return revisionNumber;
                }
                set
                {
                    SetRevisionNumber(value);
                }
            }

            public uint SerialNumber
            {
                get
                {
                    return serialNumber;
                }
                set
                {
                    SetSerialNumber(value);
                }
            }

            public uint StandardNodeID
            {
                get
                {
                    return standardNodeId;
                }
                set
                {
                    SetStandardNodeID(value);
                }
            }

            /// <summary>
            /// Stored in deviceInfo. Unlike the identity setters, these setters raise Changed even
            /// when the value does not change.
            /// </summary>
            public bool UseSdoBlockTransfer
            {
                get => deviceInfo.UseSdoBlockTransfer;
                set => SetUseSdoBlockTransfer(value);
            }

            public Int32 SdoBlockTransferSize
            {
                get => deviceInfo.SdoBlockTransferSize;
                set => SetSdoBlockTransferSize(value);
            }

            public bool UseSdoBlockTransferFallback
            {
                get => deviceInfo.UseSdoBlockTransferFallback;
                set => SetUseSdoBlockTransferFallback(value);
            }

            public delegate void DeviceEventHandler(Device sender, ChangedElement changed);

            /// <summary>
            /// Sent with Changed to say which member moved.
            /// </summary>
            public enum ChangedElement
            {
                None = 0,
                NodeNumber = 1,
                VendorID = 2,
                DeviceType = 3,
                ProductCode = 4,
                RevisionNumber = 5,
                SerialNumber = 6,
                VendorDB = 7,
                EdsFileName = 8,
                ProductName = 9,
                EmcyCobId = 10,
                SyncCobId = 11,
                TimeCobId = 12,
                SdoCobIds = 13,
                Pdos = 14,
                UseSdoBlockTransfer = 15,
                BlockTransferSize = 16,
                UseSdoBlockTransferFallback = 17,
                StandardNodeId = 18,
                CcdFileName = 19
            }

            public event DeviceEventHandler Changed;

            /// <summary>
            /// Handlers run synchronously on the caller's thread, in the order they were added.
            /// </summary>
            private void RaiseChanged(ChangedElement element)
            {
                if(Changed != null)
                {
                    Changed(this, element);
                }
            }

            /// <summary>
            /// Fields are copied directly. The one exception is StandardNodeID, which goes through
            /// its setter; that setter sets the valid flag only for a non-zero id, and
            /// clone.Changed is still null then, so no event escapes. The clone keeps objNumber, so
            /// it equals the original, and it receives the original's Changed handlers, which
            /// CopyBusInfo then re-points. CurrentBusInfo and the property bag are not copied.
            /// </summary>
            public object Clone()
            {
                Device clone = new Device();
                clone.deviceInfo = (DeviceInfoProxy)this.deviceInfo.Clone();
                clone.deviceType = this.deviceType;
                clone.deviceTypeValid = this.deviceTypeValid;
                clone.edsFileName = this.edsFileName;
                clone.ccdFileName = this.ccdFileName;
                clone.productCode = this.productCode;
                clone.productCodeValid = this.productCodeValid;
                clone.revisionNumber = this.revisionNumber;
                clone.revisionNumberValid = this.revisionNumberValid;
                clone.Scanned = this.Scanned;
                clone.serialNumber = this.serialNumber;
                clone.serialNumberValid = this.serialNumberValid;
                clone.vendorID = this.vendorID;
                clone.vendorIDValid = this.vendorIDValid;
                clone.name = this.name;
                clone.StandardNodeID = this.StandardNodeID;

                clone.objNumber = this.objNumber;

                clone.Changed = (DeviceEventHandler)this.Changed.Clone();
                clone.InitDelegates();

                return clone;
            }

            private void InitDelegates()
            {
            }

            /// <summary>
            /// Orders and matches devices by creation number, not by node or identity values. obj
            /// must be a Device, or the cast throws.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.objNumber.CompareTo(((Device)obj).objNumber);
            }

            public override bool Equals(object obj)
            {
                return CompareTo(obj) == 0;
            }

            /// <summary>
            /// A constant hash stays consistent with Equals, since devices with equal objNumber
            /// hash alike, but it puts every Device in the same hash bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return 100;
            }

            /// <summary>
            /// Identity attributes are written only when their valid flag is set, so Load leaves
            /// the others invalid. Block-transfer settings and both file names are always written.
            /// name comes from the field, so a name taken from the vendor database is not stored.
            /// </summary>
            internal void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("Device");

                if (this.IsVendorIDValid) writer.WriteAttributeString("vendor", this.VendorID.ToString());
                if (this.IsProductCodeValid) writer.WriteAttributeString("product", this.ProductCode.ToString());
                if (this.IsNodeNumberValid) writer.WriteAttributeString("node", this.NodeNumber.ToString());
                if (this.IsDeviceTypeValid) writer.WriteAttributeString("type", this.DeviceType.ToString());
                if (this.IsRevisionNumberValid) writer.WriteAttributeString("revision", this.RevisionNumber.ToString());
                if (this.IsSerialNumberValid) writer.WriteAttributeString("serial", this.SerialNumber.ToString());
                writer.WriteAttributeString("useSdoBlockTransfer", this.UseSdoBlockTransfer.ToString());
                writer.WriteAttributeString("sdoBlockTransferSize", this.SdoBlockTransferSize.ToString());
                writer.WriteAttributeString("useSdoBlockTransferFallback", this.UseSdoBlockTransferFallback.ToString());
                if (this.name != null) writer.WriteAttributeString("name", this.name);
                writer.WriteAttributeString("eds", this.EdsFileName);
                writer.WriteAttributeString("CcdFileName", this.CcdFileName);
                if (this.IsStandardNodeIdValid) writer.WriteAttributeString("StandardNodeID", this.StandardNodeID.ToString());

                this.SaveCobIds(writer);

                writer.WriteEndElement();
            }

            public void SaveCobIds(XmlTextWriter writer)
            {
                writer.WriteStartElement("cobids");
                writer.WriteAttributeString("Sync", this.deviceInfo.Sync.ToString("X"));
                writer.WriteAttributeString("Time", this.deviceInfo.Time.ToString("X"));
                writer.WriteAttributeString("Emcy", this.deviceInfo.Emcy.ToString("X"));

                this.SaveSdos(writer);
                this.SavePdoMapping(writer);

                writer.WriteEndElement();
            }

            /// <summary>
            /// Slot i is written as number i+1. A slot is left out only when both ids are -1, so a
            /// slot with just one id set writes -1 for the other.
            /// </summary>
            private void SaveSdos(XmlTextWriter writer)
            {
                writer.WriteStartElement("sdos");

                for (int i = 0; i < 128; i++)
                {
                    int rSdo = this.deviceInfo.GetCobIDForRSdo(i);
                    int tSdo = this.deviceInfo.GetCobIDForTSdo(i);
                    if (rSdo == -1 && tSdo == -1)
                        continue;

                    writer.WriteStartElement("sdo");
                    writer.WriteAttributeString("number", XmlConvert.ToString(i + 1));
                    writer.WriteAttributeString("rxcobid", XmlConvert.ToString(rSdo));
                    writer.WriteAttributeString("txcobid", XmlConvert.ToString(tSdo));
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            /// <summary>
            /// Loop bounds come from the lengths of the mapping arrays. A PDO whose COB-ID is -1 is
            /// skipped along with its mapping, so it comes back unset on Load.
            /// </summary>
            private void SavePdoMapping(XmlTextWriter writer)
            {
                IMapping[] rPdos = this.deviceInfo.GetRPdoMapping();
                IMapping[] tPdos = this.deviceInfo.GetTPdoMapping();

                writer.WriteStartElement("rpdos");
                for (int i = 0; i < rPdos.Length; i++)
                {
                    int cob = this.deviceInfo.GetCobIDForRPdo(i);
                    if (cob == -1)
                        continue;

                    writer.WriteStartElement("pdo");
                    writer.WriteAttributeString("number", XmlConvert.ToString(i + 1));
                    writer.WriteAttributeString("cobid", XmlConvert.ToString(cob));
                    this.WritePdoMapping(writer, rPdos[i]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("tpdos");
                for (int i = 0; i < tPdos.Length; i++)
                {
                    int cob = this.deviceInfo.GetCobIDForTPdo(i);
                    if (cob == -1)
                        continue;

                    writer.WriteStartElement("pdo");
                    writer.WriteAttributeString("number", XmlConvert.ToString(i + 1));
                    writer.WriteAttributeString("cobid", XmlConvert.ToString(cob));
                    this.WritePdoMapping(writer, tPdos[i]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Entries are written in mapping order without their position; LoadPdoMapping numbers
            /// them again from 0.
            /// </summary>
            private void WritePdoMapping(XmlTextWriter writer, IMapping mapping)
            {
                writer.WriteStartElement("mapping");
                foreach (IMappingEntry entry in mapping.Entries)
                {
                    writer.WriteStartElement("entry");
                    writer.WriteAttributeString("index", XmlConvert.ToString(entry.Index));
                    writer.WriteAttributeString("sub", XmlConvert.ToString(entry.Subindex));
                    writer.WriteAttributeString("bits", XmlConvert.ToString(entry.Bits));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }


            /// <summary>
            /// Setting -1 always stores it and raises NodeNumber, even when the node was already
            /// unknown. Any other value raises only when it differs from a known current node.
            /// </summary>
            private void SetNodeNumber(int nodeNumber)
            {
                if(nodeNumber == UnknownNodeNumber)
                {
                    this.deviceInfo.Node = UnknownNodeNumber;
                }
                else
                {
                    if( (int)this.deviceInfo.Node != UnknownNodeNumber && (int)this.deviceInfo.Node == nodeNumber)
                        return;
                    this.deviceInfo.Node = nodeNumber;
                }
                RaiseChanged(ChangedElement.NodeNumber);
            }

            private void SetUseSdoBlockTransfer(bool use)
            {
                this.deviceInfo.UseSdoBlockTransfer = use;
                RaiseChanged(ChangedElement.UseSdoBlockTransfer);
            }


            private void SetSdoBlockTransferSize(Int32 size)
            {
                this.deviceInfo.SdoBlockTransferSize = size;
                RaiseChanged(ChangedElement.BlockTransferSize);
            }

            private void SetUseSdoBlockTransferFallback(bool use)
            {
                this.deviceInfo.UseSdoBlockTransferFallback = use;
                RaiseChanged(ChangedElement.UseSdoBlockTransferFallback);
            }

            /// <summary>
            /// The first assignment always marks the value valid and raises VendorID, even for 0;
            /// later ones raise only on a different value. The device-type, product, revision and
            /// serial setters below follow the same pattern.
            /// </summary>
            private void SetVendorID(uint vendorID)
            {
                if( this.vendorIDValid && this.vendorID == vendorID)
                    return;

                this.vendorID = vendorID;
                this.vendorIDValid = true;
                RaiseChanged(ChangedElement.VendorID);
            }

            /// <summary>
            /// The early return checks only the value, not the flag. Assigning 0 to a device whose
            /// id was never set therefore leaves IsStandardNodeIdValid false and raises nothing.
            /// </summary>
            private void SetStandardNodeID(uint id)
            {
                if(this.standardNodeId == id)
                    return;

                this.standardNodeId = id;
                this.IsStandardNodeIdValid = true;
                RaiseChanged(ChangedElement.StandardNodeId);
            }


            private void SetDeviceType(uint deviceType)
            {
                if( this.deviceTypeValid && this.deviceType == deviceType)
                    return;
                this.deviceType = deviceType;
                this.deviceTypeValid = true;
                RaiseChanged(ChangedElement.DeviceType);
            }

            private void SetProductCode(uint productCode)
            {
                if( this.productCodeValid && this.productCode == productCode)
                    return;

                this.productCode = productCode;
                this.productCodeValid = true;
                RaiseChanged(ChangedElement.ProductCode);
            }



            private void SetRevisionNumber(uint revisionNumber)
            {
                if( this.revisionNumberValid && this.revisionNumber == revisionNumber)
                    return;
                this.revisionNumber = revisionNumber;
                this.revisionNumberValid = true;
                RaiseChanged(ChangedElement.RevisionNumber);
            }

            private void SetSerialNumber(uint serialNumber)
            {
                if( this.serialNumberValid && this.serialNumber == serialNumber)
                    return;
                this.serialNumber = serialNumber;
                this.serialNumberValid = true;
                RaiseChanged(ChangedElement.SerialNumber);
            }

            /// <summary>
            /// Reads the configured file into an object dictionary and copies identity values,
            /// device type and communication settings into this device. Names ending in ".dcf", in
            /// any case, use DcfReader and all others EdsReader: "Drive.DCF" picks DcfReader, while
            /// "drive.eds" and the bare name ".dcf" pick EdsReader. An unknown node (-1) is looked
            /// up as node 0.
            /// </summary>
            private void LoadDcfFile(string fileName)
            {
                if(fileName == null || fileName.Length == 0)
                    return;

                EdsReader.SetMessageWindow(ControlsBase.CommonWindows.Instance.MessageWindow);

                ObjectDirectory	dictionary;
                if (fileName.Length <= ".dcf".Length 
                    || String.Compare(fileName.Substring(fileName.Length - ".dcf".Length), ".dcf", true, CultureInfo.CurrentUICulture) != 0)
	                dictionary = new EdsReader(null).Read(fileName);
                else
                    dictionary = new DcfReader(null).Read(fileName);

                // Load serial no, product no, 


                ObjectInfo identityObject = dictionary.FindObject(0x1018);
                // 0x1018 is the CANopen identity object; its subindices 1 to 4 fill vendor,
                // product, revision and serial. A missing or unreadable subindex sets the value to
                // 0, which still marks it valid. If the object itself is absent, all four stay
                // unchanged.
                if(identityObject != null)
                {
                    uint val;
                    SubindexInfo subindex = identityObject.Items.Find(1);
                    if(subindex != null && subindex.GetValueUInt32(deviceInfo.Node == UnknownNodeNumber ? 0 : this.deviceInfo.Node, out val))
                        this.VendorID = val;
                    else
                        this.VendorID = 0;

                    subindex = identityObject.Items.Find(2);
                    if(subindex != null && subindex.GetValueUInt32(deviceInfo.Node == UnknownNodeNumber ? 0 : this.deviceInfo.Node, out val))
                        this.ProductCode = val;
                    else
                        this.ProductCode = 0;

                    subindex = identityObject.Items.Find(3);
                    if(subindex != null && subindex.GetValueUInt32(deviceInfo.Node == UnknownNodeNumber ? 0 : this.deviceInfo.Node, out val))
                        this.RevisionNumber = val;
                    else
                        this.RevisionNumber = 0;

                    subindex = identityObject.Items.Find(4);
                    if(subindex != null && subindex.GetValueUInt32(deviceInfo.Node == UnknownNodeNumber ? 0 : this.deviceInfo.Node, out val))
                        this.SerialNumber = val;
                    else
                        this.SerialNumber = 0;
                }

				// The default value of 0x1008 is stored in the vendor database entry for this
				// device's vendor and product, when it is non-empty and differs from what is
				// there. Name then picks it up unless an explicit name is set. The vendor and
				// product used here are the ones just read above.
				if(dictionary.FindObject(0x1008) != null)
				{
					VendorDB	vendorDB = VendorDB.Instance;
					string s = dictionary.FindObject(0x1008).DefaultValue;
					if(s.Length > 0 && s != vendorDB[this.VendorID][this.ProductCode].Name)
						vendorDB[this.VendorID][this.ProductCode].Name = s;
				}

                // Device type from 0x1000 falls back to 0 in the same way.
                ObjectInfo	deviceTypeInfo = dictionary.FindObject(0x1000);
                uint val2;
                if(deviceTypeInfo != null && deviceTypeInfo.GetValueUInt32(deviceInfo.Node == UnknownNodeNumber ? 0 : this.deviceInfo.Node, out val2))
                    this.DeviceType = val2;
                else
                    this.DeviceType = 0;

                // Communication settings are loaded last, through an EdsDeviceInfo view of the
                // dictionary for this node.
                IDeviceInfo devInfo = new EdsDeviceInfo(dictionary, this.deviceInfo.Node == UnknownNodeNumber ? 0 : this.deviceInfo.Node);
                this.deviceInfo.Load(devInfo);
            }

            /// <summary>
            /// The next read of Property builds a fresh bag from current values.
            /// </summary>
            public void InvalidateProperty()
            {
                properties = null;
            }

            public CanPropertyBag Property
            {
                get
                {
                    if( properties == null)
                        properties = new PropertyBag(this);

                    return properties;
                }
            }

            /// <summary>
            /// Presents one device in the property grid. Properties are identified by their
            /// localized display names, so OnGetValue and DoSetValue must match the same resource
            /// strings used when the specs are built here. Writes go through OnSetValue, which
            /// edits a clone inside a copy of the bus, not this bag's own device.
            /// </summary>
            public class PropertyBag : CanPropertyBag
            {
                private readonly string propName = RM.GetString("properties.name");

                Device device;

                public PropertyBag(Device device)
                {
                    this.device = device;

                    PropertySpec spec = new PropertySpec(RM.GetString("properties.company"), typeof(string),
                        RM.GetString("properties.vendor"), RM.GetString("properties.desc.company"), (TypeConverter)null);
                    spec.ReadOnly = true;
                    Properties.Add(spec);


                    spec = new PropertySpec(RM.GetString("properties.department"), typeof(string),
                        RM.GetString("properties.vendor"), "", (TypeConverter)null);
                    spec.ReadOnly = true;
                    Properties.Add(spec);

					spec = new PropertySpec(RM.GetString("properties.vendorID"), typeof(string),
						RM.GetString("properties.vendor"), RM.GetString("properties.desc.vendorID"), (TypeConverter)new VendorIDTypeConverter());
					// Vendor ID and product code are read-only once a DCF or EDS file is set,
					// since LoadDcfFile can fill them from that file.
					spec.ReadOnly = !String.IsNullOrEmpty(device.EdsFileName);
					Properties.Add(spec);

                    spec = new PropertySpec(RM.GetString("properties.standardNodeID"), typeof(string),
                        RM.GetString("properties.vendor"), RM.GetString("properties.desc.standardNodeID"), (TypeConverter)null);
                    spec.ReadOnly = true;
                    Properties.Add(spec);


                    spec = new PropertySpec(propName, typeof(string),
                        RM.GetString("properties.device"), RM.GetString("properties.desc.canOpenName"), (TypeConverter)null);
                    Properties.Add(spec);

					spec = new PropertySpec(RM.GetString("properties.profile"), typeof(string),
						RM.GetString("properties.device"), RM.GetString("properties.desc.profile"), (TypeConverter)null);
					spec.ReadOnly = true;
					Properties.Add(spec);

					spec = new PropertySpec(RM.GetString("properties.productCode"), typeof(string),
						RM.GetString("properties.device"), RM.GetString("properties.desc.productCode"), (TypeConverter)null);
					spec.ReadOnly = !String.IsNullOrEmpty(device.EdsFileName);
					Properties.Add(spec);


					PropertySpec nodeSpec = new PropertySpec(RM.GetString("properties.nodeNumber"), typeof(string),
						RM.GetString("properties.device"), RM.GetString("properties.desc.nodeNumber"), 
                        (TypeConverter)new DeviceNodeNoTypeConverter());
                    // A scanned device gets a read-only node number. -1 is the default, meaning
                    // unknown.
                    nodeSpec.ReadOnly = device.Scanned;
                    nodeSpec.DefaultValue = -1;
					Properties.Add(nodeSpec);

					Properties.Add(new PropertySpec(RM.GetString("properties.dcfFile"), typeof(string),
						RM.GetString("properties.configuration"), RM.GetString("properties.desc.dcfFile"), 
						string.Empty, typeof(System.Windows.Forms.Design.FileNameEditor), null));


                    Properties.Add(new PropertySpec(RM.GetString("properties.ccdFile"), typeof(string),
                        RM.GetString("properties.configuration"), RM.GetString("properties.desc.ccdFile"),
                        string.Empty, typeof(System.Windows.Forms.Design.FileNameEditor), null));


				    PropertySpec _spec;
                    // _allowEdit is true, so the COB-ID and SDO specs below are editable.
                    bool _allowEdit = true;
					string _category = RM.GetString("properties.user");
					
					_spec = new PropertySpec(RM.GetString("properties.user.sync"), typeof(string),
						_category, RM.GetString("properties.user.sync.desc"), device.deviceInfo.Sync.ToString("X"));
					_spec.ReadOnly = !_allowEdit;
					Properties.Add(_spec);

					_spec = new PropertySpec(RM.GetString("properties.user.time"), typeof(string),
						_category, RM.GetString("properties.user.time.desc"), device.deviceInfo.Time.ToString("X"));
					_spec.ReadOnly = !_allowEdit;
					Properties.Add(_spec);

					_spec = new PropertySpec(RM.GetString("properties.user.emcy"), typeof(string),
						_category, RM.GetString("properties.user.emcy.desc"), device.deviceInfo.Emcy.ToString("X"));
					_spec.ReadOnly = !_allowEdit;
					Properties.Add(_spec);

					_spec = new PropertySpec(RM.GetString("properties.user.sdos"), typeof(string),
                                              _category, RM.GetString("properties.user.sdos.desc"), 
                                              null, typeof(Controls.SdoEditor), "");
					// The SDO text uses the format SdosFromString parses, so edits made in
					// SdoEditor come back through SetCobIdValue.
					_spec.DefaultValue = SdosAsString();
					_spec.ReadOnly = !_allowEdit;
                    Properties.Add(_spec);


                    _category = RM.GetString("properties.user.pdos.tx");
                    // The show-all toggles read static flags, so their state is shared by every
                    // device's bag and survives rebuilding a bag.
                    _spec = new PropertySpec(RM.GetString("properties.user.show.all"), typeof(bool), _category,
                        RM.GetString("properties.user.show.desc"), false);
                    this.Properties.Add(_spec);

                    // Transmit PDOs get rPdo false. This matches GetPdoValues(e, true), which
                    // passes !tpdo.
                    AddPdoStructProperties(Properties, false, _category, RM.GetString("properties.user.pdo.tx"), bShowAllTPdos);

                    _category = RM.GetString("properties.user.pdos.rx");
                    _spec = new PropertySpec(RM.GetString("properties.user.show.all"), typeof(bool), _category,
                        RM.GetString("properties.user.show.desc"), false);
                    this.Properties.Add(_spec);

                    AddPdoStructProperties(Properties, true, _category, RM.GetString("properties.user.pdo.rx"), bShowAllRPdos);


                    SetCurrentValuesAsDefault();

				}
				
				/// <summary>
				/// Tries all 512 PDO numbers; unless showAll is set, only those PdoProperties
				/// reports as visible are added. Names come from nameTemplate with the 1-based
				/// number, so a template "X {0}" gives "X 4" for i = 3, and GetPdoValues parses
				/// that back.
				/// </summary>
				private void AddPdoStructProperties(PropertySpecCollection properties, bool rPdo, string category, string nameTemplate, bool showAll)
				{
					string desc = RM.GetString("properties.user.pdos.desc");
					for(int i=0;i<512;i++)
					{
                        if( showAll || (new Controls.PdoProperties(this, i, rPdo, this.device.deviceInfo).IsVisible) )
                        {
                            string name = string.Format(nameTemplate, i+1);
                            PropertySpec _spec = new PropertySpec(name, typeof(string), category, desc, null, null, typeof(Controls.PdoProperties.TypeConverter));
                            properties.Add(_spec);
                        }
					}
				}

			/// <summary>
			/// Chooses the value by display name first, then by category for COB-ID, SDO and PDO
			/// entries. Invalid identity values read as the localized "unknown" text. The profile
			/// shows the low 16 bits of the device type in decimal: 0x00020192 masks to 0x192,
			/// shown as "402".
			/// </summary>
			override protected void OnGetValue(PropertySpecEventArgs e)
			{
				string _name = e.Property.Name;

				if(_name == RM.GetString("properties.company"))
					e.Value = device.IsVendorIDValid ? VendorDB.Instance[device.VendorID].Name : RM.GetString("unknown");
				
				else if(_name == RM.GetString("properties.department"))
					e.Value = device.IsVendorIDValid ? VendorDB.Instance[device.VendorID].Department : RM.GetString("unknown");

				else if(_name == RM.GetString("properties.vendorID"))
					e.Value = device.IsVendorIDValid ? device.VendorID.ToString("X") : RM.GetString("unknown");

                else if(_name == RM.GetString("properties.standardNodeID"))
                    e.Value = device.IsStandardNodeIdValid ? device.StandardNodeID.ToString("X") : RM.GetString("unknown");
				
				else if(_name == propName)
					e.Value = device.Name;
				
				else if(_name == RM.GetString("properties.profile"))
					e.Value = device.IsDeviceTypeValid ? (device.DeviceType & 0xFFFF).ToString() : RM.GetString("unknown");

				else if(_name == RM.GetString("properties.productCode"))
					e.Value = device.IsProductCodeValid ? device.ProductCode.ToString("X") : RM.GetString("unknown");

				else if(_name == RM.GetString("properties.nodeNumber"))
					e.Value = device.IsNodeNumberValid ? device.NodeNumber.ToString() : RM.GetString("unknown");

				else if(_name == RM.GetString("properties.dcfFile"))
					e.Value = device.EdsFileName;

                else if(_name == RM.GetString("properties.ccdFile"))
                    e.Value = device.CcdFileName;

                else if(e.Property.Category == RM.GetString("properties.user"))
              	{
              		if(e.Property.Name == RM.GetString("properties.user.sync"))
              			e.Value = device.DeviceInfo.Sync.ToString("X");
              		else if(e.Property.Name == RM.GetString("properties.user.time"))
              			e.Value = device.DeviceInfo.Time.ToString("X");
              		else if(e.Property.Name == RM.GetString("properties.user.emcy"))
              			e.Value = device.DeviceInfo.Emcy.ToString("X");
              		else if(e.Property.Name == RM.GetString("properties.user.sdos"))							
						e.Value = e.Property.EditorValue = SdosAsString();
				}
                else if(e.Property.Category == RM.GetString("properties.user.pdos.tx"))
                    GetPdoValues(e, true);
                else if(e.Property.Category == RM.GetString("properties.user.pdos.rx"))
                    GetPdoValues(e, false);


                base.OnGetValue(e);
			}
			
			/// <summary>
			/// Worked example: slot 0 holding rx 0x601 and tx 0x581, with all other slots at -1,
			/// gives last = 0 and the text "(601, 581)". When no slot is in use, last ends at -1
			/// and the text is empty.
			/// </summary>
			private string SdosAsString()
			{
				IDeviceInfo info = device.DeviceInfo;
				StringBuilder	sb = new StringBuilder();
				
				// Only the 128 SDO slots are listed, and slots where both ids are -1 are skipped
				// after the last slot in use. One before it is listed as (FFFFFFFF, FFFFFFFF), since
				// SdosFromString fills the slots in order. The output format matches what it parses.
				int last = 127;
				while(last >= 0 && info.GetCobIDForRSdo(last) == -1 && info.GetCobIDForTSdo(last) == -1)
					last--;
				for(int i=0;i<=last;i++)
				{
					int rsdo = info.GetCobIDForRSdo(i);
					int tsdo = info.GetCobIDForTSdo(i);

					if(sb.Length == 0)
						sb.AppendFormat("({0:X}, {1:X})", rsdo, tsdo);
					else
						sb.AppendFormat(", ({0:X}, {1:X})", rsdo, tsdo);
				}
				return sb.ToString();
			}
				
			/// <summary>
			/// For PDO entries, the name is split at its first space and the second part is read as
			/// the 1-based number: "X 4" gives index 3. A name without a space returns with no
			/// value set. Each read builds a new PdoProperties over the device's live deviceInfo.
			/// </summary>
			private void GetPdoValues(PropertySpecEventArgs e, bool tpdo)
            {
                string name = e.Property.Name;
                if(name == RM.GetString("properties.user.show.all"))
                {
                    e.Value = tpdo ? bShowAllTPdos : bShowAllRPdos;
                }
                else
                {
                    const int off = 2; 
                    char[ ] seperators = new char[ ] {' '};
                    string[] s = name.Split(seperators, off);
                    if(s==null || s.Length != off)
                        return;


                    int nr = (int.Parse(s[off-1])) - 1;

                    Controls.PdoProperties	properties = new Controls.PdoProperties(this, nr, !tpdo, device.deviceInfo);
                    e.Value = properties;
                }
            }

            /// <summary>
            /// Starts an edit. It returns the clone of this bag's device inside a copy of its bus,
            /// or null when the device is on no bus, in which case OnSetValue drops the edit.
            /// </summary>
            internal Device PrepareForChanges()
            {
                BusInfo model = device.CurrentBusInfo;
				if(model == null)
					return null;
				return model.CopyBusInfo(device);
			}

			
			
			/// <summary>
			/// device here is the original, and its CurrentBusInfo still refers to the old bus,
			/// because CopyBusInfo re-pointed only the devices placed in the copy. Subscribers
			/// receive the modified bus and the original device. The same subscriber list is then
			/// copied onto the modified bus so later edits reach them too, and finally the clone's
			/// bag replaces this one.
			/// </summary>
			internal void ApplyChanges(Device modifiedDevice)
			{
				BusInfo realBusInfo = device.CurrentBusInfo;

                if(realBusInfo.BusInfoChanged != null)
                {
                    BusInfo modifiedBusInfo = modifiedDevice.CurrentBusInfo;
                    realBusInfo.BusInfoChanged(modifiedBusInfo, device);
                    modifiedBusInfo.BusInfoChanged = (BusInfoEventHandler)device.CurrentBusInfo.BusInfoChanged.Clone();
                }

				RaiseReplaced(modifiedDevice.Property); // replace properties within their objects
			}
			
            /// <summary>
            /// The original device stays untouched: the edit lands on the clone, and subscribers
            /// receive the modified copy through ApplyChanges.
            /// </summary>
            override protected void OnSetValue(PropertySpecEventArgs e)
            {
                Device modifiedDevice = PrepareForChanges();
				if(modifiedDevice == null)
					return;

                modifiedDevice.DoSetProperty(e);
                ApplyChanges(modifiedDevice);
            }
            
            /// <summary>
            /// Applies one edit to this bag's device. Every handled property drops the device's
            /// cached bag, so specs such as read-only flags and visible PDOs are rebuilt from the
            /// new values; unknown names return before that. Hex fields are parsed base 16, so
            /// product code "1A2" becomes 418.
            /// </summary>
            public void DoSetValue(PropertySpecEventArgs e)
            {
                string name = e.Property.Name;
                if(name == RM.GetString("properties.vendorID"))
                {
                    VendorIDTypeConverter vendorConverter = new VendorIDTypeConverter();
                    // The converter turns the grid text into a VendorDB.Vendor, and only its ID is
                    // stored.
                    device.SetVendorID(((VendorDB.Vendor)vendorConverter.ConvertFrom(e.Value)).ID);
                }
                else if(name == RM.GetString("properties.productCode"))
                    device.SetProductCode(Convert.ToUInt32((string)e.Value, 16));
				else if(name == RM.GetString("properties.standardNodeID"))
					device.SetStandardNodeID(Convert.ToUInt32((string)e.Value, 16));
                else if(name == RM.GetString("properties.dcfFile"))
                {
                    string fileName = (string)e.Value;
                    device.EdsFileName = fileName;
                }
                else if(name == RM.GetString("properties.ccdFile"))
                {
                    string fileName = (string)e.Value;
                    device.CcdFileName = fileName;
                }
                else if(name == RM.GetString("properties.nodeNumber"))
                {
                    string value = (string)new DeviceNodeNoTypeConverter().ConvertFrom(e.Value);
                    // The localized "unknown" entry maps to -1. Any other text is a node number
                    // 1..127, otherwise the converter throws and the value stays.
                    device.NodeNumber = (value == RM.GetString("properties.node.unknown")) ? -1 : int.Parse(value);
                }
                else if(e.Property.Category == RM.GetString("properties.user"))
				{
					device.SetCobIdValue(e);
				}
				else if(e.Property.Category == RM.GetString("properties.user.pdos.tx"))
				{
					// SetPdoValues stores only the show-all toggles; other PDO properties change
					// nothing here.
					device.SetPdoValues(e, true);
				}
				else if(e.Property.Category == RM.GetString("properties.user.pdos.rx"))
				{
					device.SetPdoValues(e, false);
				}
				else if(name == this.propName)
				{
					device.Name = (string)e.Value;
				}
				else
				{
					return;
				}
				
				device.InvalidateProperty();
            }
		
		
			/// <summary>
			/// Passes the range 1 to 127 to the base converter and puts the localized unknown text
			/// ahead of the numbers.
			/// </summary>
			private class DeviceNodeNoTypeConverter : BraveNex.NodeNumberTypeConverter
			{
				public DeviceNodeNoTypeConverter()
                : base(1, 127)
				{
                    this.Preceeding = new string[] { RM.GetString("properties.node.unknown") };
				}
			}
		}
	
		/// <summary>
		/// Values arrive as hex text from the grid. An unchanged value returns without raising
		/// Changed, and malformed text throws from Convert.ToInt32.
		/// </summary>
		private void SetCobIdValue(PropertySpecEventArgs e)
		{
			if(e.Property.Name == RM.GetString("properties.user.sync"))
			{
				int val = Convert.ToInt32((string)e.Value, 16);
				if(this.deviceInfo.Sync == val)return;
				this.deviceInfo.Sync = val;
				RaiseChanged(ChangedElement.SyncCobId);
			}
			else if(e.Property.Name == RM.GetString("properties.user.time"))
			{
				int val = Convert.ToInt32((string)e.Value, 16);
				if(this.deviceInfo.Time == val)return;
				this.deviceInfo.Time = val;
				RaiseChanged(ChangedElement.TimeCobId);
			}
			else if(e.Property.Name == RM.GetString("properties.user.emcy"))
			{
				int val = Convert.ToInt32((string)e.Value, 16);
				if(this.deviceInfo.Emcy == val)return;
				this.deviceInfo.Emcy = val;
				RaiseChanged(ChangedElement.EmcyCobId);
			}
			else if(e.Property.Name == RM.GetString("properties.user.sdos"))
			{
				if(this.SdosFromString((string)e.Value))
					RaiseChanged(ChangedElement.SdoCobIds);
			}
		}
	
		/// <summary>
		/// Parses SdosAsString text into two 128-slot arrays. Splitting on '(' leaves the text
		/// before the first pair at index 0, so pairs start at piece 1, and the cap on n means at
		/// most 127 are read. Example: "(601, 581), (FFFFFFFF, 0)" splits into "", "601, 581), "
		/// and "FFFFFFFF, 0)". Trimming the comma and bracket leaves "601, 581", giving 0x601 and
		/// 0x581 in slot 0, and "FFFFFFFF" parses to -1.
		/// </summary>
		public static void SdosFromString(string value, out int[] rSdo, out int[] tSdo)
		{
			string[] decomposed = value.Split(new char[] {'('});
	
			rSdo = new int[128];
			tSdo = new int[128];
	
			int j;
			int n = decomposed.Length; 
			if(n > 128) n = 128;
			for(j=1;j<n;j++)
			{
				string s = decomposed[j].Trim();
				if(s[s.Length-1] == ',')
					s = s.Substring(0, s.Length - 1).TrimEnd();
				if(s[s.Length-1] == ')')
					s = s.Substring(0, s.Length - 1).TrimEnd();
	
				string[] ids = s.Split(new char[] {','});
				if(ids.Length != 2)
				{
					break;
				}
				rSdo[j-1] = Convert.ToInt32(ids[0].Trim(), 16);
				tSdo[j-1] = Convert.ToInt32(ids[1].Trim(), 16);
			}
			
			// After the loop, j is one past the last piece tried, so stepping back gives the first
			// slot not filled (the failing slot after a break), and every slot from there on is
			// set to -1. With empty input, j stays 1 and drops to 0, so all 128 slots become -1.
			for(j--;j<128;j++)
			{
				rSdo[j] = -1;
				tSdo[j] = -1;
			}
		
		}
	
		/// <summary>
		/// One entry per line, as "bits index subindex", with bits in decimal and the others in
		/// hex: "16 2000 1A" gives 16 bits, index 0x2000 and subindex 0x1A. Lines shorter than 5
		/// characters are skipped and keep 0 in their slots, so the arrays hold one slot per line.
		/// A line with fewer than two spaces throws from Substring.
		/// </summary>
		public static void PdoMappingFromString(string value, out int[] idx, out int[] subIdx, out int[] bits)
		{
			string[] decomposed = value.Split('\n');
	
			idx = new int[decomposed.GetLength(0)];
			subIdx = new int[decomposed.GetLength(0)];
			bits = new int[decomposed.GetLength(0)];
	
			for (int row = 0; row < decomposed.GetLength(0); row++ )
			{
				string pdo = decomposed[row];
				if(pdo.Length < 5) continue; //(1 0000 00)
	
				int eIdx;
				int eSubIdx;
				int eBits;
	
				int i1 = pdo.IndexOf(" ", 0);
				int i2 = pdo.IndexOf(" ", i1 + 1);
	
				int l = pdo.Length;
	
				string sbits = pdo.Substring(0, i1);
				string sidx = pdo.Substring(i1+1, i2-i1-1);
				string ssubtidx = pdo.Substring(i2+1, l-i2-1);
	
	
				eBits = Convert.ToInt32(sbits, 10);
				eIdx = Convert.ToInt32(sidx, 16);
				eSubIdx = Convert.ToInt32(ssubtidx, 16);
				
				bits[row] = eBits;
				idx[row] = eIdx;
				subIdx[row] = eSubIdx;
			}
		}
	
	
		/// <summary>
		/// Writes only the slots whose ids differ and reports whether any did; that result decides
		/// whether SetCobIdValue raises SdoCobIds. Slots missing from the text become -1.
		/// </summary>
		internal bool SdosFromString(string value)
		{
			int[] rSdo;
			int[] tSdo;
			SdosFromString(value, out rSdo, out tSdo);
			bool changedCob = false;
			for(int i = 0; i < 128; i++)
			{
                if(this.deviceInfo.GetCobIDForRSdo(i) != rSdo[i])
                {
                    this.deviceInfo.AddRSdo(rSdo[i], i);
                    changedCob = true;
                }
				if(this.deviceInfo.GetCobIDForTSdo(i) != tSdo[i])
            	{
                    this.deviceInfo.AddTSdo(tSdo[i], i);
            		changedCob = true;
            	}
			}
			return changedCob;
		}
		
		/// <summary>
		/// Only the show-all toggles are stored, in static flags shared by all devices. The return
		/// value says whether the name was one of them, and DoSetValue ignores it.
		/// </summary>
		private bool SetPdoValues(PropertySpecEventArgs e, bool tPdo)
		{
			string name = e.Property.Name;
			
			if(name == RM.GetString("properties.user.show.all"))
			{
				if(tPdo)
					bShowAllTPdos = (bool)e.Value;
				else
					bShowAllRPdos = (bool)e.Value;
				return true;
			}
			return false;
		}


        /// <summary>
        /// Static, so toggling show-all on one device changes the PDO list of every device's next
        /// bag.
        /// </summary>
        private static bool bShowAllTPdos;
        private static bool bShowAllRPdos;

	
		/// <summary>
		/// Returns the live proxy, not a copy; GetDeviceInfos sorts these same objects.
		/// </summary>
		public IDeviceInfo DeviceInfo
		{
			get
			{
				return deviceInfo;
			}
		}
	
        /// <summary>
        /// Does nothing while the node is unknown. Otherwise it loads the PredefMscsDeviceInfo
        /// settings for that node into deviceInfo and raises one Changed event each for Sync, Time,
        /// Emcy, SDO and PDO settings, whether or not they changed.
        /// </summary>
        public void ApplyPredefMscs()
		{
            if(deviceInfo.Node == UnknownNodeNumber)
				return;

			int node = NodeNumber;
			PredefMscsDeviceInfo predefMscsInfo = new PredefMscsDeviceInfo(node);
            predefMscsInfo.Silent = true; // don't print download logging
			deviceInfo.Load(predefMscsInfo);

			RaiseChanged(ChangedElement.SyncCobId);
			RaiseChanged(ChangedElement.TimeCobId);
			RaiseChanged(ChangedElement.EmcyCobId);
			RaiseChanged(ChangedElement.SdoCobIds);
			RaiseChanged(ChangedElement.Pdos);
		}
	
        /// <summary>
        /// Re-reads the configured file; a null or empty name does nothing.
        /// </summary>
        public void ApplyDcfValues()
        {
            LoadDcfFile(this.edsFileName);
        }

		/// <summary>
		/// Runs on the clone during OnSetValue. After the file name or node number changes while a
		/// file is configured, the user is asked whether to load values from the file. On yes, the
		/// file is read and the current bag is told to replace itself with a freshly built one.
		/// </summary>
		private void DoSetProperty(PropertySpecEventArgs e)
		{
		    ((PropertyBag)Property).DoSetValue(e);

		    string name = e.Property.Name;
            if ((name == RM.GetString("properties.dcfFile") && this.EdsFileName.Trim().Length > 0) ||
                (name == RM.GetString("properties.nodeNumber") && this.EdsFileName.Trim().Length > 0))
		    {
		        System.Windows.Forms.DialogResult x = System.Windows.Forms.MessageBox.Show(string.Format(RM.GetString("load_dcf_values"), this.EdsFileName.Trim()), RM.GetString("load_dcf_values_caption"),
		            System.Windows.Forms.MessageBoxButtons.YesNo);
					
		        if(x == System.Windows.Forms.DialogResult.Yes)
		        {

		            this.ApplyDcfValues();
                    // DoSetValue has already dropped the cache, so bag is a bag built before the
                    // reload. After InvalidateProperty, Property builds another one that reflects
                    // the file's values.
                    CanPropertyBag bag = Property;
                    this.InvalidateProperty();
                    bag.RaiseReplaced(Property);
		        }
		    }

		}


        /// <summary>
        /// Forwards the command name to the static ExecuteCommandEvent with this device as sender.
        /// </summary>
        public void ExecuteCommand(string commandName)
        {
            OnExecuteCommandEvent(this, commandName);
        }

        public void SignalRemoved()
        {
            OnRemoved(this);
        }

        public void SignalCcdFileChanged()
        {
            OnCcdFileChanged(this);
        }

        /// <summary>
        /// These events are static, so one subscription hears from every device, and handlers tell
        /// devices apart by sender.
        /// </summary>
        public static event System.EventHandler<GetCommandsEventArgs> GetCommandNames;
        public static event System.EventHandler<ExecuteCommandEventArgs> ExecuteCommandEvent;
        public static event System.EventHandler<EventArgs> Removed;
 
        /// <summary>
        /// Handlers fill args.Commands; with no handler, the list is whatever GetCommandsEventArgs
        /// starts with.
        /// </summary>
        protected static System.Collections.Generic.List<GetCommandsEventArgs.Command> OnGetCommands(object sender, string ccdFile)
        {
            GetCommandsEventArgs args = new GetCommandsEventArgs();

            GetCommandNames?.Invoke(sender, args);

            return args.Commands;
        }

        protected static void OnExecuteCommandEvent(object sender, string commandName)
        {
            ExecuteCommandEventArgs args = new ExecuteCommandEventArgs() {CommandName = commandName};

            ExecuteCommandEvent?.Invoke(sender, args);
        }

        protected static void OnRemoved(object sender)
        {
            if (Removed != null)
                Removed(sender, EventArgs.Empty);
        }

        public static event System.EventHandler<EventArgs> CcdFileChanged;

        protected static void OnCcdFileChanged(object sender)
        {
            CcdFileChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Queries GetCommandNames subscribers again on every read.
        /// </summary>
        public System.Collections.Generic.List<GetCommandsEventArgs.Command> Commands => OnGetCommands(this, CcdFileName);
    }
	}
}
