/*
 * Represents one input or output I/O connection entry of a DeviceNet EDS as a tree node with
 * editable properties. The node keeps its text in step with the entry by listening to the entry's
 * Modified event from construction until Remove. Its Properties bag reads entry fields directly,
 * while writes go through the shared command processor as SetPropertyCmd objects. DoDelete takes
 * the entry out of the input or output list of the given EDS, according to the node's direction.
 */
using System;
using System.ComponentModel;
using ControlsBase;
using static DeviceNetEdsEditor.EdsTree;
using Command;
using Eds.DeviceNet;

namespace DeviceNetEdsEditor.Items
{
	class IoConItem : Item, IHaveProperties, IRemoveable
	{
	#region Components
		ICommandProcessor cp;
		ConnectionEntry entry;
		DnEds eds;
		bool input;
	#endregion
		public IoConItem(bool input, ICommandProcessor cp, ConnectionEntry entry, DnEds eds)
			: base(string.Empty)
		{
			this.input = input;
			this.cp = cp;
			this.entry = entry;
			this.eds = eds;
			// Inputs and outputs get different tree images.
			ImageIndex = input ? 18 : 17;
			UpdateItemText();
			// This subscription must be undone in Remove; otherwise the entry keeps referring to
			// the node and keeps updating its text.
			entry.Modified += new ConnectionEntry.ModifiedDelegate(entry_Modified);
		}

		public override void Remove()
		{
			// A new delegate with the same target and method compares equal, so this detaches the
			// handler added in the constructor.
			entry.Modified -= new ConnectionEntry.ModifiedDelegate(entry_Modified);
			base.Remove();
		}

		void entry_Modified(object sender, ConnectionEntry.ModifiedArgs args)
		{
			UpdateItemText();
		}

		void UpdateItemText()
		{
			// E.g. Number 3 and Name "Poll" give "3 - Poll".
			Text = entry.Number.ToString() + " - " + entry.Name;
		}

	#region accessors
		public bool IsInput
		{
			get { return input; }
		}

		public ConnectionEntry Connection
		{
			get { return entry; }
		}
	#endregion

	#region IHaveProperties Members
		public CanPropertyBag Property
		{
			get { return new Properties(this, eds); }
		}
	#endregion

		#region used when deleting the IO connection from the tree
		public void DoDelete(DnEds eds, object value)
		{
			// Removes from the list chosen by IsInput on the eds passed in, not on the one stored
			// in the item.
			if (IsInput)
				eds.IoInfoSection.Input.Remove(entry);
			else
				eds.IoInfoSection.Output.Remove(entry);
		}
		#endregion

		class Properties : CanPropertyBag
		{
			DnEds eds;
			IoConItem conInfo;

			public Properties(IoConItem ci, DnEds eds)
			{
				conInfo = ci;
				this.eds = eds;
				// Number is typed UInt32 so the grid converts the input; SetPropertyCmd.Do casts
				// it back to UInt32, while every other row is cast to string.
				Properties.Add(new PropertySpec(RM.GetString("properties.number"), typeof(UInt32), RM.GetString("properties.misc"), RM.GetString("properties.desc.number2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.size"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.size2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.bits"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.bits")));
				// Mask uses DescriptorTypeEditor with a plain StringConverter, so its text is
				// edited in that editor but stored as a string.
				Properties.Add(new PropertySpec(RM.GetString("properties.mask"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.mask"), null, typeof(DescriptorTypeEditor), typeof(System.ComponentModel.StringConverter)));
				Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.name2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.length"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.length")));
				Properties.Add(new PropertySpec(RM.GetString("properties.path"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.path3")));
				Properties.Add(new PropertySpec(RM.GetString("properties.help"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.help")));
			}

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				// Labels that match no row fall back to the base bag's handling.
				string p = e.Property.Name;
				if (p == RM.GetString("properties.number"))
					e.Value = conInfo.entry.Number;
				else if (p == RM.GetString("properties.size"))
					e.Value = conInfo.entry.Size;
				else if (p == RM.GetString("properties.bits"))
					e.Value = conInfo.entry.Bits;
				else if (p == RM.GetString("properties.mask"))
					e.Value = conInfo.entry.Mask;
				else if (p == RM.GetString("properties.name"))
					e.Value = conInfo.entry.Name;
				else if (p == RM.GetString("properties.length"))
					e.Value = conInfo.entry.Length;
				else if (p == RM.GetString("properties.path"))
					e.Value = conInfo.entry.Path;
				else if (p == RM.GetString("properties.help"))
					e.Value = conInfo.entry.Help;
				else
					base.OnGetValue(e);
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				DoSetProperty(e.Property.Name, e.Value);
			}

			/// <summary>
			/// Wraps the edit as a command so it runs through the item's command processor.
			/// </summary>
			public void DoSetProperty(string property, object value)
			{
				conInfo.cp.Do(new SetPropertyCmd(conInfo, property, value));
			}

			/// <summary>
			/// Keeps no previous value, so it is not reversible and Undo returns false.
			/// </summary>
			class SetPropertyCmd : ICommand
			{
				IoConItem conInfo;
				string property;
				object value;

				public SetPropertyCmd(IoConItem conInfo, string property, object value)
				{
					this.conInfo = conInfo;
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
					// Returns false and changes nothing when the label matches no row.
					string p = property;
					if (p == RM.GetString("properties.number"))
						conInfo.entry.Number = (UInt32)value;
					else if (p == RM.GetString("properties.size"))
						conInfo.entry.Size = (string)value;
					else if (p == RM.GetString("properties.bits"))
						conInfo.entry.Bits = (string)value;
					else if (p == RM.GetString("properties.mask"))
						conInfo.entry.Mask = (string)value;
					else if (p == RM.GetString("properties.name"))
						conInfo.entry.Name = (string)value;
					else if (p == RM.GetString("properties.length"))
						conInfo.entry.Length = (string)value;
					else if (p == RM.GetString("properties.path"))
						conInfo.entry.Path = (string)value;
					else if (p == RM.GetString("properties.help"))
						conInfo.entry.Help = (string)value;
					else
						return false;
					return true;
				}
			}
		}
	}
}
