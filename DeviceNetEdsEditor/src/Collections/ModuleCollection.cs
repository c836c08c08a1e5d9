using System;
using System.Collections.Generic;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Collections 
{
	/// <summary>
	/// A collection that stores <see cref="Module"/> objects.
	/// </summary>
	public class ModuleCollection : CollectionWithEvents 
    {
		/// <summary>
		/// Add an instance of <see cref="Module"/> to the collection.
		/// </summary>
		/// <param name="value">The <see cref="Module"/> object to add to the collection.</param>
		/// <returns>The index at which value has been added. </returns>
		public int Add(EdsEditorPrj.Module value)
        {
			// Only Module objects are accepted here, which keeps the list typed for callers that
			// go through this class.
			return List.Add(value);
		}

		/// <summary>
		/// Removes an instance of <see cref="Module"/> from the list.
		/// </summary>
		/// <param name="value">The <see cref="Module"/> object to remove from the list.</param>
		public void Remove(EdsEditorPrj.Module value)
        {
			List.Remove(value);
		}

		/// <summary>
		///  Inserts a <see cref="Module"/> object at specific index.
		/// </summary>
		/// <param name="index">The index where to insert the <see cref="Module"/> object.</param>
		/// <param name="value">The <see cref="Module"/> object to insert.</param>
		public void Insert(int index, EdsEditorPrj.Module value)
        {
			List.Insert(index, value);
		}

		/// <summary>
		/// Checks if this collection contains a specific instance of <see cref="Module"/>.
		/// </summary>
		/// <param name="value">The <see cref="Module"/> object to check for.</param>
		/// <returns>True if the collection contains this instance or false otherwise</returns>
		public bool Contains(EdsEditorPrj.Module value)
        {
			return List.Contains(value);
		}

		/// <summary>
		/// Indexer property of this collection
		/// </summary>
		/// <param name="index">The index on the collection to access.</param>
		/// <returns>The <see cref="Module"/> object stored in the specified index.</returns>
		public EdsEditorPrj.Module this[int index]
        {
			// The as cast gives null instead of throwing when the slot holds something other than
			// a Module.
			get { return List[index] as EdsEditorPrj.Module; }
		}

    }
}
