using System;
using System.Collections.Generic;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Collections 
{
    /// <summary>
    /// A collection that stores <see cref="Linear"/> objects.
    /// </summary>
    public class LinearCollection : CollectionWithEvents 
    {
        /// <summary>
        /// Add an instance of <see cref="Linear"/> to the collection.
        /// </summary>
        /// <param name="value">The <see cref="Linear"/> object to add to the collection.</param>
        /// <returns>The index at which value has been added. </returns>
        public int Add(EdsEditorPrj.Linear value) 
        {
            // Only Linear objects are accepted here, which keeps the list typed for callers that
            // go through this class.
            return List.Add(value);
        }

        /// <summary>
        /// Removes an instance of <see cref="Linear"/> from the list.
        /// </summary>
        /// <param name="value">The <see cref="Linear"/> object to remove from the list.</param>
        public void Remove(EdsEditorPrj.Linear value) 
        {
            List.Remove(value);
        }

        /// <summary>
        /// Inserts a <see cref="Linear"/> object at specific index.
        /// </summary>
        /// <param name="index">The index where to insert the <see cref="Linear"/> object.</param>
        /// <param name="value">The <see cref="Linear"/> object to insert.</param>
        public void Insert(int index, EdsEditorPrj.Linear value) 
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Checks if this collection contains a specific instance of <see cref="Linear"/>.
        /// </summary>
        /// <param name="value">The <see cref="Linear"/> object to check for.</param>
        /// <returns>True if the collection contains this instance or false otherwise</returns>
        public bool Contains(EdsEditorPrj.Linear value) 
        {
            // Answers for the given instance passed in.
            return List.Contains(value);
        }

        /// <summary>
        /// Indexer property of this collection
        /// </summary>
        /// <param name="index">The index on the collection to access.</param>
        /// <returns>The <see cref="Linear"/> object stored in the specified index.</returns>
        public EdsEditorPrj.Linear this[int index] 
        {
            get 
            { 
                // The as cast gives null instead of throwing when the slot holds something other
                // than a Linear.
                return List[index] as EdsEditorPrj.Linear; 
            }
        }
    }
}
