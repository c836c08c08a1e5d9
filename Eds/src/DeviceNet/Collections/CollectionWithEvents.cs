using System;
using System.Collections;

namespace Eds.DeviceNet.Collections
{
    /// <summary>
    /// Base of the typed EDS collections: a CollectionBase that tells listeners about inserts,
    /// removals and clearing, so trees and folders can follow the model.
    /// </summary>
    public class CollectionWithEvents : CollectionBase
    {
        public delegate void CollectionChange(int index, object value);
        public delegate void CollectionClear();

        /// <summary>
        /// Raised after an item went in, with its index.
        /// </summary>
        public event CollectionChange Inserted;
        /// <summary>
        /// Raised once an item went out, before Removed, with the index it had.
        /// </summary>
        public event CollectionChange Removing;
        /// <summary>
        /// Raised after an item went out, with the index it had.
        /// </summary>
        public event CollectionChange Removed;
        public event CollectionClear Clearing;
        public event CollectionClear Cleared;

        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            if (Inserted != null)
                Inserted(index, value);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            if (Removing != null)
                Removing(index, value);
            if (Removed != null)
                Removed(index, value);
        }

        protected override void OnClear()
        {
            base.OnClear();
            if (Clearing != null)
                Clearing();
        }

        protected override void OnClearComplete()
        {
            base.OnClearComplete();
            if (Cleared != null)
                Cleared();
        }
    }
}
