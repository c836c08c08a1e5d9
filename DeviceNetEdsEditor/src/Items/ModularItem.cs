/*
 * Shows a ModularSection of a DeviceNet EDS in the property grid and ties its rule to a parameter
 * whose enumeration names the slots; the file also holds drop-down type editors for bit-field and
 * list values. ModularItem looks up the rule parameter and its enum in the ParamsSection. Its
 * Properties bag adds or removes a slot-names row to match, checks the slot count against the
 * parameter's range and edits the enum text. Every Property read stores the new bag in the static
 * Instance, which SetPropertyCmd uses after a rule or slot-name change. CheckedListTypeEditor maps
 * a 16-bit value to check boxes, and ListBoxTypeEditor picks a value from a list supplied by
 * subclasses.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ControlsBase;
using static DeviceNetEdsEditor.EdsTree;
using Eds.DeviceNet;
using Command;
using BraveNex;

namespace DeviceNetEdsEditor.Items
{
	class ModularItem : Item, IHaveProperties
	{
	#region components
		ICommandProcessor cp;
		ModularSection modularSection;
		ParamsSection paramsSection;
		/// <summary>
		/// Cached result of the last FindRuleParam; null when no rule is set or the named parameter
		/// was not found.
		/// </summary>
		ParamNode RuleParam = null;
		EnumEntry RuleEnum = null;
	#endregion
		/// <summary>
		/// Last bag handed out by Property; commands act on it, so Property must have been read
		/// before a rule or slot-names edit runs.
		/// </summary>
		static Properties Instance;

		public ModularItem(ICommandProcessor cp, string name, ModularSection modularSection, ParamsSection paramsSection)
			: base(name)
		{
			this.cp = cp;
			this.modularSection = modularSection;
			this.paramsSection = paramsSection;
		}

	#region accessors
		public CanPropertyBag Property
		{
			get { return Instance = new Properties(this); }
		}
	#endregion

		/// <summary>
		/// Returns true whenever Rule is non-empty, even if FindParam finds no parameter; in that
		/// case RuleParam is null and FindRuleEnum clears RuleEnum.
		/// </summary>
		bool FindRuleParam()
		{
			if (modularSection.Rule.Length > 0)
			{
				RuleParam = paramsSection.FindParam(modularSection.Rule);
				FindRuleEnum();
				return true;
			}
			RuleEnum = null;
			RuleParam = null;
			return false;
		}

		bool FindRuleEnum()
		{
			if (RuleParam == null)
			{
				RuleEnum = null;
				return false;
			}
			// RuleEnum is set to the parameter's enum, or to null when FindEnum finds none.
			return (RuleEnum = paramsSection.FindEnum(RuleParam)) != null;
		}

		public void SetSlotNames(string enums)
		{
			if (RuleEnum == null)
				return;
			// Parses the edited text with EnumLexer and EnumParser and replaces the rule enum's
			// elements; without a rule enum the text is ignored.
			EnumEntry node = new EnumParser(new EnumLexer(new System.IO.StringReader(enums))).enum_string();
			RuleEnum.SetElements(node);
		}


		public void DoSetProperty(string property, object value)
		{
			cp.Do(new SetPropertyCmd(modularSection, property, value));
		}
		
		class Properties : CanPropertyBag, IAmAEnum
		{
			ModularItem modularItem;
			ModularSection modularSection;

			public Properties(ModularItem modularItem)
			{
				this.modularItem = modularItem;
				modularSection = modularItem.modularSection;
				// Slots and Rule rows appear only when the section's slots are valid; the Comment
				// row is always shown.
				if (modularSection.SlotsValid)
				{
					this.Properties.Add(new PropertySpec(RM.GetString("properties.slots"), typeof(UInt16), RM.GetString("properties.misc"), RM.GetString("properties.desc.slots")));
					this.Properties.Add(new PropertySpec(RM.GetString("properties.rule"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.rule")));
				}
				this.Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"),
					RM.GetString("properties.desc.comment3"),
					null, typeof(CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
				// Non-verbose, so building the bag never pops up the slot-count message.
				RefreshRule(false);
			}

			/// <summary>
			/// Resolved once when the class is first used; the same label names the row and is
			/// matched in OnGetValue and SetPropertyCmd.Do.
			/// </summary>
			internal static readonly string slotNames = RM.GetString("properties.slotNames");

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				// Comment is stored with \n and shown with \r\n; slot names come from the rule
				// enum's text, or are empty when there is no enum.
				string p = e.Property.Name;
				if (p == RM.GetString("properties.slots"))
					e.Value = modularSection.Slots;
				else if (p == RM.GetString("properties.rule"))
					e.Value = modularSection.Rule;
				else if (p == RM.GetString("properties.width"))
					e.Value = modularSection.Width;
				else if (p == RM.GetString("properties.comment"))
					e.Value = modularSection.Comment.Replace("\n", "\r\n");
				else if (p == slotNames)
					e.Value = (modularItem.RuleEnum!=null)?modularItem.RuleEnum.EnumsText:string.Empty;
				else
					base.OnGetValue(e);
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				modularItem.DoSetProperty(e.Property.Name, e.Value);
			}

			void InsertSlotRule()
			{
				// Checks first so repeated refreshes never add the slot-names row twice.
				int index = this.Properties.IndexOf(slotNames);
				if (index == -1)
					this.Properties.Add(new PropertySpec(slotNames, typeof(string), RM.GetString("properties.slots"), RM.GetString("properties.desc.rule"), null, typeof(EnumTypeEditor), ""));
			}

			void RemoveSlotRule()
			{
				int index = this.Properties.IndexOf(slotNames);
				if (index == -1)
					return;
				this.Properties.RemoveAt(index);
			}

			/// <summary>
			/// Re-finds the rule parameter and shows the slot-names row only when Rule is set. With
			/// verbose it runs the slot-count check, which may show a message box; the property
			/// editor is then redrawn to pick up the row change.
			/// </summary>
			public void RefreshRule(bool verbose)
			{
				if (modularItem.FindRuleParam())
					InsertSlotRule();
				else
					RemoveSlotRule();
				if (verbose)
					CheckSlotNumberOfRuleParam();
				CommonWindows.Instance.PropertyEditor.Refresh();
			}

			public void SetSlotNames(string enums)
			{
				modularItem.SetSlotNames(enums);
			}

			/// <returns>-1 if not a valid enum and no check possible, else number of slots based on rule parameter</returns>
			int CheckSlotNumberOfRuleParam()
			{
				// no rule parameter yet, no check possible
				if (modularItem.RuleParam == null) return -1;
				// Expects the parameter's range to hold exactly one value per slot: Slots 4 with
				// range 1..4 gives 4-1 = 3 = Slots-1 and returns 4, while range 1..6 gives 5,
				// shows the message and returns 6.
				int slots = modularItem.modularSection.Slots;
				int lowerBound;
				int upperBound;
				// Any exception while reading the bounds ends the check with -1.
				try {
					lowerBound = ((IAmAEnum)this).LowerBound;
					upperBound = ((IAmAEnum)this).UpperBound;
				}
				catch {	return -1; }
				if (upperBound - lowerBound != slots - 1)
				{
					string message = String.Format(RM.GetString("CheckSlotNumberInfo"), slots, lowerBound, upperBound);
					MessageBox.Show(RM.GetString("mb.CheckSlotNumberInfo") + message);
					return upperBound - lowerBound + 1;
				}
				return slots;
			}
			/// <summary>
			/// Null unless both the rule parameter and its enum were found; each read also runs the
			/// slot-count check, so the message can appear whenever an editor asks for the enum.
			/// </summary>
			EnumEntry IAmAEnum.EnumEntry
			{
				get
				{
					if (modularItem.RuleEnum == null || modularItem.RuleParam == null)
						return null;
					CheckSlotNumberOfRuleParam();
					return modularItem.RuleParam.EnumEntry;
				}
			}

			int IAmAEnum.LowerBound
			{
				get
				{
					// Bounds come from the rule parameter's minimum and maximum text through
					// EnumEntry.ParsePrefixInt, and are 0 without a parameter.
					return modularItem.RuleParam == null ? 0 : EnumEntry.ParsePrefixInt(modularItem.RuleParam.MinimumValue);
				}
			}

			int IAmAEnum.UpperBound
			{
				get
				{
					return modularItem.RuleParam == null ? 0 : EnumEntry.ParsePrefixInt(modularItem.RuleParam.MaximumValue);
				}
			}
		}

		/// <summary>
		/// Keeps no previous value, so it is not reversible and Undo returns false.
		/// </summary>
		class SetPropertyCmd : ICommand
		{
			ModularSection modularSection;
			string property;
			object value;

			public SetPropertyCmd(ModularSection modularSection, string property, object value)
			{
				this.modularSection = modularSection;
				this.property = property;
				this.value = value;
			}

			public bool Reversible
			{
				get { return false; }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get { return string.Format(RM.GetString("command.setPropertyTo"), property, value); }
			}

			public bool Do()
			{
				// Comment text is stored with \n, turning the grid's \r\n back. Slots and Width
				// are cast to UInt16, matching the Slots row type.
				string p = property;
				// A Rule change refreshes the slot-names row verbosely through Instance, and
				// slot-name text goes to the rule enum instead of the section.
				if (p == RM.GetString("properties.slots"))
					modularSection.Slots = (UInt16)value;
				else if (p == RM.GetString("properties.rule"))
				{
					modularSection.Rule = (string)value;
					Instance.RefreshRule(true);
				}
				else if (p == RM.GetString("properties.width"))
					modularSection.Width = (UInt16)value;
				else if (p == RM.GetString("properties.comment"))
					modularSection.Comment = ((string)value).Replace("\r\n", "\n");
				else if (p == ModularItem.Properties.slotNames)
					Instance.SetSlotNames((string)value);
				else
					return false;
				return true;
			}
		}
	}

	#region EditorTypeConvertors
	/// <summary>
	/// UITypeEditor that allows the selection of single bits of a value
	/// in a drop-down list of check boxes.
	/// </summary>
	internal class CheckedListTypeEditor : System.Drawing.Design.UITypeEditor
	{
		/// <summary>
		/// Kept in a field so ValueChanged can close the drop-down.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Without a context instance, a provider or an editor service, the value is returned
			// unchanged.
			if (context != null && context.Instance != null && provider != null)
			{
				edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (edSvc != null)
				{
					// Any exception during the edit is swallowed; value is reassigned only at the
					// end, so the passed-in value is returned.
					try
					{
						CheckedListBox list = new CheckedListBox();
						list.BorderStyle = BorderStyle.None;
						CheckedListBox.ObjectCollection items = list.Items;
						object[] names = GetNames();
						items.AddRange(names);
						list.CheckOnClick = true;
						list.Height = (int)(list.PreferredHeight * 1.4);
						UInt16 val;
						int basis;
						// A string keeps its number base: it is parsed with GetNumValue, and the
						// result is written back with NumValueToString in the base GetNumBase
						// found. Other values are cast to UInt16 and use base 10.
						if (value is String)
						{
							val = (UInt16)Eds.DeviceNet.Reader.MyAST.GetNumValue((string)value);
							basis = Eds.DeviceNet.Reader.MyAST.GetNumBase((string)value);
						}
						else
						{
							val = (UInt16)value;
							basis = 10;
						}
						// Bit i of the value checks item i, e.g. 5 checks items 0 and 2; a
						// BitArray from one int holds 32 bits, enough for the 16 names.
						BitArray checks = new BitArray(new int[] { val });
						for (int i = 0; i < list.Items.Count; i++)
							list.SetItemChecked(i, checks[i]);

						edSvc.DropDownControl(list);
						// Rebuilt from the boxes: also checking item 1 turns 5 into 7, which is
						// returned as a string in the original base or as a UInt16.
						ulong newval = 0;
						for (int i = 0; i < list.Items.Count; i++)
						{
							if (list.GetItemChecked(i))
								newval |= 1ul << i;
						}
						if (value is String)
							value = Eds.DeviceNet.Reader.MyAST.NumValueToString((int)newval, basis);
						else
							value = (UInt16)newval;
					}
					catch (Exception) { }
				}
			}

			return value;
		}

		/// <summary>
		/// Sixteen labels, one per bit of a UInt16; only bits 0 to 3 have names, and the others
		/// show as reserved.
		/// </summary>
		protected virtual string[] GetNames()
		{
			return new string[] { 
					RM.GetString("properties.supportsParameterInstances"), 
					RM.GetString("properties.supportsFullAttributes"), 
					RM.GetString("properties.mustDoNonVolatileStorageSaveCommand"), 
					RM.GetString("properties.paramsAreStoredInNonVolatileStorage"),
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved"), 
					RM.GetString("propname.reserved")
				};
		}

		//indicates whether the UITypeEditor provides a form-based (modal) dialog, drop down dialog, 
		//or no UI dialog.
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance != null)
			{
				return UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}

		private void ValueChanged(Object sender, EventArgs e)
		{
			if (edSvc != null)
			{
				edSvc.CloseDropDown();
			}
		}
	}

	/// <summary>
	/// Checked-list editor for a descriptor stored as binary digits without prefix, e.g. "101".
	/// </summary>
	internal class BinaryCheckedListTypeEditor : CheckedListTypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Adds a "0b" prefix so the base editor parses the bare digits as a prefixed number,
			// then strips it from a string result that still starts with "0b"; a null value
			// becomes "0b".
			object ret = base.EditValue(context, provider, "0b" + value?.ToString());
			if (ret is string && ((string)ret).StartsWith("0b"))
				return ((string)ret).Substring(2);
			return ret;
		}
	}

	/// <summary>
	/// UITypeEditor that allows the selection of a value from a drop-down list.
	/// </summary>
	public class ListBoxTypeEditor : System.Drawing.Design.UITypeEditor
	{
		private IWindowsFormsEditorService edSvc = null;
		private ListBox list;

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && context.Instance != null && provider != null)
			{
				// The editor service is fetched on each call; list is a field so list_Click can
				// reach it.
				edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (edSvc != null)
				{
					list = new ListBox();
					list.BorderStyle = BorderStyle.None;
					// A click closes the list's parent form, so one click both selects an item and
					// ends the drop-down.
					list.Click +=new EventHandler(list_Click);
					ListBox.ObjectCollection items = list.Items;
					object[] names = GetNames();
					items.AddRange(names);

					edSvc.DropDownControl(list);
					// With nothing selected the original value is returned.
					if (list.SelectedItem != null)
					{
						string item = (string)list.SelectedItem;
						// For a ushort value only the first two characters are parsed, e.g. "12 -
						// Slot" gives 12 and "5 - Slot" gives "5 ", which ushort.Parse accepts
						// despite the trailing space. Any other value becomes the item text.
						if (value is ushort)
						{
							if (item.Length > 1)
								item = item.Substring(0, 2);
							return ushort.Parse(item);
						}
                        value = item;
					}
				}
			}

			return value;
		}

		//indicates whether the UITypeEditor provides a form-based (modal) dialog, drop down dialog, 
		//or no UI dialog.
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance != null)
			{
				return UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}

		private void list_Click(object sender, EventArgs e)
		{
			((Form)list.Parent).Close();
		}

		/// <summary>
		/// Returns null here; subclasses supply the list entries.
		/// </summary>
		protected virtual string[] GetNames()
		{
			return null;
		}
	}
	#endregion
}
