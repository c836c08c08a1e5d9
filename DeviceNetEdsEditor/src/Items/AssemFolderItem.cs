/*
 * Provides the three assembly folder nodes of the EDS tree, for plain, proxy and proxied
 * assemblies, and keeps their child items in step with the underlying node collections. Each
 * folder fills its children from its collection when expanded and removes them all when collapsed,
 * so children exist only while the folder is open. Each folder also hooks its collection's
 * Inserted and Removed events to a FolderHelper, which calls the folder's CreateItem and FindItem
 * to add, select or drop the matching child. Remove unhooks those events before the folder leaves
 * the tree. The three folder classes differ only in the collection and item types they use.
 */
using System.Windows.Forms;

using Command;

using Eds.DeviceNet;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Items
{
    #region FolderHelper
    /// <summary>
    /// Updates a folder node when its collection changes, using the folder's IUseFolderHelper to
    /// build or look up the child item for a collection value.
    /// </summary>
    class FolderHelper
    {
        private EdsTree.Item folderItem;
        private IUseFolderHelper use;

        #region Constructors

        public FolderHelper(EdsTree.Item folderItem, IUseFolderHelper use)
        {
            this.folderItem = folderItem;
            this.use = use;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Makes the new value visible and selects it. If the folder is collapsed, expanding it
        /// rebuilds every child from the collection, so the item is looked up among the rebuilt
        /// children rather than created; creating one as well would show it twice. If the folder is
        /// already open, a single item is created and appended.
        /// </summary>
        public void collection_Inserted(int index, object value)
        {
            // The parent is opened first so the folder itself is visible when it expands.
            if (folderItem.Parent != null && !folderItem.Parent.IsExpanded)
                folderItem.Parent.Expand();
            EdsTree.Item item;
            if (!folderItem.IsExpanded)
            {
                folderItem.Expand();
                item = use.FindItem(value);
            }
            else
            {
                item = use.CreateItem(value);
                folderItem.Items.Add(item);
            }
            // FindItem returns null when no rebuilt child matches, and then nothing is selected.
            if (item != null)
                folderItem.ListView.SingleSelect(item.Index);
        }

        public void collection_Removed(int index, object value)
        {
            // A collapsed folder has no children, so there is nothing to remove.
            if (!folderItem.IsExpanded)
                return;

            EdsTree.Item item = use.FindItem(value);
            if (item == null)
                return;
            folderItem.Items.Remove(item);
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// Folder for plain assembly nodes; its children are AssemItem objects, each wrapping one
    /// AssemNode.
    /// </summary>
    class AssemFolderItem : EdsTree.Item, IUseFolderHelper
    {
        private AssemNodeCollection assemNodes;
        private FolderHelper helper;
        private ICommandProcessor cp;

        #region Properties

        public AssemNodeCollection AssemNodes
        {
            get { return assemNodes; }
        }

        #endregion

        public AssemFolderItem(ICommandProcessor cp, AssemNodeCollection assemNodes)
            : base("Assem")
        {
            this.cp = cp;
            this.assemNodes = assemNodes;

            ImageIndex = 0;

            // The folder passes itself as both the node to update and the item factory.
            helper = new FolderHelper(this, this);
            this.assemNodes.Inserted += helper.collection_Inserted;
            this.assemNodes.Removed += helper.collection_Removed;
        }

        #region Protected and Private material

        #region IDeleteable Members

        /// <summary>
        /// Unhooks the collection events so the collection no longer calls into a folder removed
        /// from the tree.
        /// </summary>
        public override void Remove()
        {
            assemNodes.Inserted -= helper.collection_Inserted;
            assemNodes.Removed -= helper.collection_Removed;
            base.Remove();
        }

        #endregion

        #region TreeListViewItemFunctions

        public override bool DrawPlus
        {
            get
            {
                // The marker shows only when there is at least one node; an empty collection draws
                // no plus.
                return assemNodes.Count > 0;
            }
        }

        public override void OnBeforeExpand(System.Windows.Forms.TreeListViewCancelEventArgs e)
        {
            ImageIndex = 1;

            // Children are built fresh on each expand. OnAfterCollapse drops them, so no earlier
            // children remain to be duplicated.
            foreach (AssemNode assem in assemNodes)
                Items.Add(new AssemItem(cp, assem));

            base.OnBeforeExpand(e);
        }

        public override void OnAfterCollapse(TreeListViewEventArgs e)
        {
            ImageIndex = 0;

            // Removes from the end so each removal leaves earlier indices unchanged; the loop
            // stops when Items.Count reaches 0.
            while (Items.Count > 0)
                Items[Items.Count - 1].Remove();

            base.OnAfterCollapse(e);
        }
        #endregion

        #region IUseFolderHelper functions

        public EdsTree.Item CreateItem(object obj)
        {
            return new AssemItem(cp, (AssemNode)obj);
        }

        /// <summary>
        /// Linear search by reference identity on the wrapped node; returns null when no child
        /// wraps obj. The cast assumes every child is an AssemItem, as OnBeforeExpand and
        /// CreateItem produce.
        /// </summary>
        public EdsTree.Item FindItem(object obj)
        {
            int count = Items.Count;
            for (int i = 0; i < count; i++ )
                if (((AssemItem)Items[i]).AssemNode == obj)
                    return (AssemItem)Items[i];
            return null;
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Same pattern as AssemFolderItem, over ProxyAssemNode values wrapped in ProxyAssemItem
    /// children.
    /// </summary>
    class ProxyAssemFolderItem : EdsTree.Item, IUseFolderHelper
    {
        private ICommandProcessor cp;
        private ProxyAssemNodeCollection proxyAssemNodes;
        private FolderHelper helper;

        #region Properties

        public ProxyAssemNodeCollection ProxyAssemNodes
        {
            get { return proxyAssemNodes; }
        }

        #endregion

        public ProxyAssemFolderItem(ICommandProcessor cp, ProxyAssemNodeCollection proxyAssemNodes)
            : base("ProxyAssem")
        {
            this.cp = cp;
            this.proxyAssemNodes = proxyAssemNodes;

            ImageIndex = 0;

            helper = new FolderHelper(this, this);
            this.proxyAssemNodes.Inserted += helper.collection_Inserted;
            this.proxyAssemNodes.Removed += helper.collection_Removed;
        }

        #region Protected and Private material

        #region IDeleteable Members

        public override void Remove()
        {
            // Unhooks the collection events before the folder leaves the tree.
            proxyAssemNodes.Inserted -= helper.collection_Inserted;
            proxyAssemNodes.Removed -= helper.collection_Removed;
            base.Remove();
        }

        #endregion

        #region TreeListViewItemFunctions

        public override bool DrawPlus
        {
            get
            {
                return proxyAssemNodes.Count > 0;
            }
        }

        public override void OnBeforeExpand(System.Windows.Forms.TreeListViewCancelEventArgs e)
        {
            ImageIndex = 1;
            // Builds one child per proxy node on each expand; collapse removes them again.
            foreach (ProxyAssemNode proxyAssem in proxyAssemNodes)
                Items.Add(new ProxyAssemItem(cp, proxyAssem));

            base.OnBeforeExpand(e);
        }

        public override void OnAfterCollapse(TreeListViewEventArgs e)
        {
            ImageIndex = 0;

            while (Items.Count > 0)
                Items[Items.Count - 1].Remove();

            base.OnAfterCollapse(e);
        }
        #endregion

        #region IUseFolderHelper functions

        public EdsTree.Item CreateItem(object obj)
        {
            return new ProxyAssemItem(cp, (ProxyAssemNode)obj);
        }

        /// <summary>
        /// Returns the child whose AssemNode is obj by reference, or null if none is.
        /// </summary>
        public EdsTree.Item FindItem(object obj)
        {
            int count = Items.Count;
            for (int i = 0; i < count; i++)
                if (((ProxyAssemItem)Items[i]).AssemNode == obj)
                    return (EdsTree.Item)Items[i];
            return null;
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Same pattern for ProxiedAssemNode values wrapped in ProxiedAssemItem children.
    /// </summary>
    class ProxiedAssemFolderItem : EdsTree.Item, IUseFolderHelper
    {
        private ProxiedAssemNodeCollection proxiedAssemNodes;
        private FolderHelper helper;
        private ICommandProcessor cp;

        #region Properties

        public ProxiedAssemNodeCollection ProxiedAssemNodes
        {
            get { return proxiedAssemNodes; }
        }

        #endregion

        public ProxiedAssemFolderItem(ICommandProcessor cp, ProxiedAssemNodeCollection proxiedAssemNodes)
            : base("ProxiedAssem")
        {
            this.cp = cp;
            this.proxiedAssemNodes = proxiedAssemNodes;
            ImageIndex = 0;
            
            helper = new FolderHelper(this, this);
            this.proxiedAssemNodes.Inserted += helper.collection_Inserted;
            this.proxiedAssemNodes.Removed += helper.collection_Removed;
        }

        #region Protected and Private material

        #region IDeleteable Members

        public override void Remove()
        {
            // Unhooks the collection events before the folder leaves the tree.
            proxiedAssemNodes.Inserted -= helper.collection_Inserted;
            proxiedAssemNodes.Removed -= helper.collection_Removed;
            base.Remove();
        }

        #endregion

        #region TreeListViewItemFunctions

        public override bool DrawPlus
        {
            get
            {
                return proxiedAssemNodes.Count > 0;
            }
        }

        public override void OnBeforeExpand(System.Windows.Forms.TreeListViewCancelEventArgs e)
        {
            ImageIndex = 1;

            foreach (ProxiedAssemNode proxiedAssem in proxiedAssemNodes)
                Items.Add(new ProxiedAssemItem(cp, proxiedAssem));

            base.OnBeforeExpand(e);
        }

        public override void OnAfterCollapse(TreeListViewEventArgs e)
        {
            ImageIndex = 0;

            // Removes children from the end until none are left, so the next expand starts empty.
            while (Items.Count > 0)
                Items[Items.Count - 1].Remove();

            base.OnAfterCollapse(e);
        }
        #endregion

        #region IUseFolderHelper Functions

        public EdsTree.Item CreateItem(object obj)
        {
            return new ProxiedAssemItem(cp, (ProxiedAssemNode)obj);
        }

        /// <summary>
        /// Reference match on the wrapped node; returns null when no child matches.
        /// </summary>
        public EdsTree.Item FindItem(object obj)
        {
            int count = Items.Count;
            for (int i = 0; i < count; i++)
                if (((ProxiedAssemItem)Items[i]).AssemNode == obj)
                    return (EdsTree.Item)Items[i];
            return null;
        }

        #endregion
        #endregion
    }
}
