/*
 * A tree item shows one proxied parameter node as "number - name" and keeps that label current by
 * listening to the node's Modified event. It also exposes the node to the shared property editor.
 * Reads go straight to the node. Writes are wrapped in SetPropertyCmd or SetCommentCmd and handed
 * to the command processor. When the editor shows comments, the Properties bag hands reads and
 * writes to CommentProperties, which edits each field's comment string instead of its value.
 * Deleting goes through DeleteCmd, which removes the node from the EDS's proxied parameter list.
 * All three commands report themselves as not reversible.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ControlsBase;
using Command;
using static DeviceNetEdsEditor.EdsTree;
using DeviceNetEdsTextEditor;
using Eds.DeviceNet;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// A proxied parameter in the tree.
	/// </summary>
	class ProxiedParamItem  : Item, IHaveProperties, IRemoveable
	{
		/// <summary>
		/// Every edit and delete is sent through this processor as a command; the node is never
		/// changed directly from the editor callbacks.
		/// </summary>
		ICommandProcessor cp;
		/// <summary>
		/// The node being shown; the nested Properties and CommentProperties read it through
		/// paramItem.param, so all of them work on the same instance.
		/// </summary>
		ProxiedParamNode param;
		/// <summary>
		/// Only SetCommentCmd receives this field; DoDelete uses the eds passed in by its caller.
		/// </summary>
		DnEds eds;

		public ProxiedParamNode Param { get { return param; } }

		public ProxiedParamItem(ICommandProcessor cp, ProxiedParamNode param, DnEds eds)
			: base(string.Empty)
		{
			this.cp = cp;
			this.param = param;
			this.eds = eds;
			this.ImageIndex = 12;

			// The base constructor is given an empty string, so the real label is built here from
			// the node's current number and name.
			UpdateItemText();

			// From here on, renaming or renumbering the node relabels this item without any other
			// call.
			param.Modified += new ParamNode.ModifiedDelegate(param_Modified);
		}

		private void UpdateItemText()
		{
			// For example, Number 5 and ParameterName "Speed" give the label "5 - Speed".
			Text = param.Number + " - " + param.ParameterName;
		}

		void param_Modified(object sender, ParamNode.ModifiedArgs args)
		{
			// Only name and number changes affect the label; every other kind of change is ignored
			// here.
			switch (args.Modified)
			{
				case ParamNode.ModifiedArgs.ModifiedEle.Name:
				case ParamNode.ModifiedArgs.ModifiedEle.Number:
					UpdateItemText();
					break;
			}
		}

		#region IHaveProperties Members

		/// <summary>
		/// Each get builds a new bag, and its constructor calls Refresh, so the list always
		/// reflects the editor's current ShowComments setting.
		/// </summary>
		public CanPropertyBag Property { get { return new Properties(this); } }

		public void DoSetProperty(string property, object value)
		{
			// The property name is the localized display name, and SetPropertyCmd matches it
			// against the same resource strings.
			cp.Do(new SetPropertyCmd(param, property, value));
		}

		public void DoSetComment(string property, string comment)
		{
			cp.Do(new SetCommentCmd(param, eds, property, comment));
		}

		#endregion

		#region IRemoveable Members

		/// <summary>
		/// The value must be a ProxiedParamItem, or the cast throws InvalidCastException before any
		/// command is queued.
		/// </summary>
		void IRemoveable.DoDelete(DnEds eds, object value)
		{
			cp.Do(new DeleteCmd(eds, (ProxiedParamItem)value));
		}

		#endregion

		public class CommentProperties
		{
			ProxiedParamItem paramItem;
			ProxiedParamNode param;

			public CommentProperties(ProxiedParamItem paramItem)
			{
				this.paramItem = paramItem;
				this.param = paramItem.param;
			}

			/// <summary>
			/// Builds the comment view from ParamItem's property list, then drops the first and
			/// last entries. The comment lookups below have no branch for number or enum, unlike
			/// the value view.
			/// </summary>
			public void AddParameters(PropertyBag.PropertySpecCollection Properties)
			{
				ParamItem.Properties.AddParameters(Properties, typeof(byte), false);

				// remove the first and last one
				Properties.RemoveAt(0);
				// This runs after the first removal, so Count - 1 is the last entry of the
				// shortened list; the list needs at least two entries or this call throws.
				Properties.RemoveAt(Properties.Count - 1);

				// Set their types to be strings
				foreach (PropertySpec prop in Properties)
				{
					// Comments are free text, so every remaining spec becomes a plain string with
					// no custom editor or converter.
					prop.TypeName = typeof(string).FullName;
					prop.EditorTypeName = null;
					prop.ConverterTypeName = null;
				}
			}

			public void OnGetValue(PropertySpecEventArgs e)
			{
				// Names are compared with the localized RM strings; a name that matches no branch
				// leaves e.Value as it was.
				string p = e.Property.Name;

				// return the comment property 
				if (p == RM.GetString("properties.linkPathSize")) e.Value = param.LinkPathSizeComment;
				else if (p == RM.GetString("properties.linkPath")) e.Value = param.LinkPathComment;
				else if (p == RM.GetString("properties.descriptor")) e.Value = param.DescriptorComment;
				else if (p == RM.GetString("properties.dataType")) e.Value = param.DataTypeComment;
				else if (p == RM.GetString("properties.dataSize")) e.Value = param.DataSizeComment;
				else if (p == RM.GetString("properties.name")) e.Value = param.ParameterNameComment;
				else if (p == RM.GetString("properties.unitsString")) e.Value = param.UnitsStringComment;
				else if (p == RM.GetString("properties.helpString")) e.Value = param.HelpStringComment;
				else if (p == RM.GetString("properties.minimumValue")) e.Value = param.MinimumValueComment;
				else if (p == RM.GetString("properties.maximumValue")) e.Value = param.MaximumValueComment;
				else if (p == RM.GetString("properties.defaultValue")) e.Value = param.DefaultValueComment;
				else if (p == RM.GetString("properties.scalingMultiplier")) e.Value = param.ScalingMultiplierComment;
				else if (p == RM.GetString("properties.scalingDivider")) e.Value = param.ScalingDividerComment;
				else if (p == RM.GetString("properties.scalingBase")) e.Value = param.ScalingBaseComment;
				else if (p == RM.GetString("properties.scalingOffset")) e.Value = param.ScalingOffsetComment;
				else if (p == RM.GetString("properties.multiplierLink")) e.Value = param.MultiplierLinkComment;
				else if (p == RM.GetString("properties.divisorLink")) e.Value = param.DivisorLinkComment;
				else if (p == RM.GetString("properties.baseLink")) e.Value = param.BaseLinkComment;
				else if (p == RM.GetString("properties.offsetLink")) e.Value = param.OffsetLinkComment;
				else if (p == RM.GetString("properties.decimalPrecision")) e.Value = param.DecimalPrecisionComment;
			}

			public void OnSetValue(PropertySpecEventArgs e)
			{
				// The cast holds because AddParameters retyped every spec in this view to string.
				paramItem.DoSetComment(e.Property.Name, (string)e.Value);
			}
		}

		class Properties : CanPropertyBag, IAmAEnum
		{
			ProxiedParamItem paramItem;
			ProxiedParamNode param;
			CommentProperties commentProperties;

			public Properties(ProxiedParamItem paramItem)
			{
				this.paramItem = paramItem;
				this.param = paramItem.param;
				this.ShowToolbar = ShowPropertyToolbar.Sometimes;
				// Fills the list once at construction, against the shared property editor's
				// current settings.
				Refresh(CommonWindows.Instance.PropertyEditor);
			}

			public override void Refresh(IPropertyEditor propertyEditor)
			{
				base.Refresh(propertyEditor);
				// The list is cleared before refilling, so switching ShowComments swaps the value
				// set for the comment set instead of mixing them.
				Properties.Clear();

				if (propertyEditor.ShowComments)
				{
					commentProperties = new CommentProperties(paramItem);
					commentProperties.AddParameters(Properties);
				}
				else
				{
					// A null commentProperties is the flag that sends OnGetValue and OnSetValue
					// down the value path.
					commentProperties = null;
					ParamItem.Properties.AddParameters(Properties, typeof(string), false);
				}
			}

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				// In comment mode every read is answered by the comment helper, including names it
				// does not recognise.
				if (commentProperties != null)
				{
					commentProperties.OnGetValue(e);
					return;
				}

				// The value path covers number and enum as well as the commented fields; unknown
				// names fall through to the base class.
				string p = e.Property.Name;

				// return the property
				if (p == RM.GetString("properties.number")) e.Value = param.Number;
				else if (p == RM.GetString("properties.linkPathSize")) e.Value = param.LinkPathSize;
				else if (p == RM.GetString("properties.linkPath")) e.Value = param.LinkPath;
				else if (p == RM.GetString("properties.descriptor")) e.Value = param.Descriptor;
				else if (p == RM.GetString("properties.dataType")) e.Value = new Eds.DeviceNet.OptionalTypes.TypeData(param.DataType);
				else if (p == RM.GetString("properties.dataSize")) e.Value = param.DataSize;
				else if (p == RM.GetString("properties.name")) e.Value = param.ParameterName;
				else if (p == RM.GetString("properties.unitsString")) e.Value = param.UnitsString;
				else if (p == RM.GetString("properties.helpString")) e.Value = param.HelpString;
				else if (p == RM.GetString("properties.minimumValue")) e.Value = param.MinimumValue;
				else if (p == RM.GetString("properties.maximumValue")) e.Value = param.MaximumValue;
				else if (p == RM.GetString("properties.defaultValue")) e.Value = param.DefaultValue;
				else if (p == RM.GetString("properties.scalingMultiplier")) e.Value = param.ScalingMultiplier;
				else if (p == RM.GetString("properties.scalingDivider")) e.Value = param.ScalingDivider;
				else if (p == RM.GetString("properties.scalingBase")) e.Value = param.ScalingBase;
				else if (p == RM.GetString("properties.scalingOffset")) e.Value = param.ScalingOffset;
				else if (p == RM.GetString("properties.multiplierLink")) e.Value = param.MultiplierLink;
				else if (p == RM.GetString("properties.divisorLink")) e.Value = param.DivisorLink;
				else if (p == RM.GetString("properties.baseLink")) e.Value = param.BaseLink;
				else if (p == RM.GetString("properties.offsetLink")) e.Value = param.OffsetLink;
				else if (p == RM.GetString("properties.decimalPrecision")) e.Value = param.DecimalPrecision;
				else if (p == RM.GetString("properties.enum")) e.Value = param.EnumEntry.EnumsText;
				else base.OnGetValue(e);
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				if (commentProperties != null)
				{
					commentProperties.OnSetValue(e);
					return;
				}

				// The value is passed on as an object; SetPropertyCmd casts it per property: int
				// for number, TypeData for data type, and string for all others.
				paramItem.DoSetProperty(e.Property.Name, e.Value);
			}

			#region IAmAEnum Members

			/// <summary>
			/// These members let enum editing reach the node's enum entry, with bounds parsed from
			/// its minimum and maximum value strings.
			/// </summary>
			EnumEntry IAmAEnum.EnumEntry { get { return param.EnumEntry; } }
			int IAmAEnum.LowerBound { get { return EnumEntry.ParsePrefixInt(param.MinimumValue); } }
			int IAmAEnum.UpperBound { get { return EnumEntry.ParsePrefixInt(param.MaximumValue); } }

			#endregion
		}

		class SetPropertyCmd : Command.ICommand
		{
			ProxiedParamNode param;
			string property;
			object value;

			public SetPropertyCmd(ProxiedParamNode param, string property, object value)
			{
				this.param = param;
				this.property = property;
				this.value = value;
			}
			/// <summary>
			/// No undo state is kept, so the processor is told this command cannot be reversed.
			/// </summary>
			public bool Reversible { get { return false; } }
			public bool Undo() { return false; }
			public string Name 
			{ 
				get 
				{ 
					// A null value gets its own "invalid" message instead of being formatted,
					// because ToString would throw on it.
					if (value == null) return string.Format(RM.GetString("command.settingPropertyInvalid"), property);
					else return string.Format(RM.GetString("command.setPropertyTo"), property, value.ToString()); 
				} 
			}

			/// <summary>
			/// Returns true if some branch applied the value, and false if the name matches no
			/// known property.
			/// </summary>
			public bool Do()
			{
				if (property == RM.GetString("properties.number")) param.Number = (int)value;
				else if (property == RM.GetString("properties.linkPathSize")) param.LinkPathSize = (string)value;
				else if (property == RM.GetString("properties.linkPath")) param.LinkPath = (string)value;
				else if (property == RM.GetString("properties.descriptor")) param.Descriptor = (string)value;
				else if (property == RM.GetString("properties.dataType")) 
				{
					((Eds.DeviceNet.OptionalTypes.TypeData)value).SetParam(param);
					// After SetParam applies the wrapped type, the shared editor is refreshed so
					// the grid shows the node's current values.
					CommonWindows.Instance.PropertyEditor.Refresh();
				}
				else if (property == RM.GetString("properties.dataSize")) param.DataSize = (string)value;
				else if (property == RM.GetString("properties.name")) param.ParameterName = (string)value;
				else if (property == RM.GetString("properties.unitsString")) param.UnitsString = (string)value;
				else if (property == RM.GetString("properties.helpString")) param.HelpString = (string)value;
				else if (property == RM.GetString("properties.minimumValue")) param.MinimumValue = (string)value;
				else if (property == RM.GetString("properties.maximumValue")) param.MaximumValue = (string)value;
				else if (property == RM.GetString("properties.defaultValue")) param.DefaultValue = (string)value;
				else if (property == RM.GetString("properties.scalingMultiplier")) param.ScalingMultiplier = (string)value;
				else if (property == RM.GetString("properties.scalingDivider")) param.ScalingDivider = (string)value;
				else if (property == RM.GetString("properties.scalingBase")) param.ScalingBase = (string)value;
				else if (property == RM.GetString("properties.scalingOffset")) param.ScalingOffset = (string)value;
				else if (property == RM.GetString("properties.multiplierLink")) param.MultiplierLink = (string)value;
				else if (property == RM.GetString("properties.divisorLink")) param.DivisorLink = (string)value;
				else if (property == RM.GetString("properties.baseLink")) param.BaseLink = (string)value;
				else if (property == RM.GetString("properties.offsetLink")) param.OffsetLink = (string)value;
				else if (property == RM.GetString("properties.decimalPrecision")) param.DecimalPrecision = (string)value;
				else if (property == RM.GetString("properties.enum"))
				{
					// The enum text from the grid is lexed and parsed into an EnumEntry, whose
					// elements then replace those of the node's existing entry.
					EnumParser parser = new EnumParser(new EnumLexer(new StringReader((string)value)));
					EnumEntry entry = parser.enum_string();
					param.EnumEntry.SetElements(entry);
				}
				else
					return false;

				return true;
			}
		}

		/// <summary>
		/// Works like SetPropertyCmd but writes the comment string of the named field, and there is
		/// no number or enum case.
		/// </summary>
		class SetCommentCmd : Command.ICommand
		{
			ProxiedParamNode param;
			DnEds eds;
			string property;
			string comment;

			public SetCommentCmd(ProxiedParamNode param, DnEds eds, string property, string comment)
			{
				this.param = param;
				this.eds = eds;
				this.property = property;
				this.comment = comment;
			}

			public bool Reversible { get { return false; } }
			public bool Undo() { return false; }
			public string Name 
			{ 
				get { return string.Format(RM.GetString("command.setCommentOfPropertyTo"), property, comment); } 
			}

			public bool Do()
			{
				// The names must match the ones used by CommentProperties.OnGetValue, or a comment
				// that was set would not be read back.
				if (property == RM.GetString("properties.linkPathSize")) param.LinkPathSizeComment = comment;
				else if (property == RM.GetString("properties.linkPath")) param.LinkPathComment = comment;
				else if (property == RM.GetString("properties.descriptor")) param.DescriptorComment = comment;
				else if (property == RM.GetString("properties.dataType")) param.DataTypeComment = comment;
				else if (property == RM.GetString("properties.dataSize")) param.DataSizeComment = comment;
				else if (property == RM.GetString("properties.name")) param.ParameterNameComment = comment;
				else if (property == RM.GetString("properties.unitsString")) param.UnitsStringComment = comment;
				else if (property == RM.GetString("properties.helpString")) param.HelpStringComment = comment;
				else if (property == RM.GetString("properties.minimumValue")) param.MinimumValueComment = comment;
				else if (property == RM.GetString("properties.maximumValue")) param.MaximumValueComment = comment;
				else if (property == RM.GetString("properties.defaultValue")) param.DefaultValueComment = comment;
				else if (property == RM.GetString("properties.scalingMultiplier")) param.ScalingMultiplierComment = comment;
				else if (property == RM.GetString("properties.scalingDivider")) param.ScalingDividerComment = comment;
				else if (property == RM.GetString("properties.scalingBase")) param.ScalingBaseComment = comment;
				else if (property == RM.GetString("properties.scalingOffset")) param.ScalingOffsetComment = comment;
				else if (property == RM.GetString("properties.multiplierLink")) param.MultiplierLinkComment = comment;
				else if (property == RM.GetString("properties.divisorLink")) param.DivisorLinkComment = comment;
				else if (property == RM.GetString("properties.baseLink")) param.BaseLinkComment = comment;
				else if (property == RM.GetString("properties.offsetLink")) param.OffsetLinkComment = comment;
				else if (property == RM.GetString("properties.decimalPrecision")) param.DecimalPrecisionComment = comment;
				else
				{
					// An unrecognised property name leaves the node unchanged and reports failure.
					return false;
				}

				return true;
			}
		}

		class DeleteCmd : Command.ICommand
		{
			DnEds eds;
			ProxiedParamItem delParam;

			public DeleteCmd(DnEds e, ProxiedParamItem p)
			{
				eds = e;
				delParam = p;
			}
			public bool Reversible { get { return false; } }
			public bool Undo() { return false; }
			/// <summary>
			/// The label uses the item's current tree text, for example "5 - Speed".
			/// </summary>
			public string Name { get { return string.Format(RM.GetString("command.deleteProxiedParam"), delParam.Text); } }

			public bool Do()
			{
				// Success is decided by comparing the count before and after Remove. With 3 nodes,
				// removing a present one leaves 2 and Do returns true; if the node is absent, the
				// count stays at 3 and Do returns false.
				int n = eds.ParamsSection.ProxiedParamNodes.Count;
				eds.ParamsSection.ProxiedParamNodes.Remove(delParam.param);
				return eds.ParamsSection.ProxiedParamNodes.Count < n;
			}
		}


	}
}
