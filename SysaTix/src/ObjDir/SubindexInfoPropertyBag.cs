/*
 * Exposes one subindex entry of an object dictionary to a property editor as a set of named
 * properties. The constructor registers one spec per field under localized names, grouped into
 * categories. OnGetValue reads the matching field of the wrapped SubindexInfo, and OnSetValue
 * routes each edit to one of its Do...Command methods. Both dispatch by comparing the property
 * name with the same resource strings used at registration, so a spec and its branch must use the
 * same key. A name that matches no branch passes to the base class untouched.
 */
namespace SysaTix.ObjDir
{
	using System;
	using System.Reflection;
	using System.Resources;
	using System.ComponentModel;
	using Eds.ObjDir;
	using ControlsBase;

	/// <summary>
	/// Class to provide property editor base for subindex objects
	/// </summary>
	public class SubindexInfoPropertyBag : CanPropertyBag
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="subindexInfo">Subindex object to display and edit properties of</param>
		public SubindexInfoPropertyBag(SubindexInfo subindexInfo)
		{
			// Every get and set on this bag goes through this one entry.
			this.subindexInfo = subindexInfo;

			//prepare Properties
			Properties.Add(new PropertySpec(
				RM.GetString("properties.index"),
				typeof(string),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.subindex"),
				subindexInfo.Subindex.ToString("X")));

			Properties.Add(new PropertySpec(
				RM.GetString("properties.name"),
				typeof(string),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.edsSubindexName")));

			Properties.Add(new PropertySpec(
				RM.GetString("properties.comment"),
				typeof(string),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.additionalComment")));

			// Object type is shown as ObjectInfoPropertyBag.ObjectType and converted both ways by
			// ConvertObjectType.
			Properties.Add(new PropertySpec(
				RM.GetString("properties.objectType"),
				typeof(ObjectInfoPropertyBag.ObjectType),
				RM.GetString("properties.type")));
			PropertySpec ps = new PropertySpec(
				RM.GetString("properties.dataType"),
				typeof(string),
				RM.GetString("properties.type"));
			// The data type travels as a string; the converter named here serves the editor, and
			// OnSetValue parses the string back.
			ps.ConverterTypeName = typeof(ObjectInfoPropertyBag.DataTypeConverter).AssemblyQualifiedName;
			Properties.Add(ps);
			Properties.Add(new PropertySpec(
				RM.GetString("properties.access"),
				typeof(ObjectInfoBase.Access),
				RM.GetString("properties.type")));
			Properties.Add(new PropertySpec(
				RM.GetString("properties.mappable"),
				typeof(bool),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.mappable")));
			Properties.Add(new PropertySpec(
				RM.GetString("properties.value"),
				typeof(string),
				RM.GetString("properties.value")));
			Properties.Add(new PropertySpec(
				RM.GetString("properties.lowLimit"),
				typeof(string),
				RM.GetString("properties.value")));
			Properties.Add(new PropertySpec(
				RM.GetString("properties.highLimit"),
				typeof(string),
				RM.GetString("properties.value")));
			// In the array category, subindices above 1 display a name taken from another entry;
			// see OnGetValue.
			Properties.Add(new PropertySpec(
				RM.GetString("properties.varName"),
				typeof(string),
				RM.GetString("properties.array"),
				RM.GetString("properties.desc.VarName")));

			// The three flag properties all view the same ObjFlags word: bit 0x01, bit 0x02, and
			// the whole word in hex.
			Properties.Add(new PropertySpec(
				RM.GetString("properties.refuseWriteOnDownload"),
				typeof(bool),
				RM.GetString("properties.flags"),
				RM.GetString("properties.desc.refuseWriteOnDownload")));

			Properties.Add(new PropertySpec(
				RM.GetString("properties.refuseReadOnScan"),
				typeof(bool),
				RM.GetString("properties.flags"),
				RM.GetString("properties.desc.refuseWriteOnDownload")));

			Properties.Add(new PropertySpec(
				RM.GetString("properties.flags"),
				typeof(string),
				RM.GetString("properties.flags"),
				RM.GetString("properties.desc.refuseWriteOnDownload")));

			// Runs after every spec is registered, so it covers all the properties added above.
			SetCurrentValuesAsDefault();
		}

		/// <summary>
		/// Override to get values from object
		/// </summary>
		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			string name = e.Property.Name;

			// The index reads back as lowercase hex and is parsed as hex on set; for example, 26
			// reads as "1a". Flag checkboxes test one bit each, so ObjFlags 0x3 shows both as true
			// and 0x2 shows only refuseReadOnScan.
			if (name == RM.GetString("properties.index"))
				e.Value = Convert.ToString(subindexInfo.Subindex, 16);
			else if (name == RM.GetString("properties.name"))
				e.Value = subindexInfo.ParameterName;
			else if (name == RM.GetString("properties.comment"))
				e.Value = subindexInfo.Comment;
			else if (name == RM.GetString("properties.access"))
				e.Value = subindexInfo.AccessType;
			else if (name == RM.GetString("properties.objectType"))
				e.Value = ObjectInfoPropertyBag.ConvertObjectType(subindexInfo.ObjectType);
			else if (name == RM.GetString("properties.varName"))
			{
				// Entries above subindex 1 show the VarName of element 1 of the owning object's
				// Items. Subindex 3, for example, displays the same name as that element, while
				// subindices 0 and 1 show their own.
				if (subindexInfo.Subindex > 1) e.Value = ((SubindexInfo)subindexInfo.ObjectInfo.Items[1]).VarName;
				else e.Value = subindexInfo.VarName;
			}
			else if (name == RM.GetString("properties.dataType"))
			{
				// Known data type codes show their enum name, and other codes show in hex;
				// OnSetValue accepts both forms.
				if (Enum.IsDefined(typeof(ObjectInfoBase.DataTypes), subindexInfo.DataType))
					e.Value = ((ObjectInfoBase.DataTypes)subindexInfo.DataType).ToString();
				else
					e.Value = subindexInfo.DataType.ToString("X");
			}
			else if (name == RM.GetString("properties.mappable"))
				e.Value = subindexInfo.PDOMapping;
			else if (name == RM.GetString("properties.value"))
			{
				e.Value = subindexInfo.DefaultValue;				
			}
			else if (name == RM.GetString("properties.lowLimit"))
				e.Value = subindexInfo.LowLimit;
			else if (name == RM.GetString("properties.highLimit"))
				e.Value = subindexInfo.HighLimit;
			else if (name == RM.GetString("properties.refuseWriteOnDownload"))
				e.Value = ((subindexInfo.ObjFlags & 0x01) == 0x01);
			else if (name == RM.GetString("properties.refuseReadOnScan"))
				e.Value = ((subindexInfo.ObjFlags & 0x02) == 0x02);
			else if (name == RM.GetString("properties.flags"))
				e.Value = subindexInfo.ObjFlags.ToString("X");
			// Runs after the dispatch, so a name with no branch reaches the base with e.Value
			// untouched.
			base.OnGetValue(e);
		}

		/// <summary>
		/// Override to set value to object
		/// </summary>
		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			string name = e.Property.Name;

			// The index is parsed as hex into a byte. A flag checkbox rebuilds the whole word from
			// the current ObjFlags: with 0x3, clearing refuseWriteOnDownload writes 0x3 & ~1 = 0x2
			// and leaves bit 0x02 as it was. The flags text is parsed as hex and replaces the
			// whole word.
			if (name == RM.GetString("properties.index"))
				subindexInfo.DoSetSubindexCommand(Convert.ToByte((string)e.Value, 16));
			else if (name == RM.GetString("properties.name"))
				subindexInfo.DoSetNameCommand((string)e.Value);
			else if (name == RM.GetString("properties.comment"))
				subindexInfo.DoSetCommentCommand((string)e.Value);
			else if (name == RM.GetString("properties.access"))
				subindexInfo.DoSetAccessCommand((ObjectInfoBase.Access)e.Value);
			else if (name == RM.GetString("properties.objectType"))
				subindexInfo.DoSetObjectTypeCommand(
					ObjectInfoPropertyBag.ConvertObjectType((ObjectInfoPropertyBag.ObjectType)e.Value));
			else if (name == RM.GetString("properties.varName"))
				subindexInfo.DoSetVarName((string)e.Value);
			else if (name == RM.GetString("properties.dataType"))
			{
				try
				{
					// Hex is tried first, so "7" becomes code 0x7; text that is not hex, such as
					// an enum name shown by OnGetValue, fails here and goes to Enum.Parse.
					subindexInfo.DoSetDataTypeCommand(Convert.ToUInt16((string)e.Value, 16));
				}
				catch (Exception)
				{
					subindexInfo.DoSetDataTypeCommand((ushort)Enum.Parse(typeof(ObjectInfoBase.DataTypes), (string)e.Value));
				}
			}
			else if (name == RM.GetString("properties.mappable"))
				subindexInfo.DoSetPDOMappingCommand((bool)e.Value);
			else if (name == RM.GetString("properties.value"))
			{
				subindexInfo.DoSetValueCommand((string)e.Value);
			}
			else if (name == RM.GetString("properties.lowLimit"))
				subindexInfo.DoSetLowLimitCommand((string)e.Value);
			else if (name == RM.GetString("properties.highLimit"))
				subindexInfo.DoSetHighLimitCommand((string)e.Value);
			else if (name == RM.GetString("properties.refuseWriteOnDownload"))
				subindexInfo.DoSetObjFlagsCommand(((bool)e.Value) ?
					subindexInfo.ObjFlags | 1u : subindexInfo.ObjFlags & ~1u);
			else if (name == RM.GetString("properties.refuseReadOnScan"))
				subindexInfo.DoSetObjFlagsCommand(((bool)e.Value) ?
					subindexInfo.ObjFlags | 2u : subindexInfo.ObjFlags & ~2u);
			else if (name == RM.GetString("properties.flags"))
				subindexInfo.DoSetObjFlagsCommand(Convert.ToUInt32((string)e.Value, 16));

			// Runs for every name after the entry has been changed, including names that match no
			// branch.
			base.OnSetValue(e);
		}

		/* (non-Javadoc)
		 * @see ControlsBase.IHaveProperties
		 */
		public override void SetColumnValue(int column, string text)
		{
		}

		//subindexinfo this bag represents
		private SubindexInfo subindexInfo;
	}
}
