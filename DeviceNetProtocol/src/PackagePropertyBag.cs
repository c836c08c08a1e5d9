/*
 * Presents a decoded DeviceNet package as read-only string properties for a property grid. The
 * constructor registers general entries, one category per layer of the SubProtocol chain numbered
 * from 1, and the package's own fields. OnGetValue then finds an entry by category and name and
 * formats it, optionally as bits read from the CAN data through the field mask shifted by the
 * layer's bit offset.
 */
using System;
using System.ComponentModel;
using CommBase;
using CommBase.Protocol;
using ControlsBase;
using ApplicationSettings;
using CanComm;

namespace DeviceNetProtocol
{
	public class PackagePropertyBag : CanPropertyBag
	{
		IDeviceNetPackage package;
		/// <summary>
		/// Names like "2. name" keep layers in chain order and tell apart two layers with the same
		/// name. OnGetValue rebuilds the same strings to match them.
		/// </summary>
		private string ProtocolName(int number, string name)
		{
			return string.Format("{0}. {1}", number, name);
		}
		public PackagePropertyBag(IDeviceNetPackage package) : base()
		{
			this.package = package;

			// A value of -1 means the package lacks that item, so no entry is added.
			if (package.Group != -1) {
				PropertySpec ps = new PropertySpec(RM.GetString("properties.group"), typeof(string),RM.GetString("properties.general"),RM.GetString("properties.desc.group"));
				ps.ReadOnly = true;
				Properties.Add(ps);
			}
			if (package.ID != -1) {
				PropertySpec ps = new PropertySpec(RM.GetString("properties.id"), typeof(string),RM.GetString("properties.general"),string.Empty);
				ps.ReadOnly = true;
				Properties.Add(ps);
			}
			if (package.Node != -1) {
				PropertySpec ps = new PropertySpec(RM.GetString("properties.srcNode"), typeof(string),RM.GetString("properties.general"),RM.GetString("properties.desc.srcNode"));
				ps.ReadOnly = true;
				Properties.Add(ps);
			}
			if (package.DstNode != -1) {
				PropertySpec ps = new PropertySpec(RM.GetString("properties.dstNode"), typeof(string),RM.GetString("properties.general"),RM.GetString("properties.desc.srcNode"));
				ps.ReadOnly = true;
				Properties.Add(ps);
			}
			{
				PropertySpec ps = new PropertySpec(RM.GetString("properties.description"), typeof(string),RM.GetString("properties.general"),RM.GetString("properties.desc.description"));
				ps.ReadOnly = true;
				Properties.Add(ps);
			}
			ISubProtocol sub = package.SubProtocol;
			int number = 1;
			// number must advance exactly as in OnGetValue, or the categories will not match.
			while (sub != null) {
				IField[] fields = sub.GetFields();
				if (fields != null) {
					foreach (IField field in fields) {
						PropertySpec ps = new PropertySpec(field.Name, typeof(string),ProtocolName(number,sub.Name),field.Description);
						ps.ReadOnly = true;
						Properties.Add(ps);
					}
				}
				sub = sub.SubProtocol;
				number ++;
			}
			IField[] protocolFields = package.GetFields();
			if (protocolFields != null) {
				foreach (IField field in protocolFields) {
					PropertySpec ps = new PropertySpec(field.Name, typeof(string),RM.GetString("properties.fields"),field.Description);
					ps.ReadOnly = true;
					Properties.Add(ps);
				}
			}
		}
		/// <summary>
		/// In bit mode each byte is printed most significant bit first, and bit j of byte i maps to
		/// mask bit (7-i)*8+j, so byte 0 is the top byte of the 64-bit mask. With a shifted mask of
		/// 0x0F00000000000000 and data[0] = 0x05, byte 0 prints as "....0101".
		/// </summary>
		private string FormatField(Byte [] data, IField field, int bitmaskOffset)
		{
			if (Settings.Instance.ShowBits) {
				string bits = string.Empty;
				for (int i=0 ; i<data.Length ; i++) {
					for (int j=7 ; j>=0 ; j--) {
						ulong mask = ((ulong)1)<<((7-i)*8+j);
						if ((field.Bits.Mask>>bitmaskOffset & mask) == 0) {
							bits += ".";
						} else {
							bits += ((data[i] & 1<<j) == 0 ? "0" : "1");
						}
					}
					bits += " ";
				}
				return bits + " (" + field.Value + ")";
			} else return field.Value;
		}
		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			string name = e.Property.Name;
			ISubProtocol sub = package.SubProtocol;
			int number = 1;
			while (sub != null) {
				if (e.Property.Category != ProtocolName(number,sub.Name)) {
					sub = sub.SubProtocol;
					number++;
					continue;
				}
				foreach (IField field in sub.GetFields()) {
					if (field.Name == name) {
						// Field masks are shifted by the first bit of this layer's ProtocolBitmask
						// before they are compared with the data bits.
						e.Value = FormatField(package.CommPackage.Data,field,Bitmask.FirstBit(sub.ProtocolBitmask));
						return;
					}
				}
				sub = sub.SubProtocol;
				number ++;
			}

			if (e.Property.Category == RM.GetString("properties.fields")) {
				foreach (IField field in package.GetFields()) {
					if (field.Name == name) {
						// find data offset
						ISubProtocol data_sub = package.SubProtocol;
						// The package's own fields are offset by the first bit of the last layer's
						// DataBitmask, or by 0 when there is no sub-protocol.
						while (data_sub != null && data_sub.SubProtocol != null) {
							data_sub = data_sub.SubProtocol;
						}
						int data_offset = 0;
						if (data_sub != null) data_offset = Bitmask.FirstBit(data_sub.DataBitmask);
						e.Value = FormatField(package.CommPackage.Data,field,data_offset);
						return;
					}
				}
			} else if (name == RM.GetString("properties.group")) {
				e.Value = package.Group.ToString();
			} else if (name == RM.GetString("properties.id")) {
				// The ID is shown in hex, with IDText appended after a comma when it is non-empty.
				if (package.IDText.Length == 0) e.Value = string.Format("{0:X}",package.ID);
				else e.Value = string.Format("{0:X}, {1}",package.ID,package.IDText);
			} else if (name == RM.GetString("properties.srcNode")) {
				e.Value = package.Node.ToString("X");
			} if (name == RM.GetString("properties.dstNode")) {
				e.Value = package.DstNode.ToString("X");
			} else if (name == RM.GetString("properties.name")) {
				e.Value = package.Object;
			} else if (name == RM.GetString("properties.description")) {
				e.Value = package.Description;
			} else {
				base.OnGetValue (e);
			}
		}
	}
}
