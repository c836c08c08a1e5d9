/*
 * Keeps a tree folder node in step with a collection of proxied-parameter nodes. Child items exist
 * only while the folder is open: OnBeforeExpand builds one ProxiedParamItem per node,
 * OnAfterCollapse discards them, and DrawPlus decides from the collection count whether an
 * expander is drawn. Inserted and Removed events from the collection patch the visible children,
 * and an insert also opens the parent and this folder and selects the new row. The constructor
 * subscribes to the collection and Remove unsubscribes, so Remove has to run when the folder
 * leaves the tree.
 */
using System;
using System.Windows.Forms;

using Command;

using ControlsBase;

using Eds.DeviceNet;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Items
{
    /// <summary>
    /// Tree folder for proxied parameters; same lazy build-on-expand and event tracking as the
    /// proxy folder.
    /// </summary>
    internal class ProxiedParamFolderItem : EdsTree.Item
    {
        /// <summary>
        /// Handed to every child item so that edits made through them go through the same command
        /// processor.
        /// </summary>
        private ICommandProcessor cp;
        private ProxiedParamNodeCollection proxiedParamNodes;
        private DnEds eds;

        public ProxiedParamNodeCollection ProxiedParamNodes
        {
            get { return proxiedParamNodes; }
        }

        public ProxiedParamFolderItem(ICommandProcessor cp, ProxiedParamNodeCollection proxiedParamNodes, DnEds eds)
            : base("ProxiedParam")
        {
            this.cp = cp;
            this.proxiedParamNodes = proxiedParamNodes;
            this.eds = eds;
            // Starts with the closed image; the expand and collapse overrides switch between the
            // open and closed images.
            this.ImageIndex = (int)EdsTree.Icon.FolderClosed;

            // Handlers must be removed again in Remove, or the collection keeps this folder alive.
            proxiedParamNodes.Inserted += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxiedParamNodes_Inserted);
            proxiedParamNodes.Removed += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxiedParamNodes_Removed);
        }

        public override void Remove()
        {
            // These detach the two handlers the constructor attached, before the base removal
            // runs.
            proxiedParamNodes.Inserted -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxiedParamNodes_Inserted);
            proxiedParamNodes.Removed -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(proxiedParamNodes_Removed);
            base.Remove();
        }

        public override bool DrawPlus
        {
            // With an empty collection the expander is hidden, even though the children list is
            // empty until the first expand in either case.
            get { return proxiedParamNodes.Count > 0; }
        }

        /// <summary>
        /// Children are recreated each expand and cleared on collapse, so they never duplicate.
        /// </summary>
        public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
        {
            this.ImageIndex = (int)EdsTree.Icon.FolderOpen;
            foreach (ProxiedParamNode proxiedParamNode in proxiedParamNodes)
                this.Items.Add(new ProxiedParamItem(cp, proxiedParamNode, eds));

            base.OnBeforeExpand(e);
        }

        public override void OnAfterCollapse(TreeListViewEventArgs e)
        {
            this.ImageIndex = (int)EdsTree.Icon.FolderClosed;
            base.OnAfterCollapse(e);
            // After this the folder holds no child rows until the next expand.
            this.Items.Clear();
        }

        private void proxiedParamNodes_Inserted(int index, object value)
        {
            // Values that are not proxied-parameter nodes are ignored.
            if (value == null || !(value is ProxiedParamNode))
                return;
            try
            {
                if (this.Parent.IsExpanded == false)
                    this.Parent.Expand();

                ProxiedParamNode proxiedParamNode = (ProxiedParamNode)value;
                ProxiedParamItem item = null;
                // Expanding already creates the new node's item, so it is found instead of added
                // twice.
                if (this.IsExpanded == false)
                {
                    this.Expand();
                    item = Find(proxiedParamNode);
                }
                else
                    this.Items.Add(item = new ProxiedParamItem(cp, proxiedParamNode, eds));

                // Find returns null when no row matches the node, and then nothing is selected.
                if (item != null)
                    this.ListView.SingleSelect(item.Index);
            }
            catch
            {
                // Any exception from expanding, finding or selecting is turned into a message box,
                // so it does not leave the collection's event.
                MessageBox.Show(RM.GetString("mg.errorInProxiedParamNodes_Inserted"));
            }
        }

        private void proxiedParamNodes_Removed(int index, object value)
        {
            // Nothing to update while collapsed; the next expand rebuilds from the collection.
            if (this.IsExpanded == false)
                return;

            if (value == null || !(value is ProxiedParamNode))
                return;

            ProxiedParamNode ProxiedParamNode = (ProxiedParamNode)value;
            ProxiedParamItem item = this.Find(ProxiedParamNode);
            if (item == null)
                return;

            // The row is located by node identity through Find; the index argument of the event is
            // not used.
            this.Items.RemoveAt(this.Items.GetIndexOf(item));
        }

        private ProxiedParamItem Find(ProxiedParamNode proxiedParamNode)
        {
            // Scans the rows in order, compares each row's Param with == and returns the first
            // match, or null when nothing matches.
            int count = this.Items.Count;
            for (int i = 0; i < count; i++)
                if ((this.Items[i] as ProxiedParamItem).Param == proxiedParamNode)
                    return this.Items[i] as ProxiedParamItem;

            return null;
        }
    }
}
