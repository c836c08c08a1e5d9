/*
 * Exposes one CAN command in a property grid, mapping each localized property name to a getter and
 * to a DoSet call on the command. A derived class must call Init to build the list: general
 * fields, COB-ID, CANopen base and node number, DeviceNet group, then DeviceNet message, source
 * and destination id entries. Those last three appear only when the group of the current COB-ID
 * supports them. Reading the Group property re-runs those three checks, so the grid gains or loses
 * entries as the COB-ID changes. SetColumnValue routes column edits into the same setter path.
 */
using System;
using System.Windows.Forms;

using ControlsBase;
using BraveNex;
using Command;
using DeviceNetProtocol;
using static DeviceNetProtocol.DeviceNetPackage;

namespace SysaTix.CANOpenTree
{
	public abstract class CommandPropertyBagBase : CanPropertyBag
	{
		private CANCommand canCommand = null;
		
		public CANCommand Command
		{
			get
			{
				return canCommand;
			}
		}

		public CommandPropertyBagBase(CANCommand canCommand)
		{
			this.canCommand = canCommand;
		}

		protected void Init()
		{
			Properties.Add(new PropertySpec(RM.GetString("properties.name"   ), typeof(string ), RM.GetString("properties.misc"), RM.GetString("properties.desc.canOpCmdName") ));
			Properties.Add(new PropertySpec(RM.GetString("properties.frameType"   ), typeof(CANCommand.CMDType), RM.GetString("properties.misc"), RM.GetString("properties.desc.commandType") ));
			Properties.Add(new PropertySpec(RM.GetString("properties.showInBusInfo"   ), typeof(bool), RM.GetString("properties.misc"), RM.GetString("properties.desc.showInBusInfo") ));

			Properties.Add(new PropertySpec(RM.GetString("properties.COBID"), typeof(string), RM.GetString("properties.group.COBID"),  RM.GetString("properties.desc.COBID") ));
			Properties.Add(new PropertySpec(RM.GetString("properties.BaseID"), typeof(string), RM.GetString("properties.CANopen"), RM.GetString("properties.desc.BaseID") ));
			PropertySpec nodeNoProp = new PropertySpec(RM.GetString("properties.NodeNo"), typeof(string), RM.GetString("properties.CANopen"), RM.GetString("properties.desc.NodeNo") );
			// The converter is given by assembly-qualified type name, so it is resolved from that
			// name rather than passed as an instance.
			nodeNoProp.ConverterTypeName = typeof(NodeNoTypeConverter).AssemblyQualifiedName;
			Properties.Add(nodeNoProp);
			
			PropertySpec groupProp = new PropertySpec(RM.GetString("properties.Group"), typeof(string), RM.GetString("properties.DeviceNet"), RM.GetString("properties.desc.group") );
			groupProp.Converter = GroupFactory.GetGroupConverter();
			Properties.Add(groupProp);
			AddMessageIdProperty();
			AddSourceIdProperty();
			AddDestinationIdProperty();
			Properties.Add(new PropertySpec(RM.GetString("properties.time"), typeof(string), RM.GetString("properties.cyclic"), RM.GetString("properties.desc.cyclictime") ));
		}

		/// <summary>
		/// Keeps the DeviceNet ID entry in step with the COB-ID. It adds the entry when missing and
		/// the COB-ID maps to a group, and drops it when present but no group is found. Otherwise
		/// it swaps in a converter built for the current COB-ID. The group name output is not used
		/// here.
		/// </summary>
		private void AddMessageIdProperty()
		{
			int DeviceNetCobID = this.Command.cobID.ID;
			int id_index = Properties.IndexOf(RM.GetString("properties.ID"));
			string Group;
			
			if(id_index == -1 && GroupFactory.GetGroupNo(DeviceNetCobID, out Group))
			{
				PropertySpec prop = new PropertySpec(RM.GetString("properties.ID"), typeof(string), RM.GetString("properties.DeviceNet"), RM.GetString("properties.desc.ID") );
				prop.Converter = GroupFactory.GetIdConverter(DeviceNetCobID);
				Properties.Add(prop);
			}else if(id_index != -1)
			{
				if(!GroupFactory.GetGroupNo(DeviceNetCobID, out Group))
					Properties.RemoveAt(id_index);
				else
					Properties[id_index].Converter = GroupFactory.GetIdConverter(DeviceNetCobID);
			}
		}
		/// <summary>
		/// Adds the destination entry only when the group implements a destination id, and removes
		/// an existing one when it no longer does. An entry that stays keeps its earlier converter.
		/// </summary>
		private void AddDestinationIdProperty()
		{
			int DeviceNetCobID = this.Command.cobID.ID;

			int dest_index = Properties.IndexOf(RM.GetString("properties.Dest"));

			if(dest_index != -1 && !GroupFactory.ImplementsDestinationId(DeviceNetCobID))
				Properties.RemoveAt(dest_index);
			else if(dest_index == -1 && GroupFactory.ImplementsDestinationId(DeviceNetCobID))
			{
					PropertySpec prop = new PropertySpec(RM.GetString("properties.Dest"), typeof(string), RM.GetString("properties.DeviceNet"), RM.GetString("properties.desc.dest") );
					prop.Converter = GroupFactory.GetDstIdConverter(Command.cobID.ID);
					Properties.Add(prop);		
			}
		}
		
		/// <summary>
		/// Same add-or-remove rule as the destination entry, applied to the source id.
		/// </summary>
		private void AddSourceIdProperty()
		{
			int DeviceNetCobID = this.Command.cobID.ID;
				
			int src_index = Properties.IndexOf(RM.GetString("properties.Src"));

			if(src_index != -1 && !GroupFactory.ImplementsSourceId(DeviceNetCobID))
				Properties.RemoveAt(src_index);
			else if(src_index == -1 && GroupFactory.ImplementsSourceId(DeviceNetCobID))
			{
					PropertySpec prop = new PropertySpec(RM.GetString("properties.Src"), typeof(string), RM.GetString("properties.DeviceNet"), RM.GetString("properties.desc.src") );
					prop.Converter = GroupFactory.GetSrcIdConverter(Command.cobID.ID);
					Properties.Add(prop);
			}
		}
		
		#region ItemPropertyGrid Interface Implementation

		/// <summary>
		/// Matches by localized display name, so these names must equal the ones used in Init; an
		/// unknown name leaves e.Value untouched.
		/// </summary>
		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			if(e.Property.Name == RM.GetString("properties.name"))
			{
				e.Value = Command.Name;
			}else if(e.Property.Name == RM.GetString("properties.frameType"))
			{
				e.Value = Command.Type;
			}else if(e.Property.Name == RM.GetString("properties.showInBusInfo"))
			{
				e.Value = Command.ShowInBusInfo;
			}else if(e.Property.Name == RM.GetString("properties.COBID"))
			{
				// Shown as uppercase hex without prefix, e.g. 0x181 appears as "181", and parsed
				// back as base 16 in OnSetValue.
				e.Value = Command.cobID.ID.ToString("X");
			}else if(e.Property.Name == RM.GetString("properties.BaseID"))
			{
				e.Value = Command.cobID.Base.ToString("X");
			}else if(e.Property.Name == RM.GetString("properties.NodeNo"))
			{
				// Automatic node numbers are formatted through a localized template that carries
				// the actual node value.
				if(Command.cobID.IsNodeAuto)
					e.Value = string.Format(RM.GetString("properties.AutoNode"), Command.cobID.Node);
				else
					e.Value = Command.cobID.Node.ToString();
			}else if(e.Property.Name == RM.GetString("properties.Group"))
			{
				string group;
				if(GroupFactory.GetGroupNo(Command.cobID.ID, out group))
					e.Value = group;
				else
					e.Value = RM.GetString("invalid");

					// Set the property grid to the new converter immediately
				AddMessageIdProperty();
				AddDestinationIdProperty();
				AddSourceIdProperty();
            }else if(e.Property.Name == RM.GetString("properties.ID"))
            {
				e.Value = GroupFactory.GetID(Command.cobID.ID);
            }else if(e.Property.Name == RM.GetString("properties.Src"))
            {
				e.Value = GroupFactory.GetSrcNode(Command.cobID.ID);
			}else if(e.Property.Name == RM.GetString("properties.Dest"))
			{
				e.Value = GroupFactory.GetDstNode(Command.cobID.ID);
			}else if(e.Property.Name == RM.GetString("properties.time"))
			{
				e.Value = System.Convert.ToString(Command.CycleTime);
			}
		}

		/// <summary>
		/// Converts the grid's value and hands it to the matching DoSet call on the command. Group,
		/// ID, Src and Dest edits each compute a whole new COB-ID from the current one and set
		/// that. A malformed number throws from Convert.ToInt32 before any command is issued.
		/// </summary>
		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			if(e.Property.Name == RM.GetString("properties.name"))
			{
				Command.DoSetNameCommand((string)(e.Value));
			}else if(e.Property.Name == RM.GetString("properties.frameType"))
			{
				Command.DoSetTypeCommand((CANCommand.CMDType)e.Value);
			}else if(e.Property.Name == RM.GetString("properties.showInBusInfo"))
			{
				Command.DoSetShowInBusInfoCommand((bool)e.Value);
			}else if(e.Property.Name == RM.GetString("properties.COBID"))
			{
				Command.DoSetCOBIDCommand(System.Convert.ToInt32((string)e.Value, 16));
			}else if(e.Property.Name == RM.GetString("properties.BaseID"))
			{
				Command.DoSetBaseIDCommand(System.Convert.ToInt32((string)e.Value, 16));
			}else if(e.Property.Name == RM.GetString("properties.NodeNo"))
			{
				// Choosing the Auto entry passes -1 to the command; any other text must parse as a
				// decimal integer.
				if((string)e.Value == RM.GetString("properties.Auto"))
					Command.DoSetNodeNrCommand(-1);
				else
					Command.DoSetNodeNrCommand(System.Convert.ToInt32((string)e.Value));
			}else if(e.Property.Name == RM.GetString("properties.Group"))
			{
				Command.DoSetCOBIDCommand(GroupFactory.SetGroupNo(Command.cobID.ID, (string)e.Value));
            }else if(e.Property.Name == RM.GetString("properties.ID"))
            {
				Command.DoSetCOBIDCommand(GroupFactory.SetID(Command.cobID.ID, (string)e.Value));
            }else if(e.Property.Name == RM.GetString("properties.Src"))
            {
				Command.DoSetCOBIDCommand(GroupFactory.SetSrcNode(Command.cobID.ID, System.Convert.ToInt32((string)e.Value)));
			}else if(e.Property.Name == RM.GetString("properties.Dest"))
			{
				Command.DoSetCOBIDCommand(GroupFactory.SetDstNode(Command.cobID.ID, System.Convert.ToInt32((string)e.Value)));
			}else if(e.Property.Name == RM.GetString("properties.time"))
			{
				Command.DoSetCycleTimeCommand(System.Convert.ToInt32((string)e.Value));
			}
		}

		/// <summary>
		/// Column 0 edits the name and column 1 the COB-ID as hex text; other columns are ignored.
		/// </summary>
		public override void SetColumnValue(int column, string text)
		{
			switch(column)
			{
				case 0:
					OnSetValue(new PropertySpecEventArgs(new PropertySpec(RM.GetString("properties.name"), typeof(string)), text));
					break;
				case 1:
					OnSetValue(new PropertySpecEventArgs(new PropertySpec(RM.GetString("properties.COBID"), typeof(string)), text));
					break;
			}
		}

		#endregion
		
		/// <summary>
		/// Offers node numbers in the range 0 to 127, with the localized Auto text as an extra
		/// leading entry.
		/// </summary>
		public class NodeNoTypeConverter : NodeNumberTypeConverter
		{
			public NodeNoTypeConverter()
			: base(0, 127)
			{
				base.Preceeding = new string[]{RM.GetString("properties.Auto")};
			}
		}
	}
}
