/*
 * Decodes received CAN frames into CANopen protocol packages and describes each device's
 * communication setup as read from an object directory. CanOpenProtocol.Analyze handles remote
 * frames first. It then offers the frame to open multi-frame streams, then to every configured
 * device, and finally to a predefined default for each node not configured, stopping at the first
 * package recognised. DeviceInfoFromObjDir reads the COB-IDs of SDOs, PDOs, SYNC, TIME and EMCY,
 * plus the PDO mappings, from an IObjectDirectory. CodbObjectDir and its nested classes adapt a
 * Codb object table to that interface as a directory that cannot be written. Writes made through
 * IDeviceWritable only reach directories that implement IObjectDirectoryWriteable.
 */
using System;
using CommBase.Protocol;
using CommBase;
using System.Collections;
using CanComm;
using Command;
using System.Windows.Forms;
using ControlsBase;
using Eds;
using Eds.CODB;
using Eds.ObjDir;

namespace CanOpenProtocol
{
    #region NulMessageWindow

    /// <summary>
    /// Every member has an empty body, so printed messages and clear requests are discarded.
    /// </summary>
    class NulMessageWindow : IMessageWindow
    {
        #region IMessageWindow Members

        public void Print(string file, int line, int column, string message)
        {
        }

        public void Print(MessageFileType fileType, string file, int line, int column, string message)
        {
        }

        public void ClearAllMessages()
        {
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// CanOpen implementation of IProtocol
    /// </summary>
    public class CanOpenProtocol : IProtocol
    {
        /// <summary>
        /// Valid CANopen node IDs run from 1 to 127. Slot n-1 of predefMscs and workingMscs belongs
        /// to node n.
        /// </summary>
        public const int MinNode = 1;
        public const int MaxNode = 127;

        IBusInfo busInfo;
        /// <summary>
        /// Holds open multi-frame exchanges: node-guard requests added here, and whatever RSdo.Make
        /// adds to the list it receives. Analyze offers each new frame to these, newest first, and
        /// drops a stream once its Status becomes non-zero.
        /// </summary>
        ArrayList streams = new ArrayList();

        /// <summary>
        /// predefMscs is built once in the constructor and never changed. workingMscs is refilled
        /// from it for every analysed frame, and the nodes that the bus configuration covers are
        /// then cleared from it.
        /// </summary>
        IDeviceInfo[] predefMscs = new IDeviceInfo[MaxNode];
        IDeviceInfo[] workingMscs = new IDeviceInfo[MaxNode];

        /// <summary>
        /// .ctor for CanOpen protocol
        /// </summary>
        /// <param name="busInfo"></param>
        public CanOpenProtocol(IBusInfo busInfo)
        {
            this.busInfo = busInfo;

            // Fills slot i with a default description for node i+1, so nodes 1 through 127 each
            // get one.
            for (int i = 0; i < predefMscs.Length; i++)
                predefMscs[i] = new PredefMscsDeviceInfo(MinNode + i);
        }

        #region IProtocol Members

        IPackage IProtocol.Analyze(ICommPackage canPackage, out IError[] error)
        {
            error = null;

            ICanPackage pck = canPackage as ICanPackage;

            // For remote-request frames, only node-guard requests are recognised. A matching
            // request is kept in streams so that later frames can be offered to it as a stream.
            if (pck.RTR)
            {
                if (NodeguardRequest.Check(pck))
                {
                    IPackage nodeguardRequest = NodeguardRequest.Make(pck, out error);

                    streams.Add(nodeguardRequest);

                    return nodeguardRequest;
                }
                else
                    return UnknownPackage.Make(pck, out error);
            }

            // Walks the list from its end, so the newest stream gets the frame first. Removing the
            // current stream only shifts entries that have already been visited, so the lower
            // indices still to be visited stay valid.
            int streamCount = streams.Count;

            while (streamCount > 0)
            {
                IStream stream = (IStream)streams[--streamCount];

                // The finally block also runs when a package is returned, so a stream that has
                // just completed is removed even when it produced the result.
                try
                {
                    IPackage package = stream.StreamSegment(canPackage, out error);
                    if (package != null)
                        return package;
                }
                finally
                {
                    // release the stream object if no more segment expected
                    if ((int)stream.Status != 0)
                        streams.Remove(stream);
                }
            }

            // Restores every predefined default before each frame, because the loop below clears
            // slots on a per-frame basis.
            predefMscs.CopyTo(workingMscs, 0);

            // check devices added by user
            foreach (IDeviceInfo devInfo in busInfo.GetDeviceInfos())
            {
                // Devices with node -1 are not offered the frame and do not hide any predefined
                // default.
                if (devInfo.Node == -1)
                    continue;

                IPackage package = Analyze(pck, devInfo, busInfo, out error);

                if (package != null)
                    return package;

                // Clears the default for a node the user has configured, so it is not tried a
                // second time below. For example, a device on node 5 clears slot 4. The range
                // check skips node numbers outside 1 to 127.
                int node = devInfo.Node;
                if (node >= MinNode && node < MinNode + workingMscs.Length)
                    workingMscs[node - MinNode] = null;
            }

            // Tries the remaining predefined defaults in ascending node order. The first one that
            // yields a package wins.
            for( int i=0;i<workingMscs.Length;i++)
            {
                if (workingMscs[i] == null)
                    continue;

                IDeviceInfo devInfo = workingMscs[i];

                IPackage package = Analyze(pck, devInfo, busInfo, out error);

                if (package != null)
                    return package;
            }

            // Reached when no stream, configured device or default recognised the frame.
            return UnknownPackage.Make(pck, out error);        
        
        }

        #endregion

        /// <summary>
        /// Tests the frame against each service in a fixed order and builds the first match. NMT is
        /// tested without the device; every later check gets deviceInfo. RSdo.Make also receives
        /// the shared streams list. A null result tells the caller to try the next device.
        /// </summary>
        private IPackage Analyze(ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo busInfo, out IError[] error)
        {
            error = null;

            if (Nmt.Check(canPackage))
                return Nmt.Make(canPackage, out error);
            else
            if (Sync.Check(canPackage, deviceInfo))
                return Sync.Make(canPackage, busInfo, out error);
            else
            if (Heartbeat.Check(canPackage, deviceInfo))
                return Heartbeat.Make(canPackage, deviceInfo, out error);
            else
            if (Emergency.Check(canPackage, deviceInfo))
                return Emergency.Make(canPackage, deviceInfo, out error);
            else
            if (Time.Check(canPackage, deviceInfo))
                return Time.Make(canPackage, deviceInfo, busInfo, out error);
            else
            if (TSdo.Check(canPackage, deviceInfo))
                return TSdo.Make(canPackage, deviceInfo, out error);
            else
            if (RSdo.Check(canPackage, deviceInfo))
                return RSdo.Make(canPackage, deviceInfo, streams, out error);
            else
            if (Pdo.Check(canPackage, deviceInfo))
                return Pdo.Make(canPackage, deviceInfo, busInfo, out error);

            return null;
        }
    }

    /// <summary>
    /// Device description whose object directory is a read-only CodbObjectDir over the given Codb
    /// for one node.
    /// </summary>
    public class CodbDeviceInfo : DeviceInfoFromObjDir
    {
        public CodbDeviceInfo(Codb codb, int node)
            : base(node, new CodbObjectDir(codb, node))
        {
        }

        /// <summary>
        /// Parses a directory value text through ObjectDirectory.TextToInt64, passing the node
        /// along. Returns -1 when parsing fails, so a failure cannot be told apart from a parsed
        /// value of -1.
        /// </summary>
        public static long TextToValue(string text, int node)
        {
            long val = -1;
            if (ObjectDirectory.TextToInt64(text, node, out val))
                return val;
            else
                return -1;
        }
    }

    /// <summary>
    /// Adapts a Codb object table to IObjectDirectory. It does not implement
    /// IObjectDirectoryWriteable, so DeviceInfoFromObjDir.AddSub rejects every write to it.
    /// </summary>
    class CodbObjectDir : IObjectDirectory
    {
        private Codb dir;
        private int node;

        public CodbObjectDir(Codb codb, int node)
        {
            dir = codb;
            this.node = node;
        }

        #region IObjectDirectory Members

        public IIndex this[int i]
        {
            get
            {
                // The index is cast to ushort, so values above 0xFFFF wrap around. An index that
                // is not in the table yields null.
                ObjectEntry obj = dir.ObjectTable[(ushort)i];
                return (obj == null) ? null : CodbIndex.CreateObject(obj.Entry, node);
            }
        }

        /// <summary>
        /// Create a subindex. The type is implicitly derived from index/subindex
        /// </summary>
        /// <param name="index"></param>
        /// <param name="sub"></param>
        /// <returns></returns>
        public bool CreateSubIdx(int index, byte sub)
        {
            // Always returns false; subindices cannot be created in this directory.
            return false;
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Returns the same instance, so every clone shares this directory.
            return this;
        }

        #endregion

        #region CodbIndex Class

        /// <summary>
        /// Wraps one object entry of the Codb table. An entry may hold a subindex list (a record or
        /// array) or only its own data (a plain variable).
        /// </summary>
        class CodbIndex : IIndex
        {
            ObjectEntryData obj;
            int node;
            bool bNoSub;

            public static CodbIndex CreateObject(ObjectEntryData obj, int node)
            {
                return new CodbIndex(obj, node);
            }

            private CodbIndex(ObjectEntryData obj, int node)
            {
                // Marks an entry that has neither subindices nor a default value. Such an entry
                // only ever yields an empty subindex 0.
                if ((obj.Subindex == null || obj.Subindex.Count == 0) && obj.Data.DefaultValue.Length == 0)
                    bNoSub = true;

                this.obj = obj;
                this.node = node;
            }

            #region IDirectoryEntry Members

            public ISubIndex this[byte i]
            {
                get
                {
                    // Looks up the subindex list unless the entry has none. When no subindex is
                    // found, subindex 0 falls back to the entry's own data (or to an empty
                    // subindex if it has no default). That way a plain variable's value reads as
                    // index[0].Value, which GetCobId relies on.
                    SubindexEntry subIndex = (bNoSub || obj.Subindex == null) ? null : obj.Subindex[i];
                    if (subIndex == null)
                    {
                        if (i == 0)
                        {
                            if (obj.Data.DefaultValue.Length == 0)
                                return new CodbSubIndexEmpty(node);
                            else
                                return new CodbSubIndex(obj.Data, node);
                        }
                        else
                            return null;
                    }
                    else
                        return new CodbSubIndex(subIndex.Data, node);
                }
            }

            public int Length
            {
                get
                {
                    // Counts the entries in the subindex list, and is 0 for a plain variable.
                    // GetMapping reads mapping entries from subindex 1 up to Length-1.
                    return (obj.Subindex == null) ? 0 : obj.Subindex.Count;
                }
				// Assignments are ignored.
				set
				{
					// ReadOnly
				}
			}

            public string Name
            {
                get
                {
                    return obj.Data.ParameterName;
                }
            }

            public ushort DataType
            {
                get { return obj.Data.DataType; }
            }

            public string Description
            {
                get
                {
                    return String.Empty;
                }
            }

            #endregion

            #region CanDirectorySubEntry

            /// <summary>
            /// Exposes one Codb data entry as a subindex. Its value comes from the default value
            /// text.
            /// </summary>
            class CodbSubIndex : ISubIndex
            {
                EntryData sub;
                int node;

                public CodbSubIndex(EntryData sub, int node)
                {
                    this.sub = sub;
                    this.node = node;
                }

                #region IDirectorySubEntry Members

                public ushort DataType
                {
                    get { return sub.DataType; }
                }

                public string Name
                {
                    get
                    {
                        return sub.ParameterName;
                    }
                }

                public string Description
                {
                    get
                    {
                        return String.Empty;
                    }
                }

                public int Value
                {
                    get
                    {
                        // Returns -1 when no default value is given or parsing fails. Otherwise
                        // the parsed 64-bit value is cast to int, which keeps only its low 32
                        // bits.
                        return (sub.DefaultValue.Length == 0) ? -1 : (int)CodbDeviceInfo.TextToValue(sub.DefaultValue, node);
                    }
                    set
                    {
                        // ReadOnly
                    }
                }

                public bool ReadOnly
                {
                    // Only the exact access strings "ro" and "const" count as read-only; the
                    // comparison is case-sensitive.
                    get { return sub.AllowedAccess == "ro" || sub.AllowedAccess == "const"; }
                }
                #endregion
            }

            class CodbSubIndexEmpty : ISubIndex
            {
                int node;
                public CodbSubIndexEmpty(int node)
                {
                    this.node = node;
                }

                #region IDirectorySubEntry Members

                public ushort DataType
                {
                    get { return 0; }
                }

                public string Name
                {
                    get
                    {
                        return String.Empty;
                    }
                }

                public string Description
                {
                    get
                    {
                        return String.Empty;
                    }
                }

                /// <summary>
                /// A value of -1 makes GetMapping treat the object as having no mapping, and makes
                /// GetCobIds treat it as a gap.
                /// </summary>
                public int Value
                {
                    get
                    {
                        return -1;
                    }
                    set
                    {
                        // ReadOnly
                    }
                }

                public bool ReadOnly
                {
                    get { return true; }
                }
                #endregion
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// This class describes the objects of some CiA communication profile objects
    /// </summary>
    public class CanOpenStd
    {
        /// <summary>
        /// Indices of communication-profile objects. Each *Para constant is the first of a block of
        /// consecutive parameter records.
        /// </summary>
        public const int DeviceType = 0x1000;
        public const int DeviceName = 0x1008;

        public const int TimeCommPara = 0x1012;
        public const int SyncCommPara = 0x1005;
        public const int EmcyCommPara = 0x1014;

        public const int HeartBeatProducer = 0x1017;
        public const int Identity = 0x1018;

        public const int RPdoCommPara = 0x1400;
        public const int TPdoCommPara = 0x1800;

        public const int RPdoMapPara = 0x1600;
        public const int TPdoMapPara = 0x1A00;

        public const int RSdoCommPara = 0x1200;
        public const int TSdoCommPara = 0x0000;

        /// <summary>
        /// Number of consecutive PDO (512) and SDO (128) records that are scanned from each
        /// starting index.
        /// </summary>
        public const int PdoCount = 0x200;
        public const int SdoCount = 0x080;

        /// <summary>
        /// True when bit 31 of the COB-ID is set. For example, 0x80000181 yields true and
        /// 0x00000181 yields false.
        /// </summary>
        public static bool Disabled(int cobid)
        {
            return (((cobid & 0x80000000) >> 31) == 1) ? true : false;
        }
    }

    /// <summary>
    /// Device description built from an object directory. It caches COB-ID tables and PDO mappings
    /// read from the directory, and IDeviceWritable writes go both into those caches and into the
    /// directory when it is writable.
    /// </summary>
    public class DeviceInfoFromObjDir : IDeviceInfo, ICloneable, IDeviceWritable
    {
        // node
        private int node;
        /// <summary>
        /// These block-transfer settings are not read from the directory. They only change through
        /// the IDeviceWritable setters and are copied by the instance Clone.
        /// </summary>
        bool useSdoBlockTransfer;
        int sdoBlockTransferSize;
        bool useSdoBlockTransferFallback;

        // object directory
        private IObjectDirectory objDir;

        // special objects
        //   communication profile area

        // device type 0x1000
        // device name 0x1008

        // identity 0x1018

        // time, sync, emergency
        private int time, sync, emcy;
        /// <summary>
        /// Both caches are null until first requested, and Init resets them to null so they are
        /// rebuilt lazily.
        /// </summary>
        private IMapping[] rPdoMapping, tPdoMapping;
        /// <summary>
        /// Position i in each array corresponds to record start+i. Gaps inside the array hold -1,
        /// and trailing gaps are dropped, so an array may be shorter than the record count.
        /// </summary>
        private int[] rPdos = new int[0];
        private int[] tPdos = new int[0];

        private int[] rSdos = new int[0];
        private int[] tSdos = new int[0];

        /// <summary>
        /// While this is false, between BeginUpdate and EndUpdate, the mapping caches are not
        /// rebuilt.
        /// </summary>
        private bool bDoUpdate = true;

        public DeviceInfoFromObjDir(int node, IObjectDirectory objDir)
        {
            this.node = node;
            this.objDir = objDir;

            // With a null directory Init is skipped: the COB-ID arrays stay empty and time, sync
            // and emcy stay 0.
            if (objDir != null)
                Init();
        }

        /// <summary>
        /// Only used by the Clone methods, which fill in every field themselves.
        /// </summary>
        private DeviceInfoFromObjDir()
        {
        }

        #region IDeviceInfo Members

        int IDeviceInfo.Node
        {
            get { return node; }
        }

        bool IDeviceInfo.UseSdoBlockTransfer => useSdoBlockTransfer;

        int IDeviceInfo.SdoBlockTransferSize => sdoBlockTransferSize;

        bool IDeviceInfo.UseSdoBlockTransferFallback => useSdoBlockTransferFallback;

        /// <summary>
        /// Re-reads every cached COB-ID from the directory and drops the cached mappings. EndUpdate
        /// calls it again after batched writes.
        /// </summary>
        private void Init()
        {
            rPdos = GetCobIds(CanOpenStd.RPdoCommPara, CanOpenStd.PdoCount, 1);
            tPdos = GetCobIds(CanOpenStd.TPdoCommPara, CanOpenStd.PdoCount, 1);

            rSdos = GetCobIds(CanOpenStd.RSdoCommPara, CanOpenStd.SdoCount, 1);
            // Both SDO directions come from the same 0x1200 records: subindex 1 for rSdos and
            // subindex 2 for tSdos.
            tSdos = GetCobIds(CanOpenStd.RSdoCommPara, CanOpenStd.SdoCount, 2);

            time = GetCobId(CanOpenStd.TimeCommPara);
            if (time != -1)
            {
                // When bit 30 is set, bits 30 and 31 are cleared and only the identifier is kept.
                // For example, 0x40000100 becomes 0x100. Without bit 30 the value is kept as read.
                if ((time & 0x40000000) != 0)
                    time &= 0x3FFFFFFF;
            }
            emcy = GetCobId(CanOpenStd.EmcyCommPara);
            sync = GetCobId(CanOpenStd.SyncCommPara);
            if (sync != -1)
            {
                // A value with bit 30 set keeps only its low 30 bits: 0x40000080 becomes 0x80. A
                // value with both bits 30 and 31 clear becomes -1: 0x00000080 becomes -1. A value
                // with only bit 31 set is kept unchanged.
                if ((sync & 0x40000000) != 0)
                    sync &= 0x3FFFFFFF;
                else
                if ((sync & 0x80000000) == 0)
                    sync = -1;
            }
            rPdoMapping = tPdoMapping = null;
        }

        /// <summary>
        /// Reads subindex subIdx from consecutive records, stopping at the first missing record.
        /// For example, if 0x1400 and 0x1402 qualify and 0x1401 is present but too short, the
        /// result is [cob0, -1, cob2]. If 0x1402 were missing instead, the result would be just
        /// [cob0].
        /// </summary>
        private int[] GetCobIds(int start, int count, byte subIdx)
        {
            ArrayList values = new ArrayList();

            int startValue = 0;

            for (int i = start; i < start + count; i++)
            {
                IIndex index = objDir[i];

                if (index == null)
                    break;

                // Subindex 0 holds the highest subindex present. A record too short to contain
                // subIdx is counted as a gap rather than read.
                if (index[0].Value < (int)subIdx)
                {
                    startValue++;
                    continue;
                }

                // Gaps are written as -1 only once a later record qualifies, which keeps positions
                // aligned and leaves no trailing -1 entries.
                while (startValue > 0)
                {
                    values.Add(-1);
                    startValue--;
                }

                values.Add(index[subIdx].Value);
            }

            return (int[])values.ToArray(typeof(int));
        }

        private bool SetCobId(int index, byte subIdx, int value)
        {
            return AddSub(index, subIdx, value);
        }

        /// <summary>
        /// Returns the value of a plain variable object through its subindex 0, or -1 when the
        /// object is absent.
        /// </summary>
        private int GetCobId(int start)
        {
            IIndex index = objDir[start];

            if (index == null)
                return -1;

            return index[0].Value;
        }

        private bool SetCobId(int start, int value)
        {
            return SetCobId(start, 0, value);
        }

        /// <summary>
        /// Linear search that returns the SDO or PDO number, meaning the array position, of the
        /// first matching COB-ID, or -1 when none matches.
        /// </summary>
        int IDeviceInfo.GetRSdoFromCobID(int cobID)
        {
            for( int i=0, ct = rSdos.Length;i < ct;i++)
                if( rSdos[i] == cobID)
                    return i;
            
            return -1;
        }

        int IDeviceInfo.GetTSdoFromCobID(int cobID)
        {
            for (int i = 0, ct = tSdos.Length; i < ct; i++)
                if (tSdos[i] == cobID)
                    return i;

            return -1;
        }

        int IDeviceInfo.GetRPdoFromCobID(int cobID)
        {
            for (int i = 0, ct = rPdos.Length; i < ct; i++)
                if (rPdos[i] == cobID)
                    return i;

            return -1;
        }

        int IDeviceInfo.GetTPdoFromCobID(int cobID)
        {
            for (int i = 0, ct = tPdos.Length; i < ct; i++)
                if (tPdos[i] == cobID)
                    return i;

            return -1;
        }

        /// <summary>
        /// A number beyond the cached array yields -1, the same as a gap inside the array.
        /// </summary>
        int IDeviceInfo.GetCobIDForRSdo(int sdoNumber)
        {
            return (sdoNumber < rSdos.Length) ? rSdos[sdoNumber] : -1;
        }

        int IDeviceInfo.GetCobIDForTSdo(int sdoNumber)
        {
            return (sdoNumber < tSdos.Length) ? tSdos[sdoNumber] : -1;
        }

        int IDeviceInfo.GetCobIDForRPdo(int pdoNumber)
        {
            return (pdoNumber < rPdos.Length) ? rPdos[pdoNumber] : -1;
        }

        int IDeviceInfo.GetCobIDForTPdo(int pdoNumber)
        {
            return (pdoNumber < tPdos.Length) ? tPdos[pdoNumber] : -1;
        }

        int IDeviceInfo.Emcy
        {
            get { return emcy; }
        }

        int IDeviceInfo.Sync
        {
            get { return sync; }
        }

        int IDeviceInfo.Time
        {
            get { return time; }
        }

        /// <summary>
        /// Collects every mapping present among the 512 records. The list is compacted, so position
        /// i equals PDO number i only when PDOs 0 through i all have a mapping. Returns null when
        /// none is found.
        /// </summary>
        private IMapping[] GetMappings(int startPdoMappingPara)
        {
            ArrayList maps = new ArrayList();
            int lastPdo = -1;

            for (int i = 0; i < CanOpenStd.PdoCount; i++)
            {
                IMapping map = GetMapping(i, startPdoMappingPara);

                if (map != null)
                {
                    lastPdo = i;
                    maps.Add(map);
                }
            }

            return (lastPdo == -1) ? null : (IMapping[])maps.ToArray(typeof(IMapping));
        }

        /// <summary>
        /// Builds the mapping of one PDO from its mapping record. Returns null when the number is
        /// out of range, the record is absent, subindex 0 has no usable value, or no entries follow
        /// it.
        /// </summary>
        private IMapping GetMapping(int pdoNumber, int startPdoMappingPara)
        {
            if (pdoNumber >= CanOpenStd.PdoCount || pdoNumber < 0)
                return null;

            int index = startPdoMappingPara + pdoNumber;
            IIndex dir = objDir[index];

            if (dir == null)
                return null;

            ISubIndex sub = dir[0];
            // Subindex 0 is the number of enabled entries. It is stored as is, and may be smaller
            // than the number of entries read.
            int enabled = sub.Value;
            if (enabled == -1)
                return null;

            ArrayList entryValues = new ArrayList();

            byte i = 1;
            // Entries are read from subindex 1 upwards and stop at the first missing subindex.
            for (; i < dir.Length; i++)
            {
                sub = dir[i];

                if (sub == null)
                    break;

                entryValues.Add(new StdMappingEntry(sub));
            }

            // Reached when the loop added nothing, either because Length is at most 1 or because
            // subindex 1 is missing.
            if (i == 1)
            {
                return null;
            }

            return new StdMapping(enabled, entryValues);
        }

        /// <summary>
        /// Builds the cache on first use. While an update is in progress nothing is built, so this
        /// returns null until EndUpdate.
        /// </summary>
        public IMapping[] GetRPdoMapping()
        {
            if (rPdoMapping == null)
                ((IDeviceWritable)this).UpdateRPdoMapping();

            return rPdoMapping;
        }

        public IMapping[] GetTPdoMapping()
        {
            if (tPdoMapping == null)
                ((IDeviceWritable)this).UpdateTPdoMapping();

            return tPdoMapping;
        }

        IObjectDirectory IDeviceInfo.ObjectDirectory
        {
            get { return objDir; }
        }

        int IDeviceWritable.Node
        {
            set { node = value; }
        }

        /// <summary>
        /// The cached field changes even when the directory write fails on a directory that cannot
        /// be written.
        /// </summary>
        int IDeviceWritable.Emcy
        {
            set
            {
                emcy = value;
                SetCobId(CanOpenStd.EmcyCommPara, value);
            }
        }

        int IDeviceWritable.Time
        {
            set
            {
                time = value;
                SetCobId(CanOpenStd.TimeCommPara, value);
            }
        }

        /// <summary>
        /// The field keeps the value as given. When bits 30 and 31 are both clear, bit 30 is added
        /// before the directory write. For example, setting 0x80 writes 0x40000080, which Init
        /// decodes back to 0x80.
        /// </summary>
        int IDeviceWritable.Sync
        {
            set
            {
                sync = value;
                if ((value & 0xC0000000) == 0)
                    value |= 0x40000000;
                SetCobId(CanOpenStd.SyncCommPara, value);
            }
        }

        bool IDeviceWritable.UseSdoBlockTransfer
        {
            set => useSdoBlockTransfer = value;
        }

        int IDeviceWritable.SdoBlockTransferSize
        {
            set => sdoBlockTransferSize = value;
        }

		bool IDeviceWritable.UseSdoBlockTransferFallback
        {
            set => useSdoBlockTransferFallback = value;
        }

		/// <summary>
		/// Writes the enabled-entry count into subindex 0 of the mapping record. The result of the
		/// write is ignored and the cached mappings are not refreshed.
		/// </summary>
		public void SetRPdoMapEnabled(int pdo, int enabledEntries)
        {
            AddSub(CanOpenStd.RPdoMapPara + pdo, 0, enabledEntries);
        }

        public void SetTPdoMapEnabled(int pdo, int enabledEntries)
        {
            AddSub(CanOpenStd.TPdoMapPara + pdo, 0, enabledEntries);
        }

        /// <summary>
        /// Create a new entry
        /// </summary>
        /// <param name="index">index of the entry</param>
        /// <param name="sub">subindex of the entry</param>
        /// <param name="value">value of the entry</param>
        /// <returns>true, successful. otherwise false</returns>
        public bool AddSub(int index, byte sub, int value)
        {
            // Writes only succeed on directories that implement IObjectDirectoryWriteable. The
            // subindex must be created successfully before its value is set.
            if (!(objDir is IObjectDirectoryWriteable))
                return false;

            IObjectDirectoryWriteable objDirWriteable = (IObjectDirectoryWriteable)objDir;

            if (!objDirWriteable.CreateSubIdx(index, sub))
                return false;

            objDirWriteable.GetIndexWriteable(index).GetSubIndexWriteable(sub).Value = value;

            return true;
        }

        /// <summary>
        /// Writes one COB-ID into record start+number and keeps the matching cached array in step.
        /// It fails for numbers outside 0 to count-1 and when the directory write fails.
        /// </summary>
        private bool AddAnyXdoCobId(int cobId, int number, int count, int start, byte sub, ref int[] ids)
        {
            if (number >= count || number < 0)
                return false;

            bool res = this.SetCobId(start + number, sub, cobId);

            if (res)
            {
                // Raises subindex 0 so that the record counts as containing this subindex, which
                // GetCobIds needs in order to read it back.
                if (objDir[start + number][0].Value < (int)sub)
                    this.SetCobId(start + number, 0, (int)sub);

                // Replaces the entry in place when the array already reaches this number.
                // Otherwise it re-reads the whole array. For example, adding PDO 4 to a 2-entry
                // array gives [a, b, -1, -1, new].
                if (number < ids.Length)
                    ids[number] = cobId;
                else
                    ids = GetCobIds(start, count, sub);
            }

            return res;
        }

        bool IDeviceWritable.AddRSdo(int cobID, int sdoNumber)
        {
            return AddAnyXdoCobId(cobID, sdoNumber, CanOpenStd.SdoCount, CanOpenStd.RSdoCommPara, 1, ref rSdos);
        }

        bool IDeviceWritable.AddTSdo(int cobID, int sdoNumber)
        {
            // Uses the 0x1200 records at subindex 2, matching how Init reads tSdos.
            return AddAnyXdoCobId(cobID, sdoNumber, CanOpenStd.SdoCount, CanOpenStd.RSdoCommPara, 2, ref tSdos);
        }

        bool IDeviceWritable.AddRPdo(int cobID, int pdoNumber)
        {
            return AddAnyXdoCobId(cobID, pdoNumber, CanOpenStd.PdoCount, CanOpenStd.RPdoCommPara, 1, ref rPdos);
        }

        bool IDeviceWritable.AddTPdo(int cobID, int pdoNumber)
        {
            return AddAnyXdoCobId(cobID, pdoNumber, CanOpenStd.PdoCount, CanOpenStd.TPdoCommPara, 1, ref tPdos);
        }

        /// <summary>
        /// Does nothing while an update is in progress, so the cache keeps its previous contents.
        /// </summary>
        void IDeviceWritable.UpdateRPdoMapping()
        {
            if (bDoUpdate)
                rPdoMapping = GetMappings(CanOpenStd.RPdoMapPara);
        }

        void IDeviceWritable.UpdateTPdoMapping()
        {
            if (bDoUpdate)
                tPdoMapping = GetMappings(CanOpenStd.TPdoMapPara);
        }

        bool IDeviceWritable.AddRPdoMapEntry(int pdo, byte entry, byte bits, ushort index, byte sub)
        {
            return AddMappingEntry(pdo, entry, bits, index, sub, true);
        }

        bool IDeviceWritable.AddTPdoMapEntry(int pdo, byte entry, byte bits, ushort index, byte sub)
        {
            return AddMappingEntry(pdo, entry, bits, index, sub, false);
        }

        /// <summary>
        /// Writes one packed mapping entry into subindex entry+1 of the PDO's mapping record, then
        /// refreshes the matching mapping cache.
        /// </summary>
        private bool AddMappingEntry(int pdo, byte entry,
            byte bits, ushort index, byte sub, bool rPdo)
        {
            IMapping[] maps = rPdo ? rPdoMapping : tPdoMapping;
            int pdoStartIndex = rPdo ? CanOpenStd.RPdoMapPara : CanOpenStd.TPdoMapPara;
            int pdoIndex = pdoStartIndex + pdo;

            int value = StdMappingEntry.Value(bits, index, sub);
            // Decided before writing. An in-place refresh is only valid when the cache exists and
            // PDOs 0 through pdo all have mappings, because only then does position pdo in the
            // compacted cache belong to this PDO.
            bool inPlace = maps != null && pdo < maps.Length && MappingsContiguous(pdo, pdoStartIndex);

            // Entry numbers are zero-based, so entry 0 goes to subindex 1. The byte cast wraps
            // entry 255 to subindex 0.
            bool res = SetCobId(pdoIndex, (byte)(entry + 1), value);

            if (res)
            {
                // Raises the enabled count to include this entry. For example, writing entry 2
                // while subindex 0 is 2 sets it to 3.
                if (objDir[pdoIndex][0].Value <= entry)
                {
                    SetCobId(pdoIndex, 0, entry + 1);
                }

                // Otherwise the whole cache is rebuilt, which does nothing while an update is in
                // progress.
                if (inPlace)
                    maps[pdo] = GetMapping(pdo, pdoStartIndex);
                else
                    if (rPdo)
                        ((IDeviceWritable)this).UpdateRPdoMapping();
                    else
                        ((IDeviceWritable)this).UpdateTPdoMapping();
            }

            return res;
        }

        /// <summary>
        /// Reads the directory for each PDO up to and including pdo. It does not look at the cache.
        /// </summary>
        private bool MappingsContiguous(int pdo, int startPdoMappingPara)
        {
            for (int i = 0; i <= pdo; i++)
                if (GetMapping(i, startPdoMappingPara) == null)
                    return false;
            return true;
        }

        public void RemoveTPdoMapEntry(int pdo, byte entry)
        {
        }

        public void RemoveRPdoMapEntry(int pdo, byte entry)
        {
        }

        /// <summary>
        /// Calls are not counted: a second BeginUpdate has no effect, and a single EndUpdate ends
        /// the batch.
        /// </summary>
        void IDeviceWritable.BeginUpdate()
        {
            if (!bDoUpdate)
                return;

            bDoUpdate = false;
        }

        /// <summary>
        /// Re-reads all COB-IDs and clears both mapping caches, so writes made during the batch
        /// show up on the next mapping request.
        /// </summary>
        void IDeviceWritable.EndUpdate()
        {
            if (bDoUpdate)
                return;

            bDoUpdate = true;
            Init();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copies all cached state. The arrays are copied, but the IMapping objects inside them are
        /// shared. A writable directory is cloned; any other directory is shared. The clone starts
        /// with updates enabled.
        /// </summary>
        public object Clone()
        {
            DeviceInfoFromObjDir di = new DeviceInfoFromObjDir();

            di.node = node;
            di.useSdoBlockTransfer = useSdoBlockTransfer;
            di.sdoBlockTransferSize = sdoBlockTransferSize;
            di.useSdoBlockTransferFallback = useSdoBlockTransferFallback;

            if (objDir is IObjectDirectoryWriteable)
                di.objDir = (IObjectDirectory)((IObjectDirectoryWriteable)objDir).Clone();
            else
                di.objDir = objDir;

            di.sync = sync;
            di.emcy = emcy;
            di.time = time;
            di.rPdos = (int[])rPdos.Clone();
            di.tPdos = (int[])tPdos.Clone();
            di.rSdos = (int[])rSdos.Clone();
            di.tSdos = (int[])tSdos.Clone();
            if (rPdoMapping != null)
                di.rPdoMapping = (IMapping[])rPdoMapping.Clone();
            if (tPdoMapping != null)
                di.tPdoMapping = (IMapping[])tPdoMapping.Clone();
            
            return di;
        }

        /// <summary>
        /// Copies another device description through its IDeviceInfo members only. The object
        /// directory is shared rather than cloned, and the block-transfer settings keep their
        /// default values. Returns null for null.
        /// </summary>
        public static DeviceInfoFromObjDir Clone(IDeviceInfo old)
        {
            if (old == null)
                return null;

            DeviceInfoFromObjDir di = new DeviceInfoFromObjDir();

            di.node = old.Node;

            di.objDir = old.ObjectDirectory;

            di.sync = old.Sync;
            di.emcy = old.Emcy;
            di.time = old.Time;
            // The arrays get their full record counts. Positions the source does not know get -1
            // from its GetCobIDFor* methods.
            di.rPdos = new int[CanOpenStd.PdoCount];
            di.tPdos = new int[CanOpenStd.PdoCount];
            di.rSdos = new int[CanOpenStd.SdoCount];
            di.tSdos = new int[CanOpenStd.SdoCount];

            for (int i = 0; i < CanOpenStd.SdoCount; i++)
            {
                di.tSdos[i] = old.GetCobIDForTSdo(i);
                di.rSdos[i] = old.GetCobIDForRSdo(i);
            }

            for (int i = 0; i < CanOpenStd.PdoCount; i++)
            {
                di.tPdos[i] = old.GetCobIDForTPdo(i);
                di.rPdos[i] = old.GetCobIDForRPdo(i);
            }
                
            // On a DeviceInfoFromObjDir source, these calls may first build that source's mapping
            // cache.
            if (old.GetRPdoMapping() != null)
                di.rPdoMapping = (IMapping[])old.GetRPdoMapping().Clone();

            if (old.GetTPdoMapping() != null)
                di.tPdoMapping = (IMapping[])old.GetTPdoMapping().Clone();

            return di;
        }

        #endregion
    }

    /// <summary>
    /// One PDO's mapping: the enabled-entry count from subindex 0 plus the entries from the
    /// following subindices.
    /// </summary>
    class StdMapping : IMapping
    {
        IMappingEntry[] entries;
        int enabled;

        public StdMapping(int enabled, ArrayList maps)
        {
            this.enabled = enabled;
            entries = (IMappingEntry[])maps.ToArray(typeof(IMappingEntry));
        }

        #region IPdoMapping Members

        public IMappingEntry[] Entries
        {
            get { return entries; }
        }

        public int EnabledEntries
        {
            get { return enabled; }
        }
        #endregion
    }

    /// <summary>
    /// One mapping entry decoded from a subindex value packed as index in bits 16-31, subindex in
    /// bits 8-15 and bit length in bits 0-7.
    /// </summary>
    class StdMappingEntry : IMappingEntry
    {
        ISubIndex subIndex;

        ushort index;
        byte sub, bits;

        public StdMappingEntry(ISubIndex subIdx)
        {
            subIndex = subIdx;
            // For example, 0x60000108 decodes to index 0x6000, subindex 0x01 and 8 bits. A value
            // of -1 (no default) decodes to 0xFFFF, 0xFF and 0xFF.
            index = (ushort)(subIdx.Value >> 16);
            sub = (byte)((subIdx.Value >> 8) & 0xFF);
            bits = (byte)(subIdx.Value & 0xFF);
        }

        /// <summary>
        /// Packs the fields in the inverse layout of the constructor's decoding. For example, bits
        /// 8, index 0x6000 and subindex 1 give 0x60000108. An index of 0x8000 or above produces a
        /// negative int.
        /// </summary>
        public static int Value(byte bits, ushort index, byte sub)
        {
            return bits | (sub << 8) | (index << 16);
        }

        #region IPdoMapEntry Members

        /// <summary>
        /// Taken from the wrapped subindex. For Codb subindices this is always an empty string.
        /// </summary>
        public string Comment
        {
            get { return subIndex.Description; }
        }

        public byte Bits
        {
            get { return bits; }
        }

        public string Name
        {
            get { return subIndex.Name; }
        }

        public ushort Index
        {
            get { return index; }
        }

        public byte Subindex
        {
            get { return sub; }
        }

        #endregion
    }
}
