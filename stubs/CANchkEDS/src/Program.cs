// Stand-in for CANchkEDS.exe, the external checker of CANopen EDS files that SysaTix's "Check EDS"
// runs as "CANchkEDS -e file.eds [-d database.codb]...". It reads the EDS and the object databases
// and prints one line per finding, "file(line): Error: [section] text" (or Warning); nothing when
// the file is fine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CANchkEDS
{
	class Key
	{
		public string Name, Value;
		public int Line;
	}

	class Section
	{
		public string Name;
		public int Line;
		public List<Key> Keys = new List<Key>();

		public Key Find(string name)
		{
			return Keys.FirstOrDefault(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}

	static class Program
	{
		static string edsFile;
		static int errors;

		static readonly string[] ObjectLists = { "MandatoryObjects", "OptionalObjects", "ManufacturerObjects" };

		static int Main(string[] args)
		{
			List<string> databases = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "-e" && i + 1 < args.Length)
					edsFile = args[++i];
				else if (args[i] == "-d" && i + 1 < args.Length)
					databases.Add(args[++i]);
			}
			if (edsFile == null)
			{
				Console.WriteLine("usage: CANchkEDS -e file.eds [-d database.codb]...");
				return 2;
			}
			List<Section> sections;
			try
			{
				sections = Read(edsFile);
			}
			catch (Exception e)
			{
				Console.WriteLine("{0}(0): Error: cannot read the file: {1}", edsFile, e.Message);
				return 1;
			}
			Check(sections, MandatoryObjects(databases));
			return errors > 0 ? 1 : 0;
		}

		static void Report(bool error, int line, string section, string text)
		{
			if (error)
				errors++;
			Console.WriteLine("{0}({1}): {2}: {3}{4}", edsFile, line, error ? "Error" : "Warning", section == null ? "" : "[" + section + "] ", text);
		}

		#region Reading

		static List<Section> Read(string file)
		{
			List<Section> sections = new List<Section>();
			Section current = null;
			string[] lines = File.ReadAllLines(file, Encoding.GetEncoding("ISO-8859-1"));
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				int number = i + 1;
				if (line.Length == 0 || line.StartsWith(";"))
					continue;
				if (line.StartsWith("["))
				{
					if (!line.EndsWith("]"))
					{
						Report(true, number, null, "section name without ']'");
						continue;
					}
					string name = line.Substring(1, line.Length - 2).Trim();
					if (sections.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
						Report(true, number, name, "section appears twice");
					current = new Section { Name = name, Line = number };
					sections.Add(current);
					continue;
				}
				int equals = line.IndexOf('=');
				if (equals <= 0)
				{
					Report(true, number, current == null ? null : current.Name, "line is neither a section nor a key: " + line);
					continue;
				}
				if (current == null)
				{
					Report(true, number, null, "key outside of any section: " + line);
					continue;
				}
				string key = line.Substring(0, equals).Trim();
				if (current.Find(key) != null)
					Report(true, number, current.Name, "key " + key + " appears twice");
				current.Keys.Add(new Key { Name = key, Value = line.Substring(equals + 1).Trim(), Line = number });
			}
			return sections;
		}

		/// <summary>
		/// The objects the databases mark mandatory (CiA 301's 1000, 1001, 1018 without a
		/// database).
		/// </summary>
		static List<int> MandatoryObjects(List<string> databases)
		{
			if (databases.Count == 0)
				return new List<int> { 0x1000, 0x1001, 0x1018 };
			List<int> mandatory = new List<int>();
			foreach (string database in databases)
			{
				string[] lines;
				try
				{
					lines = File.ReadAllLines(database, Encoding.ASCII);
				}
				catch (Exception e)
				{
					Console.WriteLine("{0}(0): Error: cannot open the object database {1}: {2}", edsFile, database, e.Message);
					errors++;
					continue;
				}
				foreach (string raw in lines)
				{
					string[] fields = raw.Trim().Split(':');
					if (fields.Length < 22 || fields[1].Trim().Length != 0 || fields[3].Trim().ToLowerInvariant() != "mandatory")
						continue;
					int index;
					if (int.TryParse(fields[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index) && !mandatory.Contains(index))
						mandatory.Add(index);
				}
			}
			return mandatory;
		}

		#endregion

		#region Checks

		static Section Find(List<Section> sections, string name)
		{
			return sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		static void Check(List<Section> sections, List<int> mandatory)
		{
			foreach (string name in new[] { "FileInfo", "DeviceInfo", "MandatoryObjects" })
				if (Find(sections, name) == null)
					Report(true, 1, name, "section missing");
			CheckFileInfo(Find(sections, "FileInfo"));
			CheckDeviceInfo(Find(sections, "DeviceInfo"));
			CheckDummyUsage(Find(sections, "DummyUsage"));

			// the object lists
			Dictionary<int, string> listed = new Dictionary<int, string>();
			foreach (string listName in ObjectLists)
			{
				Section list = Find(sections, listName);
				if (list == null)
					continue;
				Key supported = list.Find("SupportedObjects");
				long count;
				if (supported == null || !Number(supported.Value, out count))
				{
					Report(true, supported == null ? list.Line : supported.Line, listName, "SupportedObjects missing or no number");
					continue;
				}
				if (list.Keys.Count - 1 != count)
					Report(true, supported.Line, listName, string.Format("SupportedObjects={0}, but {1} entries", count, list.Keys.Count - 1));
				for (int i = 1; i <= count; i++)
				{
					Key entry = list.Find(i.ToString(CultureInfo.InvariantCulture));
					long index;
					if (entry == null)
					{
						Report(true, supported.Line, listName, "entry " + i + " missing");
						continue;
					}
					if (!Number(entry.Value, out index) || index < 1 || index > 0xFFFF)
					{
						Report(true, entry.Line, listName, "entry " + i + " is no object index: " + entry.Value);
						continue;
					}
					string objectName = ((int)index).ToString("X4");
					if (listed.ContainsKey((int)index))
						Report(true, entry.Line, objectName, "object listed in " + listed[(int)index] + " and in " + listName);
					else
						listed[(int)index] = listName;
					bool manufacturer = index >= 0x2000 && index <= 0x5FFF;
					if (listName == "ManufacturerObjects" && !manufacturer)
						Report(true, entry.Line, objectName, "ManufacturerObjects holds only objects 2000..5FFF");
					else if (listName != "ManufacturerObjects" && manufacturer)
						Report(true, entry.Line, objectName, "objects 2000..5FFF belong to ManufacturerObjects");
					if (ObjectSection(sections, (int)index) == null)
						Report(true, entry.Line, objectName, "object section missing");
				}
			}
			foreach (int index in mandatory)
			{
				string where;
				if (!listed.TryGetValue(index, out where))
					Report(true, 1, index.ToString("X4"), "mandatory object missing");
				else if (where != "MandatoryObjects")
					Report(false, 1, index.ToString("X4"), "mandatory object listed in " + where);
			}

			// the object and sub-object sections
			foreach (Section section in sections)
			{
				int index, sub;
				if (IsObject(section.Name, out index))
				{
					if (!listed.ContainsKey(index))
						Report(true, section.Line, section.Name, "object not listed in any object list");
					CheckObject(sections, section, index);
				}
				else if (IsSubObject(section.Name, out index, out sub))
				{
					if (ObjectSection(sections, index) == null)
						Report(true, section.Line, section.Name, "sub-object of a missing object");
				}
			}
		}

		static void CheckFileInfo(Section section)
		{
			if (section == null)
				return;
			foreach (string key in new[] { "FileName", "FileVersion", "FileRevision", "EDSVersion", "Description", "CreationTime", "CreationDate", "CreatedBy" })
				if (section.Find(key) == null)
					Report(false, section.Line, section.Name, key + " missing");
			Key version = section.Find("EDSVersion");
			if (version != null && version.Value != "4.0" && version.Value != "4")
				Report(false, version.Line, section.Name, "EDSVersion " + version.Value + " is not 4.0");
			foreach (string key in new[] { "CreationDate", "ModificationDate" })
			{
				Key date = section.Find(key);
				DateTime d;
				if (date != null && !DateTime.TryParseExact(date.Value, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
					Report(true, date.Line, section.Name, key + " is not mm-dd-yyyy: " + date.Value);
			}
			foreach (string key in new[] { "CreationTime", "ModificationTime" })
			{
				Key time = section.Find(key);
				DateTime t;
				if (time != null && !DateTime.TryParseExact(time.Value, "hh:mmtt", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
					Report(true, time.Line, section.Name, key + " is not hh:mm(AM|PM): " + time.Value);
			}
		}

		static void CheckDeviceInfo(Section section)
		{
			if (section == null)
				return;
			foreach (string key in new[] { "VendorName", "ProductName" })
				if (section.Find(key) == null)
					Report(false, section.Line, section.Name, key + " missing");
			foreach (string key in new[] { "VendorNumber", "ProductNumber", "RevisionNumber", "Granularity", "NrOfRXPDO", "NrOfTXPDO" })
			{
				Key k = section.Find(key);
				long v;
				if (k != null && k.Value.Length > 0 && !Number(k.Value, out v))
					Report(true, k.Line, section.Name, key + " is no number: " + k.Value);
			}
			foreach (string key in new[] { "BaudRate_10", "BaudRate_20", "BaudRate_50", "BaudRate_125", "BaudRate_250", "BaudRate_500", "BaudRate_800", "BaudRate_1000", "SimpleBootUpMaster", "SimpleBootUpSlave", "GroupMessaging", "LSS_Supported" })
			{
				Key k = section.Find(key);
				if (k == null)
					Report(false, section.Line, section.Name, key + " missing");
				else if (k.Value != "0" && k.Value != "1")
					Report(true, k.Line, section.Name, key + " must be 0 or 1: " + k.Value);
			}
			if (!new[] { "BaudRate_10", "BaudRate_20", "BaudRate_50", "BaudRate_125", "BaudRate_250", "BaudRate_500", "BaudRate_800", "BaudRate_1000" }.Any(k => section.Find(k) != null && section.Find(k).Value == "1"))
				Report(true, section.Line, section.Name, "no baud rate supported");
		}

		static void CheckDummyUsage(Section section)
		{
			if (section == null)
				return;
			foreach (Key k in section.Keys)
				if (k.Value != "0" && k.Value != "1")
					Report(true, k.Line, section.Name, k.Name + " must be 0 or 1: " + k.Value);
		}

		static Section ObjectSection(List<Section> sections, int index)
		{
			int i;
			return sections.FirstOrDefault(s => IsObject(s.Name, out i) && i == index);
		}

		static void CheckObject(List<Section> sections, Section section, int index)
		{
			long objectType = 7;
			Key type = section.Find("ObjectType");
			if (section.Find("ParameterName") == null)
				Report(true, section.Line, section.Name, "ParameterName missing");
			if (type != null && !Number(type.Value, out objectType))
				Report(true, type.Line, section.Name, "ObjectType is no number: " + type.Value);
			Key compact = section.Find("CompactSubObj");
			long compactCount = 0;
			if (compact != null)
				Number(compact.Value, out compactCount);
			switch (objectType)
			{
				case 2:
				case 5:
				case 7:
					CheckValue(section);
					break;
				case 6:
				case 8:
				case 9:
					if (compactCount != 0)
					{
						CheckValue(section);
						break;
					}
					List<Section> subs = new List<Section>();
					foreach (Section s in sections)
					{
						int i, sub;
						if (IsSubObject(s.Name, out i, out sub) && i == index)
						{
							subs.Add(s);
							if (s.Find("ParameterName") == null)
								Report(true, s.Line, s.Name, "ParameterName missing");
							CheckValue(s);
							if (sub == 0)
							{
								Key dataType = s.Find("DataType");
								long dt;
								if (dataType != null && Number(dataType.Value, out dt) && dt != 5)
									Report(true, dataType.Line, s.Name, "sub-index 0 must be UNSIGNED8 (0x0005)");
							}
						}
					}
					Key subNumber = section.Find("SubNumber");
					long n;
					if (subNumber == null || !Number(subNumber.Value, out n))
						Report(true, section.Line, section.Name, "SubNumber missing or no number");
					else if (n != subs.Count)
						Report(true, subNumber.Line, section.Name, string.Format("SubNumber={0}, but {1} sub-object sections", n, subs.Count));
					if (subs.Count > 0 && !subs.Any(s => { int i, sub; return IsSubObject(s.Name, out i, out sub) && sub == 0; }))
						Report(true, section.Line, section.Name, "sub-index 0 missing");
					break;
				default:
					Report(true, type.Line, section.Name, "unknown ObjectType " + type.Value);
					break;
			}
		}

		/// <summary>
		/// DataType, AccessType, PDOMapping and for the integer types the default value within its
		/// type and limits.
		/// </summary>
		static void CheckValue(Section section)
		{
			Key dataType = section.Find("DataType");
			long dt = 0;
			if (dataType == null)
				Report(true, section.Line, section.Name, "DataType missing");
			else if (!Number(dataType.Value, out dt))
				Report(true, dataType.Line, section.Name, "DataType is no number: " + dataType.Value);
			else if (!(dt >= 1 && dt <= 0x1B && dt != 0x17) && !(dt >= 0x20 && dt <= 0x25) && !(dt >= 0x40 && dt <= 0x25F))
				Report(true, dataType.Line, section.Name, "unknown DataType " + dataType.Value);

			Key access = section.Find("AccessType");
			if (access == null)
				Report(true, section.Line, section.Name, "AccessType missing");
			else if (!new[] { "ro", "wo", "rw", "rwr", "rww", "const" }.Contains(access.Value.ToLowerInvariant()))
				Report(true, access.Line, section.Name, "AccessType must be ro, wo, rw, rwr, rww or const: " + access.Value);

			Key mapping = section.Find("PDOMapping");
			if (mapping != null && mapping.Value != "0" && mapping.Value != "1")
				Report(true, mapping.Line, section.Name, "PDOMapping must be 0 or 1: " + mapping.Value);

			long min, max;
			if (!Range(dt, out min, out max))
				return;
			long low = min, high = max, v;
			Key lowLimit = section.Find("LowLimit"), highLimit = section.Find("HighLimit");
			if (lowLimit != null && !CheckNumber(section, lowLimit, min, max, out low))
				low = min;
			if (highLimit != null && !CheckNumber(section, highLimit, min, max, out high))
				high = max;
			if (low > high)
				Report(true, lowLimit.Line, section.Name, "LowLimit above HighLimit");
			Key value = section.Find("DefaultValue");
			if (value != null && value.Value.Length > 0 && CheckNumber(section, value, min, max, out v) && (v < low || v > high))
				Report(true, value.Line, section.Name, "DefaultValue " + value.Value + " outside LowLimit..HighLimit");
		}

		static bool CheckNumber(Section section, Key key, long min, long max, out long value)
		{
			if (!Number(key.Value, out value))
			{
				Report(true, key.Line, section.Name, key.Name + " is no number: " + key.Value);
				return false;
			}
			// values of unsigned types may be written as negative bit patterns only for signed ones
			if (value < min || value > max)
			{
				Report(true, key.Line, section.Name, key.Name + " " + key.Value + " does not fit the data type");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The value range of the integer data types.
		/// </summary>
		static bool Range(long dataType, out long min, out long max)
		{
			int bits = 0;
			bool signed = false;
			switch (dataType)
			{
				case 0x01: min = 0; max = 1; return true;
				case 0x02: bits = 8; signed = true; break;
				case 0x03: bits = 16; signed = true; break;
				case 0x04: bits = 32; signed = true; break;
				case 0x05: bits = 8; break;
				case 0x06: bits = 16; break;
				case 0x07: bits = 32; break;
				case 0x10: bits = 24; signed = true; break;
				case 0x12: bits = 40; signed = true; break;
				case 0x13: bits = 48; signed = true; break;
				case 0x14: bits = 56; signed = true; break;
				case 0x16: bits = 24; break;
				case 0x18: bits = 40; break;
				case 0x19: bits = 48; break;
				case 0x1A: bits = 56; break;
			}
			min = max = 0;
			if (bits == 0)
				return false;
			min = signed ? -(1L << (bits - 1)) : 0;
			max = signed ? (1L << (bits - 1)) - 1 : (1L << bits) - 1;
			return true;
		}

		#endregion

		#region Names and numbers

		static bool IsObject(string name, out int index)
		{
			return int.TryParse(name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index) && index <= 0xFFFF;
		}

		static bool IsSubObject(string name, out int index, out int sub)
		{
			index = sub = 0;
			int at = name.IndexOf("sub", 1, StringComparison.OrdinalIgnoreCase);
			return at > 0 && IsObject(name.Substring(0, at), out index)
				&& int.TryParse(name.Substring(at + 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out sub) && sub <= 0xFF;
		}

		/// <summary>
		/// A value text: a sum of decimal, 0x hex or 0 octal terms and $NODEID (taken as 0).
		/// </summary>
		static bool Number(string text, out long value)
		{
			value = 0;
			if (text == null || text.Trim().Length == 0)
				return false;
			foreach (string raw in text.Split('+'))
			{
				string term = raw.Trim();
				if (string.Equals(term, "$NODEID", StringComparison.OrdinalIgnoreCase))
					continue;
				bool negative = term.StartsWith("-");
				if (negative)
					term = term.Substring(1);
				long v;
				try
				{
					if (term.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
						v = Convert.ToInt64(term.Substring(2), 16);
					else if (term.Length > 1 && term.StartsWith("0"))
						v = Convert.ToInt64(term.Substring(1), 8);
					else
						v = long.Parse(term, NumberStyles.None, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return false;
				}
				value += negative ? -v : v;
			}
			return true;
		}

		#endregion
	}
}
