using System;

using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
	/// <summary>
	/// Proxy counterpart of a ParamNode. Stores fields appropriate for a ProxyParam section and
	/// handles formatting for them.
	/// </summary>
	public class ProxyParamNode
	{
		// We need to support our events for revokation and such
		#region Events

		/// <summary>
		/// Used to define an event handler for an event that a ParamNode was modified.
		/// </summary>
		public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
		/// <summary>
		/// Used to define an event handler for an event that the ProxyParamNode wants to
		/// raise something else.
		/// </summary>
		public delegate void ParamNodeDelegate(object sender, ParamNodeArgs args);

		/// <summary>
		/// Extra event args for a ProxyParamNode.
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

			/// <summary>
			/// Holds the proxy node and which element changed; it mirrors the ParamNode args but is
			/// a separate type.
			/// </summary>
			public ModifiedArgs(ProxyParamNode paramNode, ModifiedEle modified) : base(paramNode)
			{
				this.modified = modified;
			}
		}

		/// <summary>
		/// Extra event args for a ProxyParamNode.
		/// </summary>
		public class ParamNodeArgs : EventArgs
		{
			private ProxyParamNode paramNode;
			public ProxyParamNode ParamNode { get { return paramNode; } }
			public ParamNodeArgs(ProxyParamNode paramNode)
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
		/// Private, unlike in ParamNode, so only this class can raise Modified.
		/// </summary>
		private void RaiseModified(ModifiedArgs.ModifiedEle modified)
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
		/// See <see cref="ModuleOptString"/> for more details, specifically
		/// <see cref="ModuleOptString.ValueInvalid"/> and 
		/// <see cref="ModuleOptString.CommentInvalid"/>.
		/// </summary>
		internal ModuleOptByte
			linkPathSize = new ModuleOptByte(),
			dataSize = new ModuleOptByte(),
			decimalPrecision = new ModuleOptByte();
		internal ModuleOptUShort
			descriptor = new ModuleOptUShort(),
			scalingMultiplier = new ModuleOptUShort(),
			scalingDivider = new ModuleOptUShort(),
			scalingBase = new ModuleOptUShort(),
			multiplierLink = new ModuleOptUShort(),
			divisorLink = new ModuleOptUShort(),
			baseLink = new ModuleOptUShort(),
			offsetLink = new ModuleOptUShort();
		internal ModuleOptShort scalingOffset = new ModuleOptShort();
		internal ModuleOptString
			linkPath = new ModuleOptString(),
			dataType = new ModuleOptString(),
			unitsString = new ModuleOptString(),
			helpString = new ModuleOptString();
		/// <summary>
		/// Built without the flag that ParamNode passes for minimum, maximum and default.
		/// </summary>
		internal ModuleOptString
			minimumValue = new ModuleOptString(),
			maximumValue = new ModuleOptString(),
			defaultValue = new ModuleOptString();
		internal ModuleOptString parameterName = new ModuleOptString();
		/// <summary>
		/// Reserve here is an unsigned short field, while ParamNode uses an int field.
		/// </summary>
		internal ModuleOptUShort Reserve = new ModuleOptUShort();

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
			// Uses the same argument 2 on set and get, as in ParamNode.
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
			set { dataType.SetProp(value); }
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
			// Notifies listeners only when SetProp reports the name actually changed.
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
		/// The number is the keyword suffix: 7 writes "ProxyParam7" and the enum is written under
		/// the "ProxyEnum" prefix.
		/// </summary>
		public int Number
		{
			get { return number; }
			set
			{
				// Setting the same number again does nothing and raises no event.
				if (number == value)
					return;

				number = value;
				// Keeps the enum entry's number equal to the parameter's before listeners are
				// told.
				enumEntry.Number = value;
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
			set { enumEntry = value; }
		}

		#endregion
		#region Creation

		/// <summary>
		/// No defaults are filled, unlike ParamNode, so fields stay unset until assigned or read
		/// from a file.
		/// </summary>
		public ProxyParamNode(int number)
		{
			this.number = number;
			enumEntry = new EnumEntry(number);
		}

		#endregion
		#region File Writing

		/// <summary>
		/// Writes the contents to file in EDS format.
		/// </summary>
		public void Save(EdsFormatter formatter)
		{
			// The keyword carries Reserve's comment; Reserve is also the first entry written.
			formatter.KeywordC(string.Format("ProxyParam{0}", number), Reserve);
			// Entries are written in the same order as in ParamNode, but the help string is
			// written as stored, without escaping.
			formatter.EntryC(Reserve).
				EntryC(linkPathSize).
				EntryC(linkPath).
				EntryC(descriptor).
				EntryC(dataType).
				EntryC(dataSize).
				EntryC(parameterName).
				EntryC(unitsString).
				EntryC(helpString).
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

			// The enum is always written. The minimum is used only when it is valid and not a
			// module value; otherwise "0" is passed.
			enumEntry.Save(formatter, "ProxyEnum", 
				!minimumValue.Module && minimumValue.Valid ? MinimumValue : "0");
		}

		#endregion
	}
}
