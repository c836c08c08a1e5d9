using System;

using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
	/// <summary>
	/// Base class for ParamNodes. Stores fields appropriate for a Param section and
	/// handles formatting for them.
	/// </summary>
	public class ParamNode
	{
		#region Events

		/// <summary>
		/// Used to define an event handler for an event about a <see cref="ParamNode"/>.
		/// </summary>
		public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
		/// <summary>
		/// Used to define an event handler for an event about a <see cref="ParamNode"/>.
		/// </summary>
		public delegate void ParamNodeDelegate(object sender, ParamNodeArgs args);

		/// <summary>
		/// Args sent when a <see cref="ParamNode"/> needs to be revoked because it was 
		/// modified.
		/// </summary>
		public class ModifiedArgs : ParamNodeArgs
		{
			/// <summary>
			/// Enum values for types of modifications.
			/// </summary>
			public enum ModifiedEle
			{
				Number,
				Name,
			}

			// 
			// Members
			//
			private ModifiedEle modified;

			public ModifiedEle Modified { get { return modified; } }

			public ModifiedArgs(ParamNode paramNode, ModifiedEle modified) : base(paramNode)
			{
				this.modified = modified;
			}
		}

		/// <summary>
		/// Args sent when a <see cref="ParamNode"/> needs to be revoked because it was 
		/// modified.
		/// </summary>
		public class ParamNodeArgs : EventArgs
		{
			private ParamNode paramNode;
			public ParamNode ParamNode { get { return paramNode; } }
			public ParamNodeArgs(ParamNode paramNode)
			{
				this.paramNode = paramNode;
			}
		}

		/// <summary>
		/// Event that is fired whenever the class is modified, either whole-sale (ie attributes
		/// number) or for changed values in fields (ie name).
		/// </summary>
		public event ModifiedDelegate Modified;

		#endregion
		#region Event Raising

		/// <summary>
		/// Raises only when at least one handler is attached; the args carry this node and which
		/// element changed.
		/// </summary>
		protected void RaiseModified(ModifiedArgs.ModifiedEle modified)
		{
			if (Modified != null)
				Modified(this, new ModifiedArgs(this, modified));
		}

		#endregion
		#region Fields

		/// <summary>
		/// Define fields for params:
		/// The line i.e Descriptor = 0x00;
		/// the eds.ini comment i.e Descriptor
		/// See <see cref="OptionalTypes.OptString"/> for more details, specifically
		/// <see cref="OptionalTypes.OptString.ValueInvalid"/> and 
		/// <see cref="OptionalTypes.OptString.CommentInvalid"/>.
		/// </summary>
		internal OptByte
			linkPathSize = new OptByte(),
			decimalPrecision = new OptByte(),
			dataSize = new OptByte();
		/// <summary>
		/// Descriptor is the only field read and written with the extra argument 2, on both set and
		/// get, so stored and shown forms match.
		/// </summary>
		internal OptUShort
			descriptor = new OptUShort(),
			scalingMultiplier = new OptUShort(),
			scalingDivider = new OptUShort(),
			scalingBase = new OptUShort(),
			multiplierLink = new OptUShort(),
			divisorLink = new OptUShort(),
			baseLink = new OptUShort(),
			offsetLink = new OptUShort();
		internal OptShort scalingOffset = new OptShort();
		internal OptString
			linkPath = new OptString(),
			dataType = new OptString(),
			unitsString = new OptString(),
			helpString = new OptString();
		/// <summary>
		/// Unlike the other strings, minimum, maximum and default are built with the constructor
		/// flag set to true.
		/// </summary>
		internal OptString
			minimumValue = new OptString(true),
			maximumValue = new OptString(true),
			defaultValue = new OptString(true);
		internal OptString parameterName = new OptString();
		internal OptInt Reserve = new OptInt();

		#endregion
		#region Props

		/// <summary>
		/// Property accessor for linkPathSize. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string LinkPathSize
		{
			set { linkPathSize.SetProp(value); }
			get { return linkPathSize.GetProp(); }
		}

		/// <summary>
		/// Property accessor for decimalPrecision. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string DecimalPrecision
		{
			set { decimalPrecision.SetProp(value); }
			get { return decimalPrecision.GetProp(); }
		}

		/// <summary>
		/// Property accessor for dataSize. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string DataSize
		{
			set { dataSize.SetProp(value); }
			get { return dataSize.GetProp(); }
		}

		/// <summary>
		/// Property accessor for descriptor. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string Descriptor
		{
			// The same argument 2 goes to SetProp and GetProp; change both together or a value
			// will not read back as it was written.
			set { descriptor.SetProp(value, 2); }
			get { return descriptor.GetProp(2); }
		}

		/// <summary>
		/// Property accessor for scalingMultiplier. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string ScalingMultiplier
		{
			set { scalingMultiplier.SetProp(value); }
			get { return scalingMultiplier.GetProp(); }
		}
		/// <summary>
		/// Property accessor for msalingDivider. Converts data or comment to string  if
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string ScalingDivider
		{
			set { scalingDivider.SetProp(value); }
			get { return scalingDivider.GetProp(); }
		}
		/// <summary>
		/// Property accessor for scalingBase. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string ScalingBase
		{
			set { scalingBase.SetProp(value); }
			get { return scalingBase.GetProp(); }
		}
		/// <summary>
		/// Property accessor for multiplierLink. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string MultiplierLink
		{
			set { multiplierLink.SetProp(value); }
			get { return multiplierLink.GetProp(); }
		}
		/// <summary>
		/// Property accessor for divisorLink. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string DivisorLink
		{
			set { divisorLink.SetProp(value); }
			get { return divisorLink.GetProp(); }
		}
		/// <summary>
		/// Property accessor for baseLink. Converts data or comment to string  if
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string BaseLink
		{
			set { baseLink.SetProp(value); }
			get { return baseLink.GetProp(); }
		}
		/// <summary>
		/// Property accessor for offsetLink. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string OffsetLink
		{
			set { offsetLink.SetProp(value); }
			get { return offsetLink.GetProp(); }
		}
		/// <summary>
		/// Property accessor for scalingOffset. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string ScalingOffset
		{
			set { scalingOffset.SetProp(value); }
			get { return scalingOffset.GetProp(); }
		}
		/// <summary>
		/// Property accessor for linkPath. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string LinkPath
		{
			set { linkPath.SetProp(value); }
			get { return linkPath.GetProp(); }
		}
		/// <summary>
		/// Property accessor for dataType. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string DataType
		{
			// Quotes is cleared after SetProp so it applies to the value just stored, and the data
			// type is written without quotes.
			set { dataType.SetProp(value); dataType.Quotes = false; }
			get { return dataType.GetProp(); }
		}
		/// <summary>
		/// Property accessor for unitsSting. Converts data or comment to string  if
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string UnitsString
		{
			set { unitsString.SetProp(value); }
			get { return unitsString.GetProp(); }
		}
		/// <summary>
		/// Property accessor for helpString. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string HelpString
		{
			set { helpString.SetProp(value); }
			get { return helpString.GetProp(); }
		}
		/// <summary>
		/// Property accessor for minimumValue. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string MinimumValue
		{
			set { minimumValue.SetProp(value); }
			get { return minimumValue.GetProp(); }
		}
		/// <summary>
		/// Property accessor for maximumValue. Converts data or comment to string  if
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string MaximumValue
		{
			set { maximumValue.SetProp(value); }
			get { return maximumValue.GetProp(); }
		}
		/// <summary>
		/// Property accessor for defaultValue. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting.
		/// </summary>
		public string DefaultValue
		{
			set { defaultValue.SetProp(value); }
			get { return defaultValue.GetProp(); }
		}
		/// <summary>
		/// Property accessor for parameterName. Converts data or comment to string if 
		/// setting, and makes sure data fits if setting. Raises modified event if 
		/// changing.
		/// </summary>
		public string ParameterName
		{
			// The event fires only when SetProp reports a change, so assigning the same name again
			// raises nothing.
			set { if (parameterName.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Name); }
			get { return parameterName.GetProp(); }
		}

		/// <summary>
		/// Property accessor for comments about linkPathSize setting.
		/// </summary>
		public string LinkPathSizeComment { get { return linkPathSize.Comment; } set { linkPathSize.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about decimalPrecision setting.
		/// </summary>
		public string DecimalPrecisionComment { get { return decimalPrecision.Comment; } set { decimalPrecision.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about dataSize setting.
		/// </summary>
		public string DataSizeComment { get { return dataSize.Comment; } set { dataSize.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about descriptor setting.
		/// </summary>
		public string DescriptorComment { get { return descriptor.Comment; } set { descriptor.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about scalingMultiplier setting.
		/// </summary>
		public string ScalingMultiplierComment { get { return scalingMultiplier.Comment; } set { scalingMultiplier.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about scalingDivider setting.
		/// </summary>
		public string ScalingDividerComment { get { return scalingDivider.Comment; } set { scalingDivider.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about scalingBase setting.
		/// </summary>
		public string ScalingBaseComment { get { return scalingBase.Comment; } set { scalingBase.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about multiplierLink setting.
		/// </summary>
		public string MultiplierLinkComment { get { return multiplierLink.Comment; } set { multiplierLink.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about divisorLink setting.
		/// </summary>
		public string DivisorLinkComment { get { return divisorLink.Comment; } set { divisorLink.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about baseLink setting.
		/// </summary>
		public string BaseLinkComment { get { return baseLink.Comment; } set { baseLink.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about offsetLink setting.
		/// </summary>
		public string OffsetLinkComment { get { return offsetLink.Comment; } set { offsetLink.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about scalingOffset setting.
		/// </summary>
		public string ScalingOffsetComment { get { return scalingOffset.Comment; } set { scalingOffset.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about linkPath setting.
		/// </summary>
		public string LinkPathComment { get { return linkPath.Comment; } set { linkPath.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about dataType setting.
		/// </summary>
		public string DataTypeComment { get { return dataType.Comment; } set { dataType.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about unitsString setting.
		/// </summary>
		public string UnitsStringComment { get { return unitsString.Comment; } set { unitsString.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about helpString setting.
		/// </summary>
		public string HelpStringComment { get { return helpString.Comment; } set { helpString.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about minimumValue setting.
		/// </summary>
		public string MinimumValueComment { get { return minimumValue.Comment; } set { minimumValue.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about maximumValue setting.
		/// </summary>
		public string MaximumValueComment { get { return maximumValue.Comment; } set { maximumValue.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about defaultValue setting.
		/// </summary>
		public string DefaultValueComment { get { return defaultValue.Comment; } set { defaultValue.Comment = value; } }
		/// <summary>
		/// Property accessor for comments about parameterName setting.
		/// </summary>
		public string ParameterNameComment { get { return parameterName.Comment; } set { parameterName.Comment = value; } }

		/// <summary>
		/// Number of the corresponding parameter. How the value is written to file.
		/// Raises Modified event if changed.
		/// </summary>
		int number;
		/// <summary>
		/// The number becomes the keyword suffix on save: number 5 writes as "Param5" here and
		/// "ProxiedParam5" in the proxied subclass.
		/// </summary>
		public int Number
		{
			get { return number; }
			set
			{
				// Setting the same number returns early, so listeners are not told of a change
				// that did not happen.
				if (number == value)
					return;

				number = value;
				// Keeps the enum entry numbered like the parameter, so its enum keyword matches
				// the parameter keyword.
				enumEntry.Number = value;
				// Raised last, so handlers already see both the new number and the renumbered enum
				// entry.
				RaiseModified(ModifiedArgs.ModifiedEle.Number);
			}
		}

		/// <summary>
		/// EnumEntry for this parameter.
		/// </summary>
		EnumEntry enumEntry;
		public EnumEntry EnumEntry
		{
			get { return enumEntry; }
			// The new entry is not renumbered here; the next change to Number updates it.
			set { enumEntry = value; }
		}

		#endregion
		#region Creation

		/// <summary>
		/// InitRequired is virtual and runs before the number is set; a subclass override runs here
		/// before that subclass's own constructor body.
		/// </summary>
		public ParamNode(int number)
		{
			// Fills the defaults before anything else, so a fresh node can be saved at once.
			InitRequired();
			this.number = number;
			// Each node starts with its own enum entry that shares the parameter number.
			enumEntry = new EnumEntry(number);
		}

		/// <summary>
		/// Gives every unset field a default and never overwrites a set one. Scaling multiplier,
		/// divider and base default to 1, so an unscaled value stays unchanged (x * 1 / 1). Offset,
		/// links and limits default to 0. The string fields are only marked valid.
		/// </summary>
		protected virtual void InitRequired()
		{
			// Even if they're not required, might as well fill em in
			//
			if (!Reserve.Valid) Reserve.Value = 0;
			if (!linkPathSize.Valid) linkPathSize.Value = 0;
			linkPath.SetValid();
			if (!descriptor.Valid) descriptor.Value = 0;
			dataType.SetValid();
			if (!dataSize.Valid) dataSize.Value = 0;
			parameterName.SetValid();
			unitsString.SetValid();
			helpString.SetValid();
			if (!minimumValue.Valid) minimumValue.Value = "0";
			if (!maximumValue.Valid) maximumValue.Value = "0";
			if (!defaultValue.Valid) defaultValue.Value = "0";
			if (!scalingMultiplier.Valid) scalingMultiplier.Value = 1;
			if (!scalingDivider.Valid) scalingDivider.Value = 1;
			if (!scalingBase.Valid) scalingBase.Value = 1;
			if (!scalingOffset.Valid) scalingOffset.Value = 0;
			if (!multiplierLink.Valid) multiplierLink.Value = 0;
			if (!divisorLink.Valid) divisorLink.Value = 0;
			if (!baseLink.Valid) baseLink.Value = 0;
			if (!offsetLink.Valid) offsetLink.Value = 0;
			if (!decimalPrecision.Valid) decimalPrecision.Value = 0;
		}

		#endregion
		#region Properties

        /// <summary>
        /// Keyword prefixes used when writing the parameter and its enum entries.
        /// </summary>
		protected virtual string EntryPrefix { get { return "Param"; } }
		/// <summary>
		/// Keyword prefixes for the parameter and its enum entries; subclasses override both so
		/// their sections get their own keywords.
		/// </summary>
		protected virtual string EnumPrefix { get { return "Enum"; } }

		#endregion
		#region File Writing

		/// <summary>
		/// Writes the contents to file in EDS format.
		/// </summary>
		/// <param name="linear">Determines if this is a Linear ParamNode, instead of an
		/// Enum ParamNode</param>
		public void Save(EdsFormatter formatter, bool linear)
		{
			// Called again before writing so fields that were unset after construction still get
			// written with defaults; the proxied subclass makes this do nothing.
			InitRequired();
			// The section keyword carries Reserve's comment; Reserve is then also written as the
			// first entry.
			formatter.KeywordC(EntryPrefix + number.ToString(), Reserve);
			// The order of these entries is the field order in the written section; keep it when
			// adding or moving fields.
			formatter.EntryC(Reserve).
				EntryC(linkPathSize).
				EntryC(linkPath).
				EntryC(descriptor).
				EntryC(dataType).
                EntryC(dataSize).
				EntryC(parameterName).
				EntryC(unitsString);
			// Escapes a clone so the stored help string keeps its unescaped text and is not
			// escaped again on the next save.
			OptionalTypes.OptString temp = helpString.Clone() as OptionalTypes.OptString;
			if (temp.Valid && temp.Value.Length > 0)
				temp.Value = EdsFormatter.EscapeString(temp.Value);
			formatter.EntryC(temp).
				EntryC(minimumValue).
				EntryC(maximumValue).
				EntryC(defaultValue).
				EntryC(scalingMultiplier).
				EntryC(scalingDivider).
				EntryC(scalingBase).
				EntryC(scalingOffset).
				EntryC(multiplierLink).
				EntryC(divisorLink).
				EntryC(baseLink).
				EntryC(offsetLink).
				EntryC(decimalPrecision);

			// Enum entries are written only for non-linear parameters. The minimum is passed in,
			// or "0" if it is not valid.
			if (!linear)
                enumEntry.Save(formatter, EnumPrefix, !minimumValue.Valid ? "0" : MinimumValue);
		}

		#endregion
	}
}
