/*
 * Shows one object-directory entry as an expandable tree-list row, with its subindexes as child
 * rows, and keeps the row, its children and its property bag in step with the entry. The
 * constructor subscribes to the entry's change event and to its subindex collection events, and
 * OnRemove detaches them before removing the children. Property builds the bag lazily, and the
 * change handler rebuilds it when the object type, CompactSubObj or comment changes. Child rows
 * exist only while the row is expanded; subindexes added meanwhile are inserted in subindex order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Design;

using Eds.ObjDir;
using ControlsBase;

namespace SysaTix.ObjDir
{
    public class ObjectItem : FolderItem, IHaveProperties
    {
        private ObjectInfo objectInfo = null;
        /// <summary>
        /// Stays null until Property is first read, so a row that was never shown in the sheet has
        /// no bag.
        /// </summary>
        private ObjectInfoPropertyBag propertyBag = null;

        public ObjectInfo ObjectInfo { get { return objectInfo; } }

        /// <summary>
        /// The handlers attached here keep this row reachable from the entry until OnRemove
        /// detaches them.
        /// </summary>
        public ObjectItem(ObjectInfo objectInfo) : base(CreateName(objectInfo))
        {
            this.objectInfo = objectInfo;
            // Adds the second column, holding the first line of the comment. Update later writes
            // to SubItems[1], which is this sub-item, because index 0 is the row's own text.
            SubItems.Add(new ListViewItem.ListViewSubItem(this, BraveNex.CommentEditor.SingleLineStringConverter.FirstLine(objectInfo.Comment)));
            this.objectInfo.ChangedEvent += new ObjectInfoBase.ObjectInfoDelegate(objectInfo_ChangedEvent);
            this.objectInfo.Items.ItemAdded += new ObjDirInfoCollection.ObjDirDelegate(Items_ItemAdded);
            this.objectInfo.Items.ItemRemoved += new ObjDirInfoCollection.ObjDirDelegate(Items_ItemRemoved);
            this.objectInfo.Items.ItemsCleared += new ObjDirInfoCollection.ObjDirDelegate(Items_ItemsCleared);
        }

        /// <summary>
        /// Gives lower-case hex with no padding, so ObjectID 0x1A00 with name Map gives "1a00 -
        /// Map".
        /// </summary>
        private static string CreateName(ObjectInfo objectInfo)
        {
            return Convert.ToString(objectInfo.ObjectID, 16) + " - " + objectInfo.ParameterName;
        }

        /// <summary>
        /// Each handler is removed with a new delegate for the same target and method, which C#
        /// treats as equal to the one attached. The children's OnRemove is called after the base
        /// class is done.
        /// </summary>
        public override void OnRemove()
        {
            objectInfo.ChangedEvent -= new ObjectInfoBase.ObjectInfoDelegate(objectInfo_ChangedEvent);
            objectInfo.Items.ItemAdded -= new ObjDirInfoCollection.ObjDirDelegate(Items_ItemAdded);
            objectInfo.Items.ItemRemoved -= new ObjDirInfoCollection.ObjDirDelegate(Items_ItemRemoved);
            objectInfo.Items.ItemsCleared -= new ObjDirInfoCollection.ObjDirDelegate(Items_ItemsCleared);
            base.OnRemove();
            foreach (TreeItem ti in Items) ti.OnRemove();
        }

        public override bool DrawPlus
        {
            get
            {
                // Uses the entry's subindex count rather than the child rows, so a collapsed row
                // with subindexes still shows the plus sign.
                return ObjectInfo.Items.Count > 0;
            }
        }

        public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
        {
            // Child rows are built fresh on every expand, in the order of the entry's collection.
            foreach (SubindexInfo subindexInfo in objectInfo.Items)
                Items.Add(ListView.Factory.Create(subindexInfo));
        }

        public override void OnAfterExpand(TreeListViewEventArgs e)
        {
            
        }

        public override void OnAfterCollapse(TreeListViewEventArgs e)
        {
            // Dropping the children means the next expand rebuilds them from current data, and
            // collection events while collapsed have nothing to update.
            Items.Clear();
        }

        //
        // create and get subindex items
        //
        public SubindexItem CreateNewSubindexItem(Eds.ObjDir.SubindexInfo subindexInfo)
        {
            byte subindex = subindexInfo.Subindex;
            int index = 0;
            // Finds the first child whose subindex is not smaller, which relies on the children
            // already being sorted. With children 0, 1 and 3, a new subindex 2 goes in at position
            // 2; an equal subindex goes before the existing one.
            while (index < Items.Count && ((SubindexItem)Items[index]).SubindexInfo.Subindex < subindex)
            {
                index++;
            }
            SubindexItem subindexItem = (SubindexItem)ListView.Factory.Create(subindexInfo);
            Items.MyInsert(index, subindexItem);
            return subindexItem;
        }

        public ControlsBase.CanPropertyBag Property
        {
            get
            {
                // Built on first use and then reused until the change handler replaces it.
                if (propertyBag == null) propertyBag = new ObjectInfoPropertyBag(this.ObjectInfo);
                return propertyBag;
            }
        }


        public SubindexItem GetSubindexItem(Eds.ObjDir.SubindexInfo subindexInfo, bool bExpand)
        {
            // While collapsed, either expands, which builds the children, or gives up and returns
            // null without searching.
            if (!this.IsExpanded)
            {
                if (bExpand)
                    Expand();
                else
                    return null;
            }
            // Matches the SubindexInfo by reference, not by number.
            foreach (SubindexItem item in Items)
                if (item.SubindexInfo == subindexInfo) return item;
            return null;
        }
        public SubindexItem GetSubindexItem(byte subindex, bool bExpand)
        {
            if (!this.IsExpanded)
            {
                if (bExpand)
                    Expand();
                else
                    return null;
            }
            // Matches by subindex number; the first match in child order wins.
            foreach (SubindexItem item in Items)
                if (item.SubindexInfo.Subindex == subindex) return item;
            return null;
        }
        //
        // ObjectInfoBase Events
        //
        void objectInfo_ChangedEvent(ObjectInfoBase sender, ObjectInfoBase.ObjectInfoEventArgs args)
        {
            // Changes not listed here leave the row and the bag as they are.
            switch (args.Changed)
            {
                case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.ObjectIndex:
                    // The row text contains the index, so it is rebuilt first.
                    Update();
                    ObjectItem focusedObject = ListView.CheckItem(this, true) as ObjectItem;
                    if (focusedObject == null) break;
                    // A new index moves the row to its place; a row created there selects itself
                    // and takes over this row's bag.
                    if (focusedObject == this) return;
                    focusedObject.ListView.SingleSelect(focusedObject.Index);
                    focusedObject.propertyBag = this.propertyBag;
                    break;

                case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.ObjectType:
                case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.CompactSubObj:
                    // The object type and CompactSubObj decide which rows the sheet shows, so the
                    // bag is rebuilt.
                    RecreatePropertyBag();
                    break;
                case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.ParameterName:
                    // The name is part of the row text, and the bag reads it on demand, so a text
                    // refresh is enough.
                    Update();
                    break;
                case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.Comment:
                    // The comment appears in the second column and as the comment row's
                    // description, so both the text and the bag are refreshed.
                    Update();
                    RecreatePropertyBag();
                    break;
                case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.LowLimit:
                    // The bag may not exist yet, because propertyBag is null until
                    // Property is read.
                    if (propertyBag != null) propertyBag.RaisePropertyChanged();
                    break;
            }
        }

        private void Update()
        {
            // Keeps the second column to the first line of the comment; the row text is rebuilt in
            // the same way as in the constructor.
            SubItems[1].Text = BraveNex.CommentEditor.SingleLineStringConverter.FirstLine(objectInfo.Comment);
            Text = CreateName(objectInfo);
        }

        /// <summary>
        /// Tells the sheet that still shows the old bag to switch to the new one; a row whose bag
        /// was never asked for has nobody to tell.
        /// </summary>
        void RecreatePropertyBag()
        {
            CanPropertyBag oldpb = propertyBag;
            propertyBag = new ObjectInfoPropertyBag(ObjectInfo);
            if (oldpb != null)
                oldpb.RaiseReplaced(propertyBag);
        }

        //
        // SubindexInfo Events
        //


        void Items_ItemAdded(ObjDirInfoCollection collection, ObjDirInfo item)
        {
            // Additions while collapsed are skipped, because the next expand reads the whole
            // collection.
            if (IsExpanded)
            {
                CreateNewSubindexItem((SubindexInfo)item);
            }
        }

        void Items_ItemRemoved(ObjDirInfoCollection collection, ObjDirInfo item)
        {
            // Passing false avoids expanding just to remove a row; a collapsed row has no child
            // rows to remove.
            SubindexItem subindexItem = GetSubindexItem((SubindexInfo)item, false);
            if (subindexItem == null) return;
            subindexItem.Remove();
        }
        void Items_ItemsCleared(ObjDirInfoCollection collection, ObjDirInfo item)
        {
        }
    }
}
