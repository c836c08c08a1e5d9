/*
 * Shows a CAN folder in a property grid with a single Name property. The name is read from the
 * folder, written back through its DoSetNameCommand, and also editable from list column 0.
 */
using ControlsBase;

namespace SysaTix.CANOpenTree
{
	public class FolderPropertyBag : CanPropertyBag
	{
		private CANFolder canFolder = null;

		public CANFolder Folder
		{
			get
			{
				return canFolder;
			}
		}

		public FolderPropertyBag(CANFolder canFolder)
		{
			this.canFolder = canFolder;
			Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.folderName")));
		}

		#region ItemPropertyGrid Interface Implementation

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			if(e.Property.Name == RM.GetString("properties.name"))
			{
				e.Value =  Folder.Name;
			}

			// The base class still receives every request after the name has been handled here.
			base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			if(e.Property.Name == RM.GetString("properties.name"))
				Folder.DoSetNameCommand((string)(e.Value));

			base.OnSetValue (e);
		}

		public override void SetColumnValue(int column, string text)
		{
			// Only column 0 has meaning for a folder; other columns are ignored.
			if(column == 0)
				OnSetValue(new PropertySpecEventArgs(new PropertySpec(RM.GetString("properties.name"), typeof(string)), text));
		}

		#endregion
	}
}
