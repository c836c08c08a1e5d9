/*
 * Describes an elementary data type (name, numeric code, byte length, description) and turns a
 * type string into the DataType and DataSize text set on parameter nodes. Known types are held in
 * a static table built with the private constructor. The public constructor validates the string
 * through ModuleOptString and then looks it up by name, then by parsed code. When neither lookup
 * matches, it keeps just the parsed code. The flags set by Init decide what TypeName and the
 * SetParam overloads write.
 */
namespace Eds.DeviceNet.OptionalTypes
{
	public class TypeData
	{
		/// <summary>
		/// known means a table entry matched; valid means the string was accepted; module means it
		/// was the module marker.
		/// </summary>
		private string type, text;
		private ushort code;
		private byte len;
		private bool known, valid, module;

		/// <summary>
		/// The int length lets the table pass -1, which the byte cast stores as 0xff, the value
		/// SetParam treats as having no fixed size.
		/// </summary>
		private TypeData(string t, ushort c, int l, string k)
		{
			Init(t, c, (byte)l, k);

			valid=true;
		}

		public TypeData(string c)
		{
			Init(c);
		}

		/// <summary>
		/// Writes the code in hex as DataType and the length as DataSize, but leaves DataSize
		/// untouched when the type is unknown or has variable length. For example, "INT" gives
		/// "0xC3" and "2".
		/// </summary>
		public void SetParam(ParamNode param)
		{
			string dt, ds;
			SetParam(out dt, out ds);

			if (ds!=null)
				param.DataSize=ds;

			param.DataType=dt;
		}

		/// <summary>
		/// A module string writes ModuleOptTypes.Module to both fields. Otherwise, an invalid
		/// string leaves both empty, a known fixed type overwrites DataSize with its length, a
		/// known variable type leaves it empty, and a valid unknown code keeps the old DataSize.
		/// </summary>
		public void SetParam(ProxyParamNode param)
		{
			if (module)
			{
				param.DataType=ModuleOptTypes.Module;
				param.DataSize=ModuleOptTypes.Module;
			}
			else
			{
				if (!valid || known)
					param.DataSize=string.Empty;

				param.DataType=string.Empty;

				string dt, ds;
				SetParamOpt(out dt, out ds);

				if (ds!=null)
					param.DataSize=ds;

				param.DataType=dt;
			}
		}

		/// <summary>
		/// Unlike the ProxyParamNode overload, this one does not check the module flag; an invalid
		/// string sets both fields to empty.
		/// </summary>
		public void SetParam(ProxiedParamNode param)
		{
			string dt, ds;
			SetParamOpt(out dt, out ds);

			if (ds!=null)
				param.DataSize=ds;

			param.DataType=dt;
		}

		/// <summary>
		/// Clears module, then maps an invalid string to two empty strings or defers to SetParam
		/// for a valid one.
		/// </summary>
		private void SetParamOpt(out string dt, out string ds)
		{
			module=false;

			if (!valid)
			{
				dt=string.Empty;
				ds=string.Empty;
			}
			else
				SetParam(out dt, out ds);
		}

		/// <summary>
		/// Formats the code as hex with no padding, so 0xc7 gives "0xC7". This call also clears
		/// module and sets valid on the instance.
		/// </summary>
		private void SetParam(out string dt, out string ds)
		{
			module=false;
			valid=true;
			dt="0x"+code.ToString("X");

			// ds stays null for unknown codes and for the variable-length 0xff entries, so callers
			// keep the DataSize they already had.
			if (known && len!=0xff)
				ds=len.ToString();
			else
				ds=null;
		}

		/// <summary>
		/// Copies a table entry's fields and marks the instance as known.
		/// </summary>
		private void Init(string t, ushort c, byte l, string k)
		{
			type=t;
			code=c;
			len=l;
			text=k;
			known=true;
		}

		/// <summary>
		/// There are three outcomes: a rejected string sets valid false; a module string sets
		/// module and stops; anything else copies a matching table entry or, failing that, keeps
		/// only the parsed code with known left false.
		/// </summary>
		private void Init(string c)
		{
			ModuleOptString ms=new ModuleOptString(c);

			if (!ms.Valid)
			{
				valid=false;
				return;
			}

			valid=true;

			if (ms.Module)
			{
				module=true;
				return;
			}

			TypeData td=Find(c);

			if (td!=null)
			{
				Init(td.type, td.code, td.len, td.text);
			}
			else
			{
				code=(ushort)EnumEntry.ParsePrefixInt(c);
			}
		}

		/// <summary>
		/// Checked in order: module marker, then empty for invalid, then the table name, else the
		/// code in hex.
		/// </summary>
		public string TypeName
		{
			get
			{
				return
					module?ModuleOptTypes.Module:
					!valid?string.Empty:
					known?type:"0x"+code.ToString("X");
			}
		}

		/// <summary>
		/// Built once when the type is initialized, with descriptions read through RM. Lookups
		/// return the first match, so table order decides ties.
		/// </summary>
		private static TypeData[] infos=new TypeData[]
		{
			new TypeData("BOOL", 0xc1, 1, RM.GetString("desc.bool")),
			new TypeData("SINT", 0xc2, 1, RM.GetString("desc.sint")),
			new TypeData("INT", 0xc3, 2, RM.GetString("desc.int")),
			new TypeData("DINT", 0xc4, 4, RM.GetString("desc.dint")),
			new TypeData("LINT", 0xc5, 8, RM.GetString("desc.lint")),
			new TypeData("USINT", 0xc6, 1, RM.GetString("desc.usint")),
			new TypeData("UINT", 0xc7, 2, RM.GetString("desc.uint")),
			new TypeData("UDINT", 0xc8, 4, RM.GetString("desc.udint")),
			new TypeData("ULINT", 0xc9, 8, RM.GetString("desc.ulint")),
			new TypeData("REAL", 0xca, 4, RM.GetString("desc.real")),
			new TypeData("LREAL", 0xcb, 8, RM.GetString("desc.lreal")),
			new TypeData("STIME", 0xcc, -1, RM.GetString("desc.stime")),
			new TypeData("DATE", 0xcd, 2, RM.GetString("desc.date")),
			new TypeData("TIME_OF_DAY", 0xce, 4, RM.GetString("desc.timeOfDay")),
			new TypeData("DATE_AND_TIME", 0xcf, 6, RM.GetString("desc.dateAndTime")),
			new TypeData("STRING", 0xd0, -1, RM.GetString("desc.string")),
			new TypeData("BYTE", 0xd1, 1, RM.GetString("desc.byte")),
			new TypeData("WORD", 0xd2, 2, RM.GetString("desc.word")),
			new TypeData("DWORD", 0xd3, 4, RM.GetString("desc.dword")),
			new TypeData("LWORD", 0xd4, 8, RM.GetString("desc.lword")),
			new TypeData("STRING2", 0xd5, -1, RM.GetString("desc.string2")),
			new TypeData("FTIME", 0xd6, 4, RM.GetString("desc.ftime")),
			new TypeData("LTIME", 0xd7, 8, RM.GetString("desc.ltime")),
			new TypeData("ITIME", 0xd8, 2, RM.GetString("desc.itime")),
			new TypeData("STRINGN", 0xd9, -1, RM.GetString("desc.stringn")),
			new TypeData("SHORT_STRING", 0xda, -1, RM.GetString("desc.shortString")),
			new TypeData("TIME", 0xdb, 4, RM.GetString("desc.time")),
			new TypeData("EPATH", 0xdc, -1, RM.GetString("desc.epath")),
			new TypeData("ENGUNIT", 0xdd, -1, RM.GetString("desc.engunit")),
			new TypeData("STRINGI", 0xde, -1, RM.GetString("desc.stringi")),
		};

		/// <summary>
		/// An exact, case-sensitive name match wins. Otherwise the string is parsed as a number and
		/// matched against the table codes.
		/// </summary>
		private static TypeData Find(string c)
		{
			TypeData td=FindType(c);
			return td!=null?td:FindType((ushort)EnumEntry.ParsePrefixInt(c));
		}

		private static TypeData FindType(string c)
		{
			foreach (TypeData td in infos)
				if (c==td.type)
					return td;

			return null;
		}

		private static TypeData FindType(ushort ct)
		{
			foreach (TypeData td in infos)
				if (ct==td.code)
					return td;

			return null;
		}

		/// <summary>
		/// Returns the static table array itself, not a copy, so every caller shares the same
		/// instances.
		/// </summary>
		public static TypeData[] GetTypeList()
		{
			return infos;
		}
	}
}
