/*
 * Shows a parameter class in the property grid and turns each edit into a command. A fresh
 * Properties bag lists four rows under localized names. Reads match the row name against those
 * names and return the current field, while writes pass the name and value to DoSetProperty. That
 * wraps them in a SetPropertyCmd run by the command processor, whose Do matches the same names and
 * assigns the field. Comments are shown with "\r\n" line breaks and stored with "\n".
 */
using System;
using BraveNex;
using ControlsBase;
using Command;
using static DeviceNetEdsEditor.EdsTree;
using Eds.DeviceNet;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// Tree item for a parameter class. Edits go through the command processor.
	/// </summary>
	internal class ParamClassItem : Item, IHaveProperties
	{
		/// <summary>
		/// Every edit is sent through this processor rather than written to paramClass directly.
		/// </summary>
		ICommandProcessor cp;
		ParamClass paramClass;

		public ParamClassItem(ICommandProcessor cp, ParamClass paramClass) : base("ParamClass")
		{
			this.cp = cp;
			this.paramClass = paramClass;
		}

		#region IHaveProperties Members

		/// <summary>
		/// A fresh bag is built on each read. It has no comment mode, unlike DeviceItem.
		/// </summary>
		public CanPropertyBag Property { get { return new Properties(this); } }

		#endregion

		public void DoSetProperty(string property, object value)
		{
			cp.Do(new SetPropertyCmd(paramClass, property, value));
		}

		private class Properties : CanPropertyBag
		{
			ParamClassItem paramClassItem;
			ParamClass paramClass;

			public ParamClass ParamClass { get { return paramClass; } }

			public Properties(ParamClassItem paramClassItem)
			{
				this.paramClassItem = paramClassItem;
				paramClass = paramClassItem.paramClass;

				// Row names double as keys: OnGetValue and SetPropertyCmd.Do compare against the
				// same resource strings, so each name must stay identical in all three places.
				Properties.Add(new PropertySpec(RM.GetString("properties.maxInst"), typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.maxInst")));
				// The descriptor is edited through a checked-list editor but stored as a plain
				// string.
				Properties.Add(new PropertySpec(RM.GetString("properties.descriptor"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.descriptor3"), null, typeof(BinaryCheckedListTypeEditor), null));
				// Typed as ushort so the grid hands Do a boxed UInt16, which the unboxing cast
				// there requires.
				Properties.Add(new PropertySpec(RM.GetString("properties.cfgAssembly"), typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.cfgAssembly")));
				Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.comment5"), null, typeof(CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
			}

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				string prop = e.Property.Name;
				// A name matching none of the four rows falls through to the base handler.
				if (prop == RM.GetString("properties.maxInst"))
					e.Value = paramClass.MaxInst;
				else if (prop == RM.GetString("properties.descriptor"))
					e.Value = paramClass.Descriptor;
				else if (prop == RM.GetString("properties.cfgAssembly"))
					e.Value = paramClass.CfgAssembly;
				else if (prop == RM.GetString("properties.comment"))
					e.Value = (paramClass as AstHandle).Comment.Replace("\n", "\r\n");
				else
					base.OnGetValue (e);
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				// There is no comment mode here, so every edit becomes a value command.
				paramClassItem.DoSetProperty(e.Property.Name, e.Value);
			}
		}

		/// <summary>
		/// Applies one named value to the parameter class. The command cannot be undone.
		/// </summary>
		private class SetPropertyCmd : ICommand
		{
			ParamClass paramClass;
			string property;
			object value;

			public SetPropertyCmd(ParamClass paramClass, string property, object value)
			{
				this.paramClass = paramClass;
				this.property = property;
				this.value = value;
			}

			#region ICommand Members

			/// <summary>
			/// Undo does nothing and returns false, so this command offers no way back.
			/// </summary>
			public bool Reversible { get { return false; } }

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				// The display name fills the resource format with the row name and the new value.
				get { return String.Format(RM.GetString("command.setPropertyTo"), property, value); }
			}

			public bool Do()
			{
				string prop = property;
				// A name matching none of the rows leaves the class unchanged and returns false,
				// marking the command as not applied.
				if (prop == RM.GetString("properties.maxInst"))
					paramClass.MaxInst = (UInt16)value;
				else if (prop == RM.GetString("properties.descriptor"))
					paramClass.Descriptor = (string)value;
				else if (prop == RM.GetString("properties.cfgAssembly"))
					paramClass.CfgAssembly = (UInt16)value;
				else if (prop == RM.GetString("properties.comment"))
					(paramClass as AstHandle).Comment = ((string)value).Replace("\r\n", "\n");
				else
					return false;

				return true;
			}

			#endregion
		}
	}
}
