/*
 * Presents the EDS group entries as a folder in the tree. Child GroupItem rows are built from the
 * collection only when the folder expands and are dropped again on collapse. While the folder
 * exists, it listens to the collection's Inserted and Removed events to keep its open rows in
 * step, and Remove unhooks them.
 */
using System;
using System.Windows.Forms;
using static DeviceNetEdsEditor.EdsTree;
using Eds.DeviceNet;
using Eds.DeviceNet.Collections;
using Command;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// Summary description for GroupsFolder.
	/// </summary>
	internal class GroupsFolder : Item
	{
		ICommandProcessor cp;
		GroupEntryCollection groups;
		DnEds eds;

		public GroupEntryCollection Groups
		{
			get
			{
				return groups;
			}
		}

		public GroupsFolder(ICommandProcessor cp, DnEds eds)
			: base("Groups")
		{
			this.cp = cp;
			groups = eds.GroupsSection.Groups;
			this.eds = eds;

			ImageIndex = 0;

			groups.Inserted +=new CollectionWithEvents.CollectionChange(groups_Inserted);
			groups.Removed +=new CollectionWithEvents.CollectionChange(groups_Removed);
		}

		public override void Remove()
		{
			groups.Inserted -=new CollectionWithEvents.CollectionChange(groups_Inserted);
			groups.Removed -=new CollectionWithEvents.CollectionChange(groups_Removed);

			base.Remove ();
		}

		public override bool DrawPlus
		{
			get
			{
				// The expand sign comes from the collection, because child rows do not exist until
				// the folder is expanded.
				return groups.Count > 0;
			}
		}

		public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
		{
			ImageIndex = 1;

			foreach (GroupEntry ge in groups)
				Items.Add(new GroupItem(cp, ge, eds));
			
			base.OnBeforeExpand (e);
		}

		public override void OnAfterCollapse(TreeListViewEventArgs e)
		{
			ImageIndex = 0;
			base.OnAfterCollapse(e);
			// The rows are cleared after collapse, so the next expand rebuilds them from the
			// current groups.
			Items.Clear();
		}

		#region CollectionWithEvent Delegates
		private void groups_Inserted(int index, object value)
		{
			if (value == null || !(value is GroupEntry))
				return;

			GroupEntry groupEntry = (GroupEntry)value;

			GroupItem item = null;
			// When the folder is collapsed, the new row is looked up after Expand instead of being
			// added, and it is selected only if found.
			if (!IsExpanded)
			{
				Expand();
				item = Find(groupEntry);
			}
			else
			{
				Items.Add(item = new GroupItem(cp, groupEntry, eds));
			}

			if (item != null)
				ListView.SingleSelect(item.Index);
		}

		private void groups_Removed(int index, object value)
		{
			// A collapsed folder holds no rows, so there is nothing to remove.
			if (!IsExpanded)
				return;

			if (value == null || !(value is GroupEntry))
				return;

			GroupEntry groupEntry = (GroupEntry)value;

			GroupItem item = Find(groupEntry);

			if (item == null)
				return;

			Items.RemoveAt(Items.GetIndexOf(item));
		}
		#endregion

		/// <summary>
		/// Does a linear search by reference equality on each row's group, and returns null if none
		/// matches.
		/// </summary>
		private GroupItem Find(GroupEntry groupEntry)
		{
			Int32 count = Items.Count;
			for (Int32 i = 0; i < count; i++)
				if (((GroupItem)Items[i]).Group == groupEntry)
					return (GroupItem)Items[i];
			return null;
		}
	}
}
