namespace Eds.ObjDir
{
    public class SortedObjectInfoCollection : ObjectInfoCollection
    {
        public override int Add(System.Object value)
        {
            ObjectInfo info = (ObjectInfo)value;
            // Subscribe before inserting, so a later change to the index value re-sorts the entry;
            // RemoveAt and Clear undo this subscription.
            info.ChangedEvent += new ObjectInfoBase.ObjectInfoDelegate(this.objectInfo_ChangedEvent);
            int i = this.BinarySearch(info);
            if (i < 0)
            {
                //corresponding to the complement of the return of BinarySearch - Insert the element into the array at the index of the complement of the negative value, so it goes before the element greater than the input element.
                this.Insert(~i, info);
                return ~i;
            }
            else
            {
                //Insert the element right in front of the element found to be equal
                this.Insert(i, info);
                return i;
            }
        }
        public override void AddRange(System.Collections.ICollection c)
        {
            // Each entry goes through Add, so it is sorted and subscribed one at a time.
            foreach (ObjectInfo info in c)
                this.Add(info);
        }
        public override void RemoveAt(int index)
        {
            this[index].ChangedEvent -= this.objectInfo_ChangedEvent;
            base.RemoveAt(index);
        }
        public virtual void Clear()
        {
            foreach (ObjectInfo info in this)
                info.ChangedEvent -= this.objectInfo_ChangedEvent;
            base.Clear();
        }
        private void objectInfo_ChangedEvent(ObjectInfoBase sender, ObjectInfoBase.ObjectInfoEventArgs args)
        {
            if (args.Changed != ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.ObjectIndex)
                return;
            int i = this.IndexOf(sender);
            // A sender not in this list is left alone.
            if (i < 0)
                return;
            // Take the entry out before searching, so the binary search runs over a list that is
            // still sorted and never matches the entry's own old slot. The NoEvent calls move it
            // without raising the collection's own change notifications.
            this.RemoveAtNoEvent(i);
            i = this.BinarySearch(sender);
            if (i < 0)
                i = ~i;
            this.InsertNoEvent(i, sender);
        }
    }
}
