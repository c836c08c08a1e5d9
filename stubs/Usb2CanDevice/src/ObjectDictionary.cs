// Part of the USB-to-CAN gateway device stand-in (see Program.cs): the object dictionary of the
// CANopen node, loaded from an EDS or DCF file (CiA 306 layout: sections [1018], [1018sub1] ...,
// DataType, AccessType, DefaultValue, ParameterValue in DCF files, $NODEID in values).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Usb2CanDevice
{
    /// <summary>SDO abort codes (CiA 301) the node answers with.</summary>
    internal static class SdoAbort
    {
        public const uint ToggleBit = 0x05030000;
        public const uint Timeout = 0x05040000;
        public const uint InvalidCommand = 0x05040001;
        public const uint InvalidBlockSize = 0x05040002;
        public const uint InvalidSequence = 0x05040003;
        public const uint CrcError = 0x05040004;
        public const uint WriteOnly = 0x06010001;
        public const uint ReadOnly = 0x06010002;
        public const uint NoObject = 0x06020000;
        public const uint LengthMismatch = 0x06070010;
        public const uint LengthTooHigh = 0x06070012;
        public const uint LengthTooLow = 0x06070013;
        public const uint NoSubIndex = 0x06090011;
        public const uint General = 0x08000000;
        public const uint DeviceState = 0x08000022;
    }

    internal class OdEntry
    {
        public ushort Index;
        public byte SubIndex;
        public string Name;
        public ushort DataType;
        public string AccessType;
        public byte[] DefaultValue;
        public byte[] Value;

        public bool Readable
        {
            get { return AccessType != "wo"; }
        }

        public bool Writable
        {
            get { return AccessType == "rw" || AccessType == "wo" || AccessType == "rwr" || AccessType == "rww"; }
        }

        /// <summary>Size in bytes of the data type, 0 for strings and domains (any length).</summary>
        public int Size
        {
            get { return ObjectDictionary.SizeOf(DataType); }
        }
    }

    internal class ObjectDictionary
    {
        private readonly Dictionary<uint, OdEntry> entries = new Dictionary<uint, OdEntry>();
        private readonly HashSet<ushort> indices = new HashSet<ushort>();
        private readonly object locker = new object();

        public string FileName { get; private set; }

        /// <summary>
        /// Reads every object section of the file. A DCF's ParameterValue wins over DefaultValue;
        /// $NODEID stands for the node id given.
        /// </summary>
        public ObjectDictionary(string path, byte nodeId)
        {
            FileName = path;
            var ini = new IniFile(path);
            foreach (string section in ini.SectionNames)
            {
                ushort index;
                byte sub;
                if (!ParseSectionName(section, out index, out sub))
                    continue;
                string objectType = ini.Get(section, "ObjectType");
                int type = objectType != null ? (int)ParseNumber(objectType, nodeId) : 7;
                // An ARRAY given in the compact form of CiA 306 (a CompactSubObj count in the
                // object's own section, with no sub-sections) only has its index recorded here, so
                // its sub-indices answer NoSubIndex; CiA 306 defines those sub-objects from that
                // one section.
                if (type == 8 || type == 9)
                {
                    // ARRAY / RECORD: the sub-objects come in sections of their own
                    indices.Add(index);
                    continue;
                }
                if (type != 7 && type != 2)
                    continue;
                var entry = new OdEntry
                {
                    Index = index,
                    SubIndex = sub,
                    Name = ini.Get(section, "ParameterName") ?? section,
                    DataType = (ushort)ParseNumber(ini.Get(section, "DataType") ?? "0x0007", nodeId),
                    AccessType = (ini.Get(section, "AccessType") ?? "rw").ToLowerInvariant(),
                };
                string text = ini.Get(section, "ParameterValue") ?? ini.Get(section, "DefaultValue") ?? string.Empty;
                entry.DefaultValue = Encode(entry.DataType, text, nodeId);
                entry.Value = (byte[])entry.DefaultValue.Clone();
                entries[Key(index, sub)] = entry;
                indices.Add(index);
            }
        }

        public IEnumerable<OdEntry> Entries
        {
            get { return entries.Values.OrderBy(e => Key(e.Index, e.SubIndex)); }
        }

        /// <summary>Abort code, or 0 with the value's bytes.</summary>
        public uint Read(ushort index, byte sub, out byte[] data)
        {
            data = null;
            lock (locker)
            {
                OdEntry entry;
                uint error = Find(index, sub, out entry);
                if (error != 0)
                    return error;
                if (!entry.Readable)
                    return SdoAbort.WriteOnly;
                data = (byte[])entry.Value.Clone();
                return 0;
            }
        }

        /// <summary>Abort code, or 0 when the value was stored.</summary>
        public uint Write(ushort index, byte sub, byte[] data)
        {
            lock (locker)
            {
                OdEntry entry;
                uint error = Find(index, sub, out entry);
                if (error != 0)
                    return error;
                if (!entry.Writable)
                    return SdoAbort.ReadOnly;
                int size = entry.Size;
                if (size > 0 && data.Length != size)
                    return data.Length > size ? SdoAbort.LengthTooHigh : SdoAbort.LengthTooLow;
                entry.Value = (byte[])data.Clone();
                return 0;
            }
        }

        /// <summary>The numeric value of an entry (little endian), or the fallback when it is missing.</summary>
        public ulong ReadNumber(ushort index, byte sub, ulong fallback)
        {
            byte[] data;
            if (Read(index, sub, out data) != 0 || data.Length == 0 || data.Length > 8)
                return fallback;
            ulong value = 0;
            for (int i = data.Length - 1; i >= 0; i--)
                value = (value << 8) | data[i];
            return value;
        }

        /// <summary>
        /// Restores the values of the file: the communication area 0x1000-0x1FFF for a reset of
        /// communication, everything for a reset of the node.
        /// </summary>
        public void Reset(bool communicationOnly)
        {
            lock (locker)
            {
                foreach (OdEntry entry in entries.Values)
                {
                    if (!communicationOnly || (entry.Index >= 0x1000 && entry.Index <= 0x1FFF))
                        entry.Value = (byte[])entry.DefaultValue.Clone();
                }
            }
        }

        private uint Find(ushort index, byte sub, out OdEntry entry)
        {
            if (entries.TryGetValue(Key(index, sub), out entry))
                return 0;
            return indices.Contains(index) ? SdoAbort.NoSubIndex : SdoAbort.NoObject;
        }

        private static uint Key(ushort index, byte sub)
        {
            return ((uint)index << 8) | sub;
        }

        private static bool ParseSectionName(string section, out ushort index, out byte sub)
        {
            index = 0;
            sub = 0;
            string indexPart = section;
            int subAt = section.IndexOf("sub", StringComparison.OrdinalIgnoreCase);
            if (subAt > 0)
            {
                indexPart = section.Substring(0, subAt);
                if (!byte.TryParse(section.Substring(subAt + 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out sub))
                    return false;
            }
            return indexPart.Length == 4 &&
                ushort.TryParse(indexPart, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index);
        }

        public static int SizeOf(ushort dataType)
        {
            switch (dataType)
            {
                case 0x01: case 0x02: case 0x05: return 1;
                case 0x03: case 0x06: return 2;
                case 0x10: case 0x16: return 3;
                case 0x04: case 0x07: case 0x08: return 4;
                case 0x12: case 0x18: return 5;
                case 0x0C: case 0x0D: case 0x13: case 0x19: return 6;
                case 0x14: case 0x1A: return 7;
                case 0x11: case 0x15: case 0x1B: return 8;
                default: return 0;
            }
        }

        /// <summary>The bytes a value text of the file stands for in the given data type.</summary>
        private static byte[] Encode(ushort dataType, string text, byte nodeId)
        {
            int size = SizeOf(dataType);
            if (size == 0)
            {
                if (dataType == 0x0B)
                    return Encoding.Unicode.GetBytes(text);
                return Encoding.ASCII.GetBytes(text);
            }
            var bytes = new byte[size];
            if (text.Length == 0)
                return bytes;
            if (dataType == 0x08)
                return BitConverter.GetBytes(float.Parse(text, CultureInfo.InvariantCulture));
            if (dataType == 0x11)
                return BitConverter.GetBytes(double.Parse(text, CultureInfo.InvariantCulture));
            ulong value = (ulong)ParseNumber(text, nodeId);
            for (int i = 0; i < size; i++)
                bytes[i] = (byte)(value >> (8 * i));
            return bytes;
        }

        /// <summary>A sum of decimal, 0x-hex or $NODEID terms, e.g. "$NODEID+0x580".</summary>
        public static long ParseNumber(string text, byte nodeId)
        {
            long sum = 0;
            foreach (string rawTerm in text.Split('+'))
            {
                string term = rawTerm.Trim();
                if (term.Length == 0)
                    continue;
                if (term.Equals("$NODEID", StringComparison.OrdinalIgnoreCase))
                    sum += nodeId;
                else if (term.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    sum += long.Parse(term.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                else if (term.StartsWith("-0x", StringComparison.OrdinalIgnoreCase))
                    sum -= long.Parse(term.Substring(3), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                else
                    sum += long.Parse(term, CultureInfo.InvariantCulture);
            }
            return sum;
        }
    }
}
