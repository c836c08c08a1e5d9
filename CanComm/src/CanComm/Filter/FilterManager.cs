/*
 * Holds an ordered list of filter entries and evaluates each incoming package against them,
 * returning the action of the first entry that decides. List changes are relayed through the
 * Inserted, Removed, Cleared and Modified events, and removal or clearing also drops the follow-up
 * state kept for those entries. Filter walks the enabled entries in order under a lock on the
 * manager. An entry hit on its rising or falling edge with a follow-up packet count arms a
 * counter, and its action applies only after that many later packages. Save and Load convert the
 * list to and from SOAP XML text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using ApplicationSettings;
using CanComm.Filter.Collections;
using CommBase.Filter;

namespace CanComm.Filter
{
	public class FilterManager : IFilterManager
	{
		/// <summary>
		/// Ordered list whose positions set evaluation priority in Filter; its events are wired up
		/// in the constructor.
		/// </summary>
		private readonly FilterEntryCollection Filters = new FilterEntryCollection();

		/// <summary>
		/// Guards followUps, which both Filter and the removal and clear handlers change.
		/// </summary>
		private readonly object followUpsAccessLocker = new object();
		//synchronized access
		private readonly Dictionary<FilterEntry, FollowUpEntry> followUps = new Dictionary<FilterEntry, FollowUpEntry>();

		/// <summary>
		/// Guards followUpsFalling, the falling-edge counterpart of followUps.
		/// </summary>
		private readonly object followUpsFallingAccessLocker = new object();

		//synchronized access
		private readonly Dictionary<FilterEntry, FollowUpEntry> followUpsFalling =
			new Dictionary<FilterEntry, FollowUpEntry>();


		private string name = string.Empty;

		public FilterManager(string name, IFilterFactory filterFactory)
		{
			this.name = name;
			this.filterFactory = filterFactory;
			Filters.Modified += Filters_Modified;
			Filters.Inserted += OnFiltersInserted;
			Filters.Removed += OnFiltersRemoved;
			Filters.Cleared += OnFiltersCleared;
		}

		private void Filters_Modified(object sender, EventArgs e)
		{
			RaiseModified();
		}

		private ActiveCanInterface activeCanInterface = null;

		public ActiveCanInterface ActiveCanInterface
		{
			get { return activeCanInterface; }
			set
			{
				if (activeCanInterface != value)
				{
					activeCanInterface = value;
				}
			}
		}

		/// <summary> Number of filters on the list </summary>
		public int FilterCount => Filters.Count;

		/// <summary>
		/// Array copy taken under the manager lock, so callers can iterate it without holding the
		/// lock.
		/// </summary>
		public FilterEntry[] GetFiltersToArray()
		{
			lock (this)
			{
				return Filters.ToArray();
			}
		}

		public void RemoveFilters()
		{
			lock (this)
			{
				Filters.Clear();
			}
		}

		public void RemoveFilters(FilterEntry[] SelectedItems)
		{
			lock (this)
			{
				foreach (var filterEntry in SelectedItems) Filters.Remove(filterEntry);
			}
		}

		private void InsertFilters(int where, FilterEntry[] filterEntrys)
		{
			// where is incremented so the entries keep their given order; inserting A, B at 2 puts
			// A at 2 and B at 3.
			foreach (var filterEntry in filterEntrys) Filters.Insert(where++, filterEntry);
		}

		public void MoveFilters(int where, FilterEntry[] filterEntrys)
		{
			lock (this)
			{
				// Removal comes first so the target index refers to the list without the moved
				// entries; RemoveFilters takes this lock again, which the same thread may do.
				RemoveFilters(filterEntrys);
				InsertFilters(where, filterEntrys);
			}
		}

		public void MoveFilters(int dropIndex, FilterEntry dropFilter, FilterEntry[] filterEntrys)
		{
			// dropIndex : position neu

			lock (this)
			{
				RemoveFilters(filterEntrys);
				// With -1 the entries go to the front, at index 0; otherwise the index is replaced
				// by dropFilter's position after removal and the entries land just after it. For
				// example, moving D onto B in A, B, C, D finds B at 1 and inserts D at 2.
				if (dropIndex != -1)
					for (dropIndex = 0; dropIndex < FilterCount; dropIndex++)
						if (Filters[dropIndex] == dropFilter)
							break;

				InsertFilters(dropIndex + 1, filterEntrys);
			}
		}

		public void AddFilter(FilterEntry filter)
		{
			lock (this)
			{
				Filters.Add(filter);
			}
		}


		// Events from item list ----------------------------------------------------

		public event CollectionWithEvents.CollectionChange Inserted;
		public event CollectionWithEvents.CollectionClear Cleared;
		public event CollectionWithEvents.CollectionChange Removed;

		private void OnFiltersInserted(int index, object value)
		{
			if (Inserted != null)
				Inserted(index, value);
		}

		/// <summary>
		/// Discards any pending follow-up for the removed entry before notifying listeners, so a
		/// delayed action does not outlive the entry.
		/// </summary>
		private void OnFiltersRemoved(int index, object value)
		{
			lock (followUpsAccessLocker)
			{
				if (value is FilterEntry key && followUps.ContainsKey(key))
				{
					followUps.Remove(key);
				}
			}

			lock (followUpsFallingAccessLocker)
			{
				if (value is FilterEntry key && followUpsFalling.ContainsKey(key))
				{
					followUpsFalling.Remove(key);
				}
			}

			if (Removed != null)
				Removed(index, value);
		}

		private void OnFiltersCleared()
		{
			lock (followUpsAccessLocker)
			{
				followUps.Clear();
			}

			lock (followUpsFallingAccessLocker)
			{
				followUpsFalling.Clear();
			}

			if (Cleared != null)
				Cleared();
		}

		// Eigene Events --------------------------------------------

		public event EventHandler Modified;

		private void RaiseModified()
		{
			if (Modified != null)
				Modified(this, new EventArgs());
		}

		/// <summary>
		/// Pending delayed action for one entry: the action chosen when its edge fired, plus the
		/// number of packages seen since then.
		/// </summary>
		private class FollowUpEntry
		{
			public FollowUpEntry(FilterAction action)
			{
				FilterAction = action;
			}

			public int PacketCount { get; set; }
			public FilterAction FilterAction { get; }
		}

		// IFilterManager ------------------------------------------------------------

		private static Hashtable userData = new Hashtable();

		/// <summary>
		/// Static, so the table is shared by every manager and passed to each filter that is
		/// evaluated.
		/// </summary>
		public static Hashtable UserData => userData;

		public string Name => name;

		public FilterEntry LastMatchingFilterEntry { get; private set; } = null;

		/// <summary>
		/// Direct matches set bDefault to false and the no-match path sets it to true; returns from
		/// follow-ups leave it unchanged. additionalData carries the entry's log message when a
		/// comment or follow-up applies.
		/// </summary>
		public FilterAction Filter(CommBase.ICommPackage package, ref bool bDefault, out object additionalData)
		{
			additionalData = null;

			lock (this)
			{
				// One timestamp per call, so the inhibit checks and LastHit use the same instant.
				var now = DateTime.UtcNow;

				//
				// Alle zu filternden Nachrichten zu checken
				//
				foreach (FilterEntry entry in Filters)
				{
					//here only active filters
					if (!entry.Enabled) continue;

					//
					// Nachlauf berechnen
					//
					lock (followUpsAccessLocker)
					{
						if (followUps.Count > 0 && followUps.ContainsKey(entry))
						{
							//follow up action
							var fue = followUps[entry];
							// Counts this package toward the delay. With FollowupPacketCount 3,
							// the counter is armed on the hit and fires on the third later package
							// that reaches this entry.
							if (++fue.PacketCount >= entry.FollowupPacketCount)
							{
								var followupFilterAction = followUps[entry].FilterAction; //update followup filter accordingly
								additionalData = entry.LogMessage;
								followUps.Remove(entry); //terminate followup action   
								// A due Highlight recolours the package and evaluation goes on. A
								// due comment returns only when comments are shown and otherwise
								// falls through to normal matching. Any other action is returned
								// directly.
								if (followupFilterAction == FilterAction.Highlight)
									package.BrushIndex = (int)entry.Color;
								else if (followupFilterAction == FilterAction.LogFilterComment)
								{
									if (Settings.Instance.ShowCommentsInCanLog)
									{
										ActiveCanInterface?.CanLog.Comment(new TextCommentPacket
										{
											Message = entry.LogMessage
										});
										return followupFilterAction;
									}
								}
								else
									return followupFilterAction;
							}
						}
					}

					lock (followUpsFallingAccessLocker)
					{
						// Same as above for the falling edge, using FollowupPacketCountFalling and
						// ColorSetting.
						if (followUpsFalling.Count > 0 && followUpsFalling.ContainsKey(entry))
						{
							//follow up action
							var fue = followUpsFalling[entry];
							if (++fue.PacketCount >= entry.FollowupPacketCountFalling)
							{
								var followupFilterAction =
									followUpsFalling[entry].FilterAction; //update followup filter accordingly
								additionalData = entry.LogMessage;
								followUpsFalling.Remove(entry); //terminate followup action   
								if (followupFilterAction == FilterAction.Highlight)
									package.BrushIndex = (int)entry.ColorSetting;
								else if (followupFilterAction == FilterAction.LogFilterComment)
								{
									if (Settings.Instance.ShowCommentsInCanLog)
									{
										ActiveCanInterface?.CanLog.Comment(new TextCommentPacket
										{
											Message = entry.LogMessage
										});
										return followupFilterAction;
									}
								}
								else
									return followupFilterAction;
							}
						}
					}

					var filter_do = entry.Do;
					var filter_color = entry.Color;

					if (entry.NeedCanInterface != null)
					{
						entry.NeedCanInterface.SetCanInterface(ActiveCanInterface);
					}

					//Zu-Schalt-Filter euinmal pro Nachricht
					if (entry.SuppressAll)
					{
						// While suppress-all holds, the action becomes DoNothing. The block below
						// then runs even without a match and returns DoNothing, which ends
						// evaluation for this package.
						if (entry.FilterCanSuppressAll != null && entry.FilterCanSuppressAll.IsSuppressAllActive())
							filter_do = FilterAction.DoNothing;
					}

					// With InhibitTime 500 and a hit 200 ms earlier this is true, and the filter
					// is told to suppress its rising edge.
					var inhibitTimeDone = entry.InhibitTime > 0 &&
					                      (now - entry.LastHit).TotalMilliseconds < entry.InhibitTime;
					if (inhibitTimeDone)
					{
						if (entry.FilterCanSuppressRising != null)
						{
							entry.FilterCanSuppressRising.SuppressRising(true);
						}
					}

					var triggered = entry.Filter.Filter(package, userData);

					// Overwritten for every evaluated entry, so after Filter it reflects the last
					// entry whose filter ran.
					LastMatchingFilterEntry = triggered ? entry : null;

					if (triggered || filter_do == FilterAction.DoNothing)
					{
						//Zu-Schalt-Filter wenns noch angeschaltet ist
						if (!(entry.SuppressAll && (entry.FilterCanSuppressAll?.IsSuppressAllActive() ?? false)))
							filter_do = entry.Do;

						bool? risingDone = null;

						if (triggered)
						{
							//Multi Handling
							if (entry.FilterMultiActions != null)
							{
								//Flankenunterscheidung
								switch (entry.FilterMultiActions.GetActionIndex())
								{
									//0: steigend   1: fallend dann do2 usw
									case 0:
										// Index 0 is the rising edge: primary action and colour,
										// with follow-up via FollowupPacketCount.
										risingDone = false;
										filter_do = entry.Do; //hier ggf default
										filter_color = entry.Color;
										if (entry.WriteEdgeChangesToCanLog)
										{
											ActiveCanInterface?.CanLog.Comment(
												new TextCommentPacket { Message = "--- rising edge" });
										}

										break;
									case 1:
										// Index 1 is the falling edge: second action and
										// ColorSetting, with follow-up via
										// FollowupPacketCountFalling.
										risingDone = true;
										filter_do = entry.Do2;
										filter_color = entry.ColorSetting;
										if (entry.WriteEdgeChangesToCanLog)
										{
											ActiveCanInterface?.CanLog.Comment(
												new TextCommentPacket { Message = "--- falling edge" });
										}

										break;
									// Other indices leave risingDone null, so no follow-up is
									// armed.
									default:
										filter_do = entry.Do; //default
										break;
								}
							}

							//Zaehlen, auch SetOutput beim Break
							if (filter_do != FilterAction.HaltEvaluation)
							{
								// HaltEvaluation matches are neither counted nor timestamped, so
								// they do not feed the inhibit time.
								entry.Hits++;
								entry.LastHit = now;
							}

							//Nachlauf setzen
							if (risingDone == false && entry.FollowupPacketCount > 0)
							{
								lock (followUpsAccessLocker)
								{
									// Arming replaces any pending follow-up for this entry; the
									// action is deferred and evaluation moves on to the next
									// entry.
									followUps[entry] = new FollowUpEntry(filter_do);
								}

								continue;
							}

							if (risingDone == true && entry.FollowupPacketCountFalling > 0)
							{
								lock (followUpsFallingAccessLocker)
								{
									followUpsFalling[entry] = new FollowUpEntry(filter_do);
								}

								continue;
							}
						}

						// Highlight only colours the package and lets later entries decide. A
						// comment is logged, or becomes LogHide when comments are off. Anything
						// else is returned directly.
						switch (filter_do)
						{
							case FilterAction.Highlight:
								package.BrushIndex = (int)filter_color;
								continue;
							case FilterAction.LogFilterComment:
								additionalData = entry.LogMessage;
								if (!Settings.Instance.ShowCommentsInCanLog)
									filter_do = FilterAction.LogHide; //spart noch ein bisschen Zeit
								else
								{
									ActiveCanInterface?.CanLog.Comment(new TextCommentPacket
									{
										Message = entry.LogMessage
									});
								}

								break;
						}

						bDefault = false;
						return filter_do;
					}
				}
			}

			// No entry decided, so the package is shown and the caller learns that the default
			// applied.
			bDefault = true;
			return FilterAction.LogShow;
		}

		private IFilterFactory filterFactory = null;

		public IFilterFactory FilterFactory => filterFactory;

		/// <summary>
		/// Serializes a snapshot of the list with SoapFormatter and returns the bytes decoded as
		/// UTF-8 text.
		/// </summary>
		public string Save()
		{
			var stream = new System.IO.MemoryStream();
			var formatter = new SoapFormatter();
			var filters = GetFiltersToArray();
			formatter.Serialize(stream, filters);
			return new UTF8Encoding().GetString(stream.ToArray());
		}

		public void Load(string filter)
		{
			var serFormatter = new SoapFormatter();

			// A binder from the factory, when one is offered, controls which types deserialization
			// resolves.
			if (FilterFactory is IFilterFactoryCustomFiles)
				serFormatter.Binder = ((IFilterFactoryCustomFiles)FilterFactory).FilterBinder;

			var streamRead = new System.IO.MemoryStream(new UTF8Encoding().GetBytes(filter));
			var filters = (FilterEntry[])serFormatter.Deserialize(streamRead);

			// Loaded entries are appended after the existing ones, each first bound to the factory
			// through PostSerialize.
			lock (this)
			{
				foreach (var entry in filters)
				{
					entry.PostSerialize(FilterFactory);
					Filters.Add(entry);
				}
			}
		}

		#region IFilterManager_Members

		bool IFilterManager.HasActiveFilters => HasActivatedFilters(true);

		bool IFilterManager.HasDeactiveFilters => HasActivatedFilters(false);

		/// <summary>
		/// True if any entry's Enabled equals the argument; an empty list gives false for both
		/// queries.
		/// </summary>
		bool HasActivatedFilters(bool enabled)
		{
			foreach (FilterEntry filterEntry in Filters) if (filterEntry.Enabled == enabled) return true;
			return false;
		}

		void IFilterManager.DeactivateAll()
		{
			SetAllEnabled(false);
		}

		void IFilterManager.ActivateAll()
		{
			SetAllEnabled(true);
		}

		/// <summary>
		/// Modified is raised once after all entries have been changed, not once per entry.
		/// </summary>
		void SetAllEnabled(bool enable)
		{
			foreach (FilterEntry filterEntry in Filters) filterEntry.Enabled = enable;
			RaiseModified();
		}

		#endregion

		/// <summary>
		/// Clears only the hit counts; LastHit and pending follow-ups stay as they are.
		/// </summary>
		public void ResetCounters()
		{
			foreach (FilterEntry filterEntry in Filters)
			{
				filterEntry.Hits = 0;
			}
		}
	}
}
