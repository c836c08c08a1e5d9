using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Command;
using Eds.CODB;

namespace Eds.ObjDir
{
	/// <summary>
	/// The object dictionary of one device as an EDS/DCF describes it: file, device and dummy
	/// usage info, the objects (sorted by index) and the sections no reader knows.
	/// </summary>
	public class ObjectDirectory : ICloneable
	{
		private FileInfo fileInfo;
		private DeviceInfo deviceInfo;
		private DummyUsageInfo dummyUsageInfo;
		private SortedObjectInfoCollection objects;
		private UnknownSectionInfoCollection unknownSections;

		/// <summary>
		/// An empty directory.
		/// </summary>
		public ObjectDirectory(ICommandProcessor cp)
			: this(new FileInfo(cp), new DeviceInfo(cp), new DummyUsageInfo(cp), new SortedObjectInfoCollection(), new UnknownSectionInfoCollection())
		{
		}

		public ObjectDirectory(FileInfo fileInfo, DeviceInfo deviceInfo, DummyUsageInfo dummyUsageInfo,
			SortedObjectInfoCollection objects, UnknownSectionInfoCollection unknownSections)
		{
			this.fileInfo = fileInfo;
			this.deviceInfo = deviceInfo;
			this.dummyUsageInfo = dummyUsageInfo;
			this.objects = objects;
			this.unknownSections = unknownSections;
		}

		public FileInfo FileInfo { get { return fileInfo; } }
		public DeviceInfo DeviceInfo { get { return deviceInfo; } }
		public DummyUsageInfo DummyUsageInfo { get { return dummyUsageInfo; } }
		public SortedObjectInfoCollection Objects { get { return objects; } }
		public UnknownSectionInfoCollection UnknownSections { get { return unknownSections; } }

		/// <summary>
		/// The object with the given index, null if there is none.
		/// </summary>
		public ObjectInfo FindObject(ushort objectID)
		{
			int i = objects.BinarySearch(objectID, new ObjectInfo.IndexComparer());
			return i >= 0 ? objects[i] : null;
		}

		/// <summary>
		/// The objects of one EDS section. An object the CODB marks mandatory is mandatory, an
		/// object in the manufacturer area 0x2000..0x5FFF is a manufacturer object, every other
		/// one is optional.
		/// </summary>
		public ObjectSectionInfo GetSection(ObjectSectionInfo.Section section, Codb codb)
		{
			ObjectSectionInfo ret = new ObjectSectionInfo(section);
			foreach (ObjectInfo objectInfo in objects)
				if (SectionOf(objectInfo.ObjectID, codb) == section)
					ret.Objects.Add(objectInfo);
			return ret;
		}

		static ObjectSectionInfo.Section SectionOf(ushort objectID, Codb codb)
		{
			ObjectEntry entry = codb == null ? null : codb[objectID];
			if (entry != null && entry.Entry.Data.Required == EntryData.Require.Mandatory)
				return ObjectSectionInfo.Section.Mandatory;
			if (objectID >= 0x2000 && objectID < 0x6000)
				return ObjectSectionInfo.Section.Manufacturer;
			return ObjectSectionInfo.Section.Optional;
		}

		/// <summary>
		/// A copy whose objects (with their subindexes), device info and dummy usage change
		/// without touching this directory; file info and unknown sections are shared.
		/// </summary>
		public object Clone()
		{
			SortedObjectInfoCollection copies = new SortedObjectInfoCollection();
			BinaryFormatter formatter = new BinaryFormatter();
			foreach (ObjectInfo objectInfo in objects)
				using (MemoryStream stream = new MemoryStream())
				{
					formatter.Serialize(stream, objectInfo);
					stream.Position = 0;
					ObjectInfo copy = (ObjectInfo)formatter.Deserialize(stream);
					copy.InitDeserialized(objectInfo.CP);
					copies.Add(copy);
				}
			return new ObjectDirectory(fileInfo, (DeviceInfo)deviceInfo.Clone(), (DummyUsageInfo)dummyUsageInfo.Clone(), copies, unknownSections);
		}

		#region Value texts
		/// <summary>
		/// Evaluates a value text of an EDS/DCF: a sum of terms, each a number (decimal, 0x.. hex,
		/// 0.. octal, optionally signed) or $NODEID, which stands for the node number; for example
		/// "$NODEID+0x180" for node 5 gives 0x185. False when the text is empty or a term is bad.
		/// </summary>
		public static bool TextToInt64(string text, int node, out long value)
		{
			value = 0;
			if (text == null)
				return false;
			string[] terms = text.Split('+');
			bool any = false;
			foreach (string rawTerm in terms)
			{
				string term = rawTerm.Trim();
				if (term.Length == 0)
				{
					// "+5" has an empty first term; elsewhere an empty term is an error.
					if (any || terms.Length == 1)
						return false;
					continue;
				}
				any = true;
				if (string.Compare(term, "$NODEID", true, CultureInfo.InvariantCulture) == 0)
				{
					value += node;
					continue;
				}
				long termValue;
				if (!NumberToInt64(term, out termValue))
					return false;
				value += termValue;
			}
			return any;
		}

		static bool NumberToInt64(string term, out long value)
		{
			value = 0;
			bool negative = term.StartsWith("-");
			if (negative)
				term = term.Substring(1).Trim();
			if (term.Length == 0)
				return false;
			try
			{
				if (term.StartsWith("0x") || term.StartsWith("0X"))
					value = Convert.ToInt64(term.Substring(2), 16);
				else if (term.Length > 1 && term.StartsWith("0"))
					value = Convert.ToInt64(term.Substring(1), 8);
				else
					value = Convert.ToInt64(term, 10);
			}
			catch (Exception)
			{
				return false;
			}
			if (negative)
				value = -value;
			return true;
		}

		/// <summary>
		/// Like TextToInt64; values up to 0xFFFFFFFF are taken as the 32-bit pattern (0xFFFFFFFF
		/// gives -1), anything beyond is an error.
		/// </summary>
		public static bool TextToInt32(string text, int node, out int value)
		{
			value = 0;
			long v;
			if (!TextToInt64(text, node, out v) || v < int.MinValue || v > uint.MaxValue)
				return false;
			value = unchecked((int)v);
			return true;
		}

		/// <summary>
		/// Like TextToInt64; only 0..0xFFFFFFFF are valid.
		/// </summary>
		public static bool TextToUInt32(string text, int node, out uint value)
		{
			value = 0;
			long v;
			if (!TextToInt64(text, node, out v) || v < 0 || v > uint.MaxValue)
				return false;
			value = (uint)v;
			return true;
		}
		#endregion
	}
}
