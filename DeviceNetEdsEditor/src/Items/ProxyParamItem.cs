/*
 * Shows one proxy parameter in the editor tree and exposes it to the property grid. The Property
 * getter builds a Properties bag. In value mode that bag uses ParamItem's layout with its first
 * spec replaced by a drop-down of proxied parameters taken from all project modules; in comment
 * mode it hands every read and write to CommentProperties. Reads go straight to the node. Writes
 * go through DoSetProperty or DoSetComment, which wrap the change in SetPropertyCmd or
 * SetCommentCmd and pass it to the command processor, and deletion goes through DeleteCmd in the
 * same way. Every property is matched by its localized resource string, so the bags and the
 * commands must use the same keys.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;

using ControlsBase;

using Command;

using Eds.DeviceNet;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.OptionalTypes;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// Tree item for one proxy parameter; edits go through the command processor, and the label
	/// follows Number and ParameterName changes.
	/// </summary>
	internal class ProxyParamItem : EdsTree.Item, IHaveProperties, IRemoveable
	{
		/// <summary>
		/// The node this row shows; the folder's Find matches rows to nodes through the Param
		/// getter.
		/// </summary>
		private ProxyParamNode param;
		/// <summary>
		/// Every change to the node is wrapped in a command and run through this processor.
		/// </summary>
		private ICommandProcessor cp;
		/// <summary>
		/// Passed on to SetCommentCmd; DeleteCmd gets its DnEds from the DoDelete argument instead.
		/// </summary>
		private DnEds eds;

		public ProxyParamNode Param
		{
			get {  return param;  }
		}

		public ProxyParamItem(ICommandProcessor cp, ProxyParamNode param, DnEds eds)
			: base(string.Empty)
		{
			this.cp = cp;
			this.param = param;
			this.eds = eds;

			this.ImageIndex = (int)EdsTree.Icon.ProxyParam;

			// Sets the label once here; after that it changes only through param_Modified.
			UpdateItemText();

			// The handler is never detached here, so the node keeps this item reachable after the
			// folder clears its children.
			param.Modified += new ProxyParamNode.ModifiedDelegate(param_Modified);
		}

		private void UpdateItemText()
		{
			// Label format "Number - Name", e.g. "12 - Speed".
			this.Text = param.Number.ToString() + " - " + param.ParameterName;
		}

		private void param_Modified(object sender, ProxyParamNode.ModifiedArgs args)
		{
			// Only Number and Name appear in the label, so every other modified element is
			// ignored.
			switch(args.Modified)
			{
				case ProxyParamNode.ModifiedArgs.ModifiedEle.Number:
				case ProxyParamNode.ModifiedArgs.ModifiedEle.Name:
					UpdateItemText();
					break;
			}
		}

		#region IHaveProperties Members

		public CanPropertyBag Property
		{
			get
			{
                // The module list is read each time the grid asks for properties, so the
                // ProxiedParam drop-down reflects the modules present now.
                EdsEditorPrj.Module[] modules = ((EdsTree)this.ListView).EditorPrj.GetAllModules();
				// Parallel array: entry i holds the EdsInfo of module i, in the order
				// GetAllModules returned.
				Eds.DeviceNet.Pool.EdsInfo[] moduleEdsInfos = new Eds.DeviceNet.Pool.EdsInfo[modules.Length];
				for (int i = 0; i < moduleEdsInfos.Length; i++)
					moduleEdsInfos[i] = modules[i].EdsInfo;

				// A new bag is built on each call, and it reads the editor's comment setting while
				// it is being built.
				return new Properties(this, moduleEdsInfos);
			}
		}

		/// <summary>
		/// Comment view of the same fields: every property is shown as a plain string that edits
		/// its comment.
		/// </summary>
		public class CommentProperties
		{
			private ProxyParamItem paramItem;
			/// <summary>
			/// Cached from the item once; writes still go through paramItem so that they pass
			/// through the command processor.
			/// </summary>
			private ProxyParamNode param;

			public CommentProperties(ProxyParamItem paramItem)
			{
				this.paramItem = paramItem;
				this.param = paramItem.param;
			}

			public void AddParameters(PropertyBag.PropertySpecCollection Properties)
			{
				//添加必需的 但其类型不同的属性
				ParamItem.Properties.AddParameters(Properties, typeof(byte), false);

				// Removes the first and last specs of that layout, which have no comment setter in
				// OnGetValue or SetCommentCmd.
				Properties.RemoveAt (0);
				// Count - 1 is evaluated after the first removal, so with n specs it removes index
				// n - 2 of the shortened list, which is the original last spec.
				Properties.RemoveAt (Properties.Count - 1);

				//类型都为string, 无转换器类
				foreach (PropertySpec prop in Properties)
				{
					// Comments are free text, so the typed editors and converters of the value
					// view must not apply.
					prop.TypeName = typeof(string).FullName;
					prop.EditorTypeName = null;
					prop.ConverterTypeName = null;
				}
			}

			public void OnGetValue(PropertySpecEventArgs e)
			{
				// A name that matches no branch leaves e.Value as it was.
				string name = e.Property.Name;

				// Properties are matched by their localized display name, so these keys must equal
				// those used by AddParameters and SetCommentCmd.
				if (name == RM.GetString("properties.linkPathSize")) e.Value = param.LinkPathSizeComment;
				else if (name == RM.GetString("properties.linkPath")) e.Value =  param.LinkPathComment;
				else if (name == RM.GetString("properties.descriptor")) e.Value = param.DescriptorComment;
				else if (name == RM.GetString("properties.dataType")) e.Value = param.DataTypeComment;
				else if (name == RM.GetString("properties.dataSize")) e.Value = param.DataSizeComment;
				else if (name == RM.GetString("properties.name")) e.Value = param.ParameterNameComment;
				else if (name == RM.GetString("properties.unitsString")) e.Value = param.UnitsStringComment;
				else if (name == RM.GetString("properties.helpString")) e.Value = param.HelpStringComment;
				else if (name == RM.GetString("properties.minimumValue")) e.Value = param.MinimumValueComment;
				else if (name == RM.GetString("properties.maximumValue")) e.Value = param.MaximumValueComment;
				else if (name == RM.GetString("properties.defaultValue")) e.Value = param.DefaultValueComment;
				else if (name == RM.GetString("properties.scalingMultiplier")) e.Value = param.ScalingMultiplierComment;
				else if (name == RM.GetString("properties.scalingDivider")) e.Value = param.ScalingDividerComment;
				else if (name == RM.GetString("properties.scalingBase")) e.Value = param.ScalingBaseComment;
				else if (name == RM.GetString("properties.scalingOffset")) e.Value = param.ScalingOffsetComment;
				else if (name == RM.GetString("properties.multiplierLink")) e.Value =  param.MultiplierLinkComment;
				else if (name == RM.GetString("properties.divisorLink")) e.Value = param.DivisorLinkComment;
				else if (name == RM.GetString("properties.baseLink")) e.Value = param.BaseLinkComment;
				else if (name == RM.GetString("properties.offsetLink")) e.Value = param.OffsetLinkComment;
				else if (name == RM.GetString("properties.decimalPrecision")) e.Value = param.DecimalPrecisionComment;
			}

			public void OnSetValue(PropertySpecEventArgs e)
			{
				// The cast holds because AddParameters made every comment spec string-typed.
				paramItem.DoSetComment(e.Property.Name, (string) e.Value);
			}
		}

		/// <summary>
		/// Property-grid bag for a proxy parameter; switches between value and comment views
		/// according to the editor's ShowComments setting.
		/// </summary>
		private class Properties : CanPropertyBag, IAmAEnum
		{
			private ProxyParamItem paramItem;
			private ProxyParamNode param;
			private Eds.DeviceNet.Pool.EdsInfo[] modules;
			/// <summary>
			/// Non-null exactly while the comment view is active; OnGetValue and OnSetValue branch
			/// on it.
			/// </summary>
			private CommentProperties commentProperties = null;

			public Properties(ProxyParamItem paramItem, Eds.DeviceNet.Pool.EdsInfo[] modules)
			{
				this.paramItem = paramItem;
				this.param = paramItem.param;
				this.modules = modules;
				ShowToolbar = ShowPropertyToolbar.Default;

				// The first build follows the ShowComments setting of the shared property editor
				// as it is at construction.
				Refresh(CommonWindows.Instance.PropertyEditor);
			}

			public override void Refresh(IPropertyEditor propertyEditor)
			{
				// The base refresh runs first, and the spec list is then rebuilt for the current
				// mode.
				base.Refresh(propertyEditor);
				// The spec list is rebuilt on every refresh so toggling comments swaps the whole
				// set.
				Properties.Clear();

				if (propertyEditor.ShowComments == true)
				{
					// A new CommentProperties is built each time, so it caches the node that
					// paramItem holds now.
					commentProperties = new CommentProperties(paramItem);
					commentProperties.AddParameters(Properties);
				}
				else
				{
					commentProperties = null;
					ParamItem.Properties.AddParameters (Properties, typeof(string), false); //没有显示commment

					//ProxiedParam 比较特殊, 它的类型需为string, 无转换器类型名
					PropertySpec ps = Properties[0];
					// The replacement keeps the original name, category and description, so
					// lookups by name still work, but it is string-typed and uses the
					// module-derived drop-down.
					Properties[0] = new PropertySpec (ps.Name, typeof(string), ps.Category, ps.Description,
						new ProxiedParamTypeConverter(modules));
				}			
			}

			protected override void OnGetValue (PropertySpecEventArgs e)
			{
				if (commentProperties != null)
				{
					commentProperties.OnGetValue(e);
					return;
				}

				string name = e.Property.Name;

				// Number is returned as text; SetPropertyCmd parses it back, together with any
				// name that follows " - ".
				if (name == RM.GetString("properties.number")) e.Value = param.Number.ToString();
				else if (name == RM.GetString("properties.name")) e.Value = param.ParameterName;
				else if (name == RM.GetString("properties.linkPathSize")) e.Value = param.LinkPathSize;
				else if (name == RM.GetString("properties.linkPath")) e.Value = param.LinkPath;
				else if (name == RM.GetString("properties.descriptor")) e.Value = param.Descriptor;
				else if (name == RM.GetString("properties.dataType")) e.Value = new TypeData(param.DataType);
				else if (name == RM.GetString("properties.dataSize")) e.Value = param.DataSize;
				else if (name == RM.GetString("properties.unitsString")) e.Value = param.UnitsString;
				else if (name == RM.GetString("properties.helpString")) e.Value = param.HelpString;
				else if (name == RM.GetString("properties.minimumValue")) e.Value = param.MinimumValue;
				else if (name == RM.GetString("properties.maximumValue")) e.Value = param.MaximumValue;
				else if (name == RM.GetString("properties.defaultValue")) e.Value = param.DefaultValue;
				else if (name == RM.GetString("properties.scalingMultiplier")) e.Value = param.ScalingMultiplier;
				else if (name == RM.GetString("properties.scalingDivider")) e.Value = param.ScalingDivider;
				else if (name == RM.GetString("properties.scalingBase")) e.Value = param.ScalingBase;
				else if (name == RM.GetString("properties.scalingOffset")) e.Value = param.ScalingOffset;
				else if (name == RM.GetString("properties.multiplierLink")) e.Value = param.MultiplierLink;
				else if (name == RM.GetString("properties.divisorLink")) e.Value =  param.DivisorLink;
				else if (name == RM.GetString("properties.baseLink")) e.Value = param.BaseLink;
				else if (name == RM.GetString("properties.offsetLink")) e.Value = param.OffsetLink;
				else if (name == RM.GetString("properties.decimalPrecision")) e.Value = param.DecimalPrecision;
				else if (name == RM.GetString("properties.enum")) e.Value = param.EnumEntry.EnumsText;
				else base.OnGetValue (e);
			}

			protected override void OnSetValue (PropertySpecEventArgs e)
			{
				if (commentProperties != null)
				{
					commentProperties.OnSetValue(e);
					return;
				}
				// The value is passed untyped; SetPropertyCmd casts it according to the property
				// name.
				paramItem.DoSetProperty(e.Property.Name, e.Value);
			}

			#region IAmAEnum Members

			EnumEntry IAmAEnum.EnumEntry
			{
				// The grid reaches the node's enum entry through the IAmAEnum interface.
				get { return param.EnumEntry; }
			}

			int IAmAEnum.LowerBound
			{
				// Enum bounds come from the leading integer of the minimum and maximum value text.
				get { return EnumEntry.ParsePrefixInt(param.MinimumValue); }
			}

			int IAmAEnum.UpperBound
			{
				// Like LowerBound, but taken from the maximum value text.
				get { return EnumEntry.ParsePrefixInt(param.MaximumValue); }
			}

			#endregion

			/// <summary>
			/// Drop-down source listing "Number - Name (Product)" for each proxied parameter of
			/// every loadable module, sorted by number.
			/// </summary>
			private class ProxiedParamTypeConverter : StringConverter
			{
				/// <summary>
				/// The formatted entries, already sorted, that GetStandardValues exposes.
				/// </summary>
				string[] strings;

				public ProxiedParamTypeConverter(Eds.DeviceNet.Pool.EdsInfo[] modules)
				{
					ArrayList arr = new ArrayList();

					foreach (Eds.DeviceNet.Pool.EdsInfo module in modules)
					{
						// Modules whose EDS cannot be loaded are skipped.
						DnEds moduleEds = module.LoadEds();
						if (moduleEds == null)
							continue;

						// Each entry carries the product name so that equal numbers from different
						// modules can be told apart.
						foreach (ProxiedParamNode proxiedParam in moduleEds.ParamsSection.ProxiedParamNodes)
							arr.Add (string.Format ("{0} - {1} ({2})", proxiedParam.Number, proxiedParam.ParameterName,
								moduleEds.DeviceSection.ProdName));
					}
					// Fixed after this point; with no loadable modules the list is empty.
					strings = (string[]) arr.ToArray (typeof(string));
					// Sorts by the leading number rather than by the text, so "2 - A" comes before
					// "10 - B".
					Array.Sort(strings, new ProxyComparer());
				}

				/// <summary>
				/// Created lazily on the first request and reused after that.
				/// </summary>
				private StandardValuesCollection stringsCollection;

				public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
				{
					// Built once and cached; the list does not change after construction.
					if (stringsCollection == null)
						stringsCollection = new StandardValuesCollection(strings as System.Collections.ICollection);

					return stringsCollection;
				}

				public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
				{
					// Turns on the drop-down for this string property.
					return true;
				}

				public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
				{
					// Not exclusive, so a bare number may also be typed.
					return false;
				}

				/// <summary>
				/// Orders entries by the integer before " - ", so "2 - A" sorts before "10 - B";
				/// entries that fail to parse compare as equal.
				/// </summary>
				private class ProxyComparer : IComparer
				{
					/// <summary>
					/// Example: "10 - B" against "2 - A" gives nx = 10 and ny = 2, so the result is
					/// 1. If either string lacks " - ", IndexOf returns -1, Substring throws, and
					/// the catch returns 0.
					/// </summary>
					public int Compare(object x, object y)
					{
						try
						{
							string sx = (string) x;
							string sy = (string) y;
							int nx = int.Parse (sx.Substring (0, sx.IndexOf(" - ")));
							int ny = int.Parse (sy.Substring (0, sy.IndexOf(" - ")));

							if (nx < ny)
								return -1;
							if (nx > ny)
								return 1;
							return 0;
						}
						catch
						{
							return 0;
						}
					}
				}
			}
		}
		#endregion

		#region Command Classes
		/// <summary>
		/// Holds the node, the localized property name and the raw grid value; nothing changes
		/// until Do runs.
		/// </summary>
		private class SetPropertyCmd : ICommand
		{
			private ProxyParamNode param;
			private string property;
			private object value;

			public SetPropertyCmd (ProxyParamNode param, string property, object value)
			{
				this.param = param;
				this.property = property;
				this.value = value;
			}

			#region ICommand Members

			/// <summary>
			/// None of these commands record prior values, so none can be undone.
			/// </summary>
			public bool Reversible
			{
				get {  return false;  }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					// A null value gets its own command name, since there is no value to show in
					// the text.
					if (value == null)
						return string.Format (RM.GetString("command.settingPropertyInvalid"), property);

					return string.Format (RM.GetString("command.setPropertyTo"), property, value);
				}
			}

			public bool Do()
			{
				string name = property;
				if (name == RM.GetString("properties.number"))
				{
					int index;
					// A picked drop-down entry like "7 - Torque (Drive)" sets Number 7 and name
					// "Torque".
					if ((index = ((string) value).IndexOf (" - ")) != -1)
					{
						param.Number = int.Parse (((string) value).Substring (0, index));
						// Example with "7 - Torque (Drive)": index is 1, Number becomes 7,
						// Substring(4) gives "Torque (Drive)", and cutting at the last " (" leaves
						// "Torque".
						string paramName = ((string) value).Substring (index + 3);
						// Cuts off the " (product)" suffix added by ProxiedParamTypeConverter.
						if (paramName.LastIndexOf (" (") != -1)
							paramName = paramName.Substring (0, paramName.LastIndexOf(" ("));
						param.ParameterName = paramName;
						// Name changed too, so the grid is redrawn to show it.
						CommonWindows.Instance.PropertyEditor.Refresh();
					}
					else
						param.Number = int.Parse ((string) value);
				}
				else if (name == RM.GetString("properties.name")) param.ParameterName = (string) value;
				else if (name == RM.GetString("properties.linkPathSize")) param.LinkPathSize = (string) value;
				else if (name == RM.GetString("properties.linkPath")) param.LinkPath = (string) value;
				else if (name == RM.GetString("properties.descriptor")) param.Descriptor = (string) value;
				else if (name == RM.GetString("properties.dataType"))
				{
					((TypeData) value).SetParam(param);
					// The data type can change other displayed fields, so the grid is redrawn.
					CommonWindows.Instance.PropertyEditor.Refresh();
				}
				else if (name == RM.GetString("properties.dataSize")) param.DataSize = (string) value;
				else if (name == RM.GetString("properties.unitsString")) param.UnitsString = (string) value;
				else if (name == RM.GetString("properties.helpString")) param.HelpString = (string) value;
				else if (name == RM.GetString("properties.minimumValue")) param.MinimumValue = (string) value;
				else if (name == RM.GetString("properties.maximumValue")) param.MaximumValue = (string) value;
				else if (name == RM.GetString("properties.defaultValue")) param.DefaultValue = (string) value;
				else if (name == RM.GetString("properties.scalingMultiplier")) param.ScalingMultiplier = (string) value;
				else if (name == RM.GetString("properties.scalingDivider")) param.ScalingDivider = (string) value;
				else if (name == RM.GetString("properties.scalingBase")) param.ScalingBase = (string) value;
				else if (name == RM.GetString("properties.scalingOffset")) param.ScalingOffset = (string) value;
				else if (name == RM.GetString("properties.multiplierLink")) param.MultiplierLink = (string) value;
				else if (name == RM.GetString("properties.divisorLink")) param.DivisorLink = (string) value;
				else if (name == RM.GetString("properties.baseLink")) param.BaseLink = (string) value;
				else if (name == RM.GetString("properties.offsetLink")) param.OffsetLink = (string) value;
				else if (name == RM.GetString("properties.decimalPrecision")) param.DecimalPrecision = (string) value;
				else if (name == RM.GetString("properties.enum"))
				{
                    // Enum text is parsed by the ANTLR grammar; malformed text throws out of Do.
                    EnumEntry enumEntry = new EnumParser (new EnumLexer(new StringReader((string) value))).enum_string();
					// The existing enum entry has its elements replaced instead of being swapped
					// for the parsed object.
					param.EnumEntry.SetElements (enumEntry);
				}
				else
					return false;
				// True only for a recognized name; an unknown name makes Do return false and
				// leaves the node untouched.
				return true;
			}
			#endregion
		}

		/// <summary>
		/// Sets a single comment field chosen by localized name; there is no branch for the number
		/// property, so for that name Do returns false.
		/// </summary>
		private class SetCommentCmd : ICommand
		{
			private ProxyParamNode param;
			private DnEds eds;
			private string property;
			private string comment;

			public SetCommentCmd(ProxyParamNode param, DnEds eds, string property, string comment)
			{
				this.param = param;
				this.eds = eds;
				this.property = property;
				this.comment = comment;
			}

			public bool Reversible
			{
				get {  return false;  }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				// The command name shows both the property and the new comment text.
				get  {  return string.Format (RM.GetString("command.setCommentOfPropertyTo"), property, comment);  }
			}

			public bool Do()
			{
				string name = property;

				if (name == RM.GetString("properties.linkPathSize")) param.LinkPathSizeComment = comment;
				else if (name == RM.GetString("properties.linkPath")) param.LinkPathComment = comment;
				else if (name == RM.GetString("properties.descriptor")) param.DescriptorComment = comment;
				else if (name == RM.GetString("properties.dataType")) param.DataTypeComment = comment;
				else if (name == RM.GetString("properties.dataSize")) param.DataSizeComment = comment;
				else if (name == RM.GetString("properties.name")) param.ParameterNameComment = comment;
				else if (name == RM.GetString("properties.unitsString")) param.UnitsStringComment = comment;
				else if (name == RM.GetString("properties.helpString")) param.HelpStringComment = comment;
				else if (name == RM.GetString("properties.minimumValue")) param.MinimumValueComment= comment;
				else if (name == RM.GetString("properties.maximumValue")) param.MaximumValueComment= comment;
				else if (name == RM.GetString("properties.defaultValue")) param.DefaultValueComment = comment;
				else if (name == RM.GetString("properties.scalingMultiplier")) param.ScalingMultiplierComment = comment;
				else if (name == RM.GetString("properties.scalingDivider")) param.ScalingDividerComment = comment;
				else if (name == RM.GetString("properties.scalingBase")) param.ScalingBaseComment = comment;
				else if (name == RM.GetString("properties.scalingOffset")) param.ScalingOffsetComment = comment;
				else if (name == RM.GetString("properties.multiplierLink")) param.MultiplierLinkComment = comment;
				else if (name == RM.GetString("properties.divisorLink")) param.DivisorLinkComment = comment;
				else if (name == RM.GetString("properties.baseLink")) param.BaseLinkComment = comment;
				else if (name == RM.GetString("properties.offsetLink")) param.OffsetLinkComment = comment;
				else if (name == RM.GetString("properties.decimalPrecision")) param.DecimalPrecisionComment = comment;
				else
				{
					// An unrecognized name leaves every comment unchanged.
					return false;
				}
				return true;
			}
		}

		private class DeleteCmd : ICommand
		{
			private DnEds eds;
			/// <summary>
			/// The item is held rather than the node because Name reads the item's current label.
			/// </summary>
			private ProxyParamItem delParam;

			public DeleteCmd(DnEds e, ProxyParamItem p)
			{
				this.eds = e;
				this.delParam = p;
			}

			public bool Reversible
			{
				get {  return false;  }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				// Uses the row's label, such as "12 - Speed", so the command name matches what the
				// tree shows.
				get  {  return string.Format (RM.GetString("command.deleteProxyParam"), this.delParam.Text);  }
			}

			/// <summary>
			/// Success is judged by the count falling, since Remove gives no result here.
			/// </summary>
			public bool Do()
			{
				int oldCount = eds.ParamsSection.ProxyParamNodes.Count;
				eds.ParamsSection.ProxyParamNodes.Remove (delParam.param);
				// True only when Remove really shortened the collection; a node that was not in it
				// gives false.
				return eds.ParamsSection.ProxyParamNodes.Count < oldCount;
			}
		}

		/// <summary>
		/// Here value is cast to a ProxyParamItem, and the eds argument is used instead of
		/// this.eds.
		/// </summary>
		void IRemoveable.DoDelete(DnEds eds, object value)
		{
			cp.Do (new DeleteCmd (eds, (ProxyParamItem)value));
		}

		#endregion

		/// <summary>
		/// The property name must be one of the localized names SetPropertyCmd compares against.
		/// </summary>
		public void DoSetProperty(string property, object value)
		{
			cp.Do (new SetPropertyCmd (this.param, property, value));
		}

		public void DoSetComment(string property, string comment)
		{
			// Uses this item's node and DnEds; the comment itself is applied by SetCommentCmd.Do.
			cp.Do (new SetCommentCmd(this.param, this.eds, property, comment));
		}
	}
}
