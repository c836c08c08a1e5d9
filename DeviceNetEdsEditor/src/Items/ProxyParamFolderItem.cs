/*
 * Shows a collection of proxy parameter nodes as a folder in the EDS tree. Child items are built
 * from the collection when the folder expands and cleared when it collapses. The constructor
 * subscribes to the collection's insert and remove events so the open folder stays in step with
 * the data, and Remove detaches those handlers. An inserted node opens the parent and this folder
 * and selects its new item.
 */
using System;
using System.Windows.Forms;

using ControlsBase;

using Command;

using Eds.DeviceNet;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Items
{
	internal class ProxyParamFolderItem : EdsTree.Item
	{
		private ICommandProcessor cp;
		private ProxyParamNodeCollection proxyParamNodes;
		private DnEds eds;

		public ProxyParamNodeCollection ProxyParamNodes
		{
			get { return proxyParamNodes; }
		}

        public ProxyParamFolderItem(ICommandProcessor cp, ProxyParamNodeCollection proxyParamNodes, DnEds eds)
            : base("ProxyParam")
		{
			this.cp = cp;
			this.proxyParamNodes = proxyParamNodes;
			this.eds = eds;
			this.ImageIndex = (int)EdsTree.Icon.FolderClosed;

			proxyParamNodes.Inserted += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxyParamNodes_Inserted);
			proxyParamNodes.Removed += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxyParamNodes_Removed);
		}

		public override void Remove()
		{
			// The handlers are removed with new delegate instances, which works because delegates
			// compare equal by target and method.
			proxyParamNodes.Inserted -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxyParamNodes_Inserted);
			proxyParamNodes.Removed -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxyParamNodes_Removed);
			base.Remove();
		}

		/// <summary>
		/// Children exist only while expanded, so the plus sign comes from the collection count
		/// rather than from Items.
		/// </summary>
		public override bool DrawPlus
		{
			get { return proxyParamNodes.Count > 0; }
		}

		public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
		{
			this.ImageIndex = (int)EdsTree.Icon.FolderOpen;
			foreach (ProxyParamNode proxyParamNode in proxyParamNodes)
				this.Items.Add(new ProxyParamItem(cp, proxyParamNode, eds));

			base.OnBeforeExpand (e);
		}

		public override void OnAfterCollapse(TreeListViewEventArgs e)
		{
			this.ImageIndex = (int)EdsTree.Icon.FolderClosed;
			base.OnAfterCollapse (e);
			// Clearing after collapse makes the next expand rebuild from the collection without
			// duplicate items.
			this.Items.Clear();
		}

		private void proxyParamNodes_Inserted(int index, object value)
		{
			if (value == null || !(value is ProxyParamNode))
				return;
			try
			{
				if (this.Parent.IsExpanded == false)
					this.Parent.Expand();

				ProxyParamNode proxyParamNode = (ProxyParamNode) value;
				ProxyParamItem item = null;
				// When collapsed, the new node is looked up after expanding rather than added,
				// since the expansion fills the folder from the collection and adding it would
				// duplicate it.
				if (this.IsExpanded == false)
				{
					this.Expand();
                    item = Find(proxyParamNode);
				}
				else
                    this.Items.Add(item = new ProxyParamItem(cp, proxyParamNode, eds));

				if (item != null)
					this.ListView.SingleSelect (item.Index);
			}
			catch
			{
				MessageBox.Show (RM.GetString("mb.errorInProxyParamNodes_Inserted"));
			}
		}

		private void proxyParamNodes_Removed(int index, object value)
		{
			// A collapsed folder holds no child items, so there is nothing to remove.
			if (this.IsExpanded == false)
				return;

			if (value == null || !(value is ProxyParamNode))
				return;

			ProxyParamNode ProxyParamNode = (ProxyParamNode) value;
			ProxyParamItem item = this.Find(ProxyParamNode);
			if (item == null)
				return;

			this.Items.RemoveAt (this.Items.GetIndexOf(item));
		}

		/// <summary>
		/// Matches by reference on the node and returns null when no child shows it.
		/// </summary>
		private ProxyParamItem Find(ProxyParamNode proxyParamNode)
		{
			int count = this.Items.Count;
			for (int i = 0; i < count; i++)
				if ((this.Items[i] as ProxyParamItem).Param == proxyParamNode)
					return this.Items[i] as ProxyParamItem;

			return null;
		}
	}
}
