using System;
using System.Collections.Generic;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Collections
{
    /// <summary>
    /// A collection that stores <see cref="Rack"/> objects.
    /// </summary>
    public class RackCollection : CollectionWithEvents
    {
        /// <summary>
        /// Add an instance of <see cref="Rack"/> to the collection.
        /// </summary>
        /// <param name="value">The <see cref="Rack"/> object to add to the collection.</param>
        /// <returns>The index at which value has been added. </returns>
        public int Add(EdsEditorPrj.Rack value)
        {
            // Only Rack objects are accepted here, which keeps the list typed for callers that go
            // through this class.
            return List.Add(value);
        }

        /// <summary>
        /// Removes an instance of <see cref="Rack"/> from the list.
        /// </summary>
        /// <param name="value">The <see cref="Rack"/> object to remove from the list.</param>
        public void Remove(EdsEditorPrj.Rack value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Inserts a <see cref="Rack"/> object at specific index.
        /// </summary>
        /// <param name="index">The index where to insert the <see cref="Rack"/> object.</param>
        /// <param name="value">The <see cref="Rack"/> object to insert.</param>
        public void Insert(int index, EdsEditorPrj.Rack value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Checks if this collection contains a specific instance of <see cref="Rack"/>.
        /// </summary>
        /// <param name="value">The <see cref="Rack"/> object to check for.</param>
        /// <returns>True if the collection contains this instance or false otherwise</returns>
        public bool Contains(EdsEditorPrj.Rack value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Indexer property of this collection
        /// </summary>
        /// <param name="index">The index on the collection to access.</param>
        /// <returns>The <see cref="Rack"/> object stored in the specified index.</returns>
        public EdsEditorPrj.Rack this[int index]
        {
            // The as cast gives null instead of throwing when the slot holds something other than
            // a Rack, so callers can get null back.
            get { return List[index] as EdsEditorPrj.Rack; }
        }
    }
}
