using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DeviceNetEdsEditor
{
	/// <summary>
	/// Property grid editor for the legal slots of a module in a rack: a drop-down list of the
	/// rack's slot names (ISupportSlotSelector) with the legal ones checked. The result is the
	/// slot numbers as text, e.g. "1, 2, 5". A rack without slot names leaves the text as it is.
	/// </summary>
	public class SlotSelector : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			ISupportSlotSelector slots = context != null ? context.Instance as ISupportSlotSelector : null;
			IWindowsFormsEditorService service = provider == null ? null :
				(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (slots == null || service == null)
				return value;
			string[] names = slots.GetSlotNames();
			if (names == null)
				return value;
			ushort[] legal = slots.GetLegalSlots();

			// A slot name starts with its number ("3 Left"); names without one are not offered.
			CheckedListBox list = new CheckedListBox();
			list.BorderStyle = BorderStyle.None;
			list.CheckOnClick = true;
			ArrayList numbers = new ArrayList();
			foreach (string name in names)
			{
				string[] parts = name.Split(new char[] { ' ' }, 2);
				ushort number;
				if (!ushort.TryParse(parts[0], out number))
					continue;
				numbers.Add(number);
				list.Items.Add(name, legal != null && Array.IndexOf(legal, number) >= 0);
			}
			list.Height = Math.Min(list.ItemHeight * (list.Items.Count + 1), 300);

			service.DropDownControl(list);

			StringBuilder text = new StringBuilder();
			for (int i = 0; i < list.Items.Count; i++)
			{
				if (!list.GetItemChecked(i))
					continue;
				if (text.Length > 0)
					text.Append(", ");
				text.Append(numbers[i]);
			}
			return text.ToString();
		}
	}
}
