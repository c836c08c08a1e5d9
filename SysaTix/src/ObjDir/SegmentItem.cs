/*
 * Splits the directory's entries into three fixed ObjectID ranges, each shown as a folder row.
 * Each subclass gives an inclusive lower and upper bound. Expanding a segment scans every entry of
 * the directory and creates a child row for each ObjectID in its range; collapsing drops those
 * children, so the next expand reflects the current directory. ImageIndex is 2 while collapsed and
 * 3 while expanded.
 */
using System;
using System.Windows.Forms;

namespace SysaTix.ObjDir
{
    public abstract class SegmentItem : FolderItem
    {
        public SegmentItem(string text) : base(text)
        {
            this.ImageIndex = 2;
        }
        /// <summary>
        /// Both bounds are inclusive: 0x1FFF falls in the communication segment and 0x2000 in the
        /// manufacturer segment.
        /// </summary>
        public bool InSection(UInt16 objectID)
        {
            return (objectID >= LowerBound && objectID <= UpperBound);
        }
        /// <summary>
        /// Reads ListView.ObjectDirectory on every call and keeps the directory's order; nothing is
        /// sorted here.
        /// </summary>
        protected Eds.ObjDir.ObjectInfo[] CollectObjects()
        {
            System.Collections.ArrayList objectInfos = new System.Collections.ArrayList();
            UInt16 lowerBound = LowerBound, upperBound = UpperBound;
            foreach (Eds.ObjDir.ObjectInfo objectInfo in ListView.ObjectDirectory.Objects)
                if (InSection(objectInfo.ObjectID)) objectInfos.Add(objectInfo);
            return (Eds.ObjDir.ObjectInfo[])objectInfos.ToArray(typeof(Eds.ObjDir.ObjectInfo));
        }
        protected abstract UInt16 LowerBound
        {
            get;
        }
        protected abstract UInt16 UpperBound
        {
            get;
        }

        public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
        {
            ImageIndex = 3;
            foreach (Eds.ObjDir.ObjectInfo objectInfo in CollectObjects())
                Items.Add(ListView.Factory.Create(objectInfo));
        }

        public override void OnAfterCollapse(TreeListViewEventArgs e)
        {
            ImageIndex = 2;
            Items.Clear();
        }
        /// <summary>
        /// Searches only the current children, so it returns null while the segment is collapsed.
        /// </summary>
        public ObjectItem GetObjectItem(UInt16 objectIndex)
        {
            foreach (ObjectItem item in Items)
                if (item.ObjectInfo.ObjectID == objectIndex) return item;
            return null;
        }
        public ObjectItem GetObjectItem(Eds.ObjDir.ObjectInfo objectInfo)
        {
            foreach (ObjectItem item in Items)
                if (item.ObjectInfo == objectInfo) return item;
            return null;
        }
    }
    public class CommunicationSegmentItem : SegmentItem
    {
        public CommunicationSegmentItem() : base("Communication Parameter")
        {
        }
        protected override UInt16 LowerBound { get { return 0; } }
        /// <summary>
        /// The three segments meet without gap or overlap: 0 to 0x1FFF, 0x2000 to 0x5FFF, and
        /// 0x6000 to 0xFFFF.
        /// </summary>
        protected override UInt16 UpperBound { get { return 0x1FFF; } }
    }

    public class ManufacturerSegmentItem : SegmentItem
    {
        public ManufacturerSegmentItem() : base("Manufacturer Parameter")
        {
        }
        protected override UInt16 LowerBound { get { return 0x2000; } }
        protected override UInt16 UpperBound { get { return 0x5FFF; } }
    }
    public class DeviceSegmentItem : SegmentItem
    {
        public DeviceSegmentItem() : base("Device Profile")
        {
        }
        protected override UInt16 LowerBound { get { return 0x6000; } }
        /// <summary>
        /// 0xFFFF is the top UInt16 value, so every ObjectID from 0x6000 up belongs here.
        /// </summary>
        protected override UInt16 UpperBound { get { return 0xFFFF; } }
    }
}
