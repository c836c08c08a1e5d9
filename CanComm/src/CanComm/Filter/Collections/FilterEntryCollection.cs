/*
 * Keeps an ordered list of FilterEntry items and raises Modified when entries are added, inserted
 * or removed, or when an entry reports a change other than its hit count. Add and Insert attach
 * the collection's handler to each entry's ChangedEvent, and Remove detaches it, so an entry
 * removed here no longer triggers Modified.
 */
using System;
using CommBase.Filter;

namespace CanComm.Filter.Collections
{
	public class FilterEntryCollection : CollectionWithEvents {
		#region Events
		public event EventHandler Modified;

		private void RaiseModified() {
			if(Modified != null)
				Modified(this, new EventArgs());
		}
    #endregion Events

		#region Methods
		public int Add(FilterEntry value) {
			int ix = base.List.Add (value);
			value.ChangedEvent += new FilterEntry.FilterEntryDelegate(value_ChangedEvent);
			RaiseModified();
			return ix;
		}

		public void Remove(FilterEntry value) {
			RaiseModified();
			// A new delegate over the same method and instance compares equal to the one attached
			// in Add or Insert, so this detaches that handler.
			value.ChangedEvent -= new FilterEntry.FilterEntryDelegate(value_ChangedEvent);
			base.List.Remove (value);
		}

		public void Insert(int index, FilterEntry value) {
			base.List.Insert (index, value);
			value.ChangedEvent += new FilterEntry.FilterEntryDelegate(value_ChangedEvent);
			RaiseModified();
		}

		public bool Contains(FilterEntry value) {
			return(base.List.Contains (value));
		}
		#endregion Methods

		#region Utility
		public FilterEntry this[int index] {
			get {
				return base.List[index] as FilterEntry;
			}
		}

		/// <summary>
		/// Copies through the indexer, which uses "as", so any item that is not a FilterEntry
		/// becomes null in the array.
		/// </summary>
		public FilterEntry[] ToArray() {
			int nFltrs = this.Count;
			FilterEntry[] fltrs = new FilterEntry[nFltrs];
			for(int i = 0; i < nFltrs; i++)
				fltrs[i] = this[i];
			return fltrs;
		}
		#endregion Utility

		#region Handlers
		private void value_ChangedEvent(FilterEntry sender, FilterEntry.FilterEntryEventArgs args) {
			if(args.Changed == FilterEntry.FilterEntryEventArgs.ChangedEle.Hits)
				return; // Do not handle change of hits as changing the MenuItem results in configuration changed

			RaiseModified();
		}
		#endregion Handlers
	}
}
