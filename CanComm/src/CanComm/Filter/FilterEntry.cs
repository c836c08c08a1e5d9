using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using System.Globalization;
using ControlsBase;
using CommBase;
using CommBase.Filter;
using ApplicationSettings;
using static CanComm.Filter.FilterLoader;
using CanUserFilter;

namespace CanComm.Filter
{
	/// <summary>
	/// Stores Data for a single filter entry
	/// </summary>
	[Serializable()]
	public class FilterEntry : ISerializable, IHaveProperties
	{
        /// <summary>
        /// Factory used to create the filter dlls
        /// </summary>
        [NonSerialized]
        private IFilterFactory filterFactory;

        /// <summary>
        /// Filter Action
        /// </summary>
		private FilterAction _do = FilterAction.PassThru;

        /// <summary>
        /// Filter action on falling edge
        /// </summary>
        private FilterAction _do2 = FilterAction.PassThru;

		/// <summary>
		/// Filter Enabled?
		/// </summary>
		private bool enabled = true;

        /// <summary>
        /// Event Args for FilterEntryEvent
        /// </summary>
        public class FilterEntryEventArgs : EventArgs
        {
            /// <summary>
            /// Data that has been changed
            /// </summary>
            public ChangedEle Changed;

            /// <summary>
            /// Data that has changed
            /// </summary>
            public enum ChangedEle
            {
                /// <summary>
                /// Filter has changed
                /// </summary>
                Filter,

                /// <summary>
                /// Do has changed
                /// </summary>
                Do,

                /// <summary>
                /// Enabled has changed
                /// </summary>
                Enabled,

                /// <summary>
                /// Hits has changed
                /// </summary>
                Hits,

                /// <summary>
                /// Line Color has changed
                /// </summary>
                Color,

                /// <summary>
                /// Falling Line Color has changed
                /// </summary>
                ColorSetting,

                /// <summary>
                /// Do2 has changed
                /// </summary>
                Do2,

                /// <summary>
                /// Suppress  Setting has changed
                /// </summary>
                SuppressAll,

                /// <summary>
                /// Inhibit Time Setting has changed
                /// </summary>
                InhibitTime,

                /// <summary>
                /// Last Hit Time Setting has changed
                /// </summary>
                LastHit,

                /// <summary>
                /// FollowupPacketCount Setting has changed
                /// </summary>
                FollowupPacketCount,

                /// <summary>
                /// FollowupPacketCountFalling Setting has changed
                /// </summary>
                FollowupPacketCountFalling,

                /// <summary>
                /// Log Message Setting has changed
                /// </summary>
                LogMessage,

                /// <summary>
                /// Log message setting has changed
                /// </summary>
                WriteEdgeChangesToCanLog,
            }

            /// <summary>
            /// FilterEntry Event Args
            /// </summary>
            /// <param name="changed">Data that changed</param>
            public FilterEntryEventArgs(ChangedEle changed)
            {
                Changed = changed;
            }
        }
        /// <summary>
        /// FilterEntryDelegate
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="args">EvenArgs</param>
        public delegate void FilterEntryDelegate(FilterEntry sender, FilterEntryEventArgs args);
        /// <summary>
        /// FilterEntry Event
        /// </summary>
        public event FilterEntryDelegate ChangedEvent;

        /// <summary>
        /// Raises the Changed Event
        /// </summary>
        /// <param name="args"></param>
        private void RaiseChangedEvent(FilterEntryEventArgs args)
        {
            // Every setter calls this only after its value actually changed. Without subscribers
            // nothing is raised.
            if (ChangedEvent != null) ChangedEvent(this, args);
        }

        /// <summary>
		/// Filter in use
		/// </summary>
		private IFilter filter;

        /// <summary>
        /// Filter in use
        /// </summary>
        public IFilter Filter
        {
            get => filter;
            // This setter raises no ChangedEvent; SetFilter adds the Filter notification for
            // changes made through the property grid.
            set
            {
                filter = value;
                // The capability properties are derived here. Every path that changes the filter,
                // including both constructors and CreateFilter, goes through this setter rather
                // than the field.
                FilterAnyCan = filter as CFilterAnyCan;
                // Assigned only for a CFilterAnyCan. Each one is null when FilterObject does not
                // implement that interface.
                if (FilterAnyCan != null)
                {
                    FilterCanSuppressAll = FilterAnyCan.FilterObject as IFilterCanSuppressAll;
                    FilterCanSuppressRising = FilterAnyCan.FilterObject as IFilterCanSuppressRising;
                    FilterMultiActions = FilterAnyCan.FilterObject as IFilterMultiActions;
                    NeedCanInterface = FilterAnyCan.FilterObject as INeedCanInterface;
                }
            }
        }

        /// <summary>
        /// Filter in use as a can filter, or null
        /// </summary>
        public CFilterAnyCan FilterAnyCan { get; private set; }

        /// <summary>
        /// Filter Action
        /// </summary>
        public FilterAction Do
		{
			get
			{
				return _do;
			}
			set
			{
				// An unchanged value returns early, so no event is raised and the stored colour is
				// kept.
				if (_do == value) return;
				_do = value;
                if (_do != FilterAction.CanIdColor)
                {
                    // The colour is reset through the field, so leaving CanIdColor raises only the
                    // Do event and no Color event. Switching to CanIdColor keeps whatever colour
                    // is already stored.
                    color = ColorName.Standard;
                }
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.Do));
			}
		}

        /// <summary>
        /// Falling Line Filter Action
        /// </summary>
        public FilterAction Do2
        {
            get
            {
                return _do2;
            }
            set
            {
                if (_do2 == value) return;
                _do2 = value;

                if (_do2 != FilterAction.CanIdColor)
                {
                    // Same rule for the falling edge: leaving CanIdColor resets colorSetting to
                    // Standard without a ColorSetting event.
                    colorSetting = ColorName.Standard;
                }

                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.Do2));
            }
        }

        /// <summary>
        /// Filter Enabled?
        /// </summary>
        public bool Enabled
        {
			get
			{
				return enabled;
			}
			set
			{
				if (enabled == value) return;
				enabled = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.Enabled));
			}
		}

        /// <summary>
        /// Filter Object supports suppress all messages when a single message is low
        /// </summary>
        public IFilterCanSuppressAll FilterCanSuppressAll { get; private set; }

        /// <summary>
        /// Filter object supports cooling down specific message times
        /// </summary>
        public IFilterCanSuppressRising FilterCanSuppressRising { get; private set; }

        /// <summary>
        /// Filter object supports Multi Actions for Up & Down Signals
        /// </summary>
        public IFilterMultiActions FilterMultiActions { get; private set; }

        /// <summary>
        /// Filter interface used to access CanInterface data
        /// </summary>
        public INeedCanInterface NeedCanInterface { get; private set; }

        /// <summary>
		/// Filter Object suppresses all cans while one is low (this filter entry)
		/// </summary>
		private bool suppressAll;

        /// <summary>
        /// Filter Object suppresses all cans while one is low
        /// </summary>
        public bool SuppressAll
        {
            get
            {
                return suppressAll;
            }
            set
            {
                if (suppressAll == value) return;
                suppressAll = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.SuppressAll));
            }
        }

        /// <summary>
		/// Filter object in inhibit count down
		/// </summary>
		private int inhibitTime;

        /// <summary>
        /// Filter object in inhibit count down
        /// </summary>
        public int InhibitTime
        {
            get
            {
                return inhibitTime;
            }
            set
            {
                if (inhibitTime == value) return;
                inhibitTime = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.InhibitTime));
            }
        }

        /// <summary>
		/// Number of followup packets to change
		/// </summary>
		private int followupPacketCount;

        /// <summary>
        /// Number of followup packets to change
        /// </summary>
        public int FollowupPacketCount
        {
            get
            {
                return followupPacketCount;
            }
            set
            {
                if (followupPacketCount == value) return;
                followupPacketCount = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.FollowupPacketCount));
            }
        }

        /// <summary>
        /// Number of followup packets to change when falling
        /// </summary>
        private int followupPacketCountFalling;

        /// <summary>
        /// Number of followup packets to change when falling
        /// </summary>
        public int FollowupPacketCountFalling
        {
            get
            {
                return followupPacketCountFalling;
            }
            set
            {
                if (followupPacketCountFalling == value) return;
                followupPacketCountFalling = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.FollowupPacketCountFalling));
            }
        }

        /// <summary>
		/// Filter Message String (may be used by certain filter dlls only if needed) Favor using IFilter Protocol and FilterInstanceData
		/// </summary>
		private string logMessage;

        /// <summary>
        /// Filter Message could be logged or spoken by filter dll
        /// </summary>
        public string LogMessage
        {
            get
            {
                return logMessage;
            }
            set
            {
                if (logMessage == value) return;
                logMessage = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.LogMessage));
            }
        }

        /// <summary>
		/// Write Filters Edge Changes to Can Log
		/// </summary>
		private bool writeEdgeChangesToCanLog;

        /// <summary>
        /// Write Filters Edge Changes to Can Log
        /// </summary>
        public bool WriteEdgeChangesToCanLog
        {
            get
            {
                return writeEdgeChangesToCanLog;
            }
            set
            {
                if (writeEdgeChangesToCanLog == value) return;
                writeEdgeChangesToCanLog = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.WriteEdgeChangesToCanLog));
            }
        }


        /// <summary>
		/// Number of hits filter has seen
		/// </summary>
		[NonSerialized]
		private int hits = 0;

        /// <summary>
        /// Number of hits filter has seen
        /// </summary>
        public int Hits
        {
            get
            {
                return hits;
            }
            set
            {
                // Hits is not serialized, so it starts again at 0 after loading.
                if (hits == value) return;
                hits = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.Hits));
            }
        }

        /// <summary>
        /// Last Hit Time
        /// </summary>
        private DateTime lastHit;

        /// <summary>
        /// Last Hit Time
        /// </summary>
        public DateTime LastHit
        {
            get
            {
                return lastHit;
            }
            set
            {
                if (lastHit == value) return;
                lastHit = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.LastHit));
            }
        }

        /// <summary>
        /// Store the color the line should exhibit
        /// </summary>
        private ColorName color;

        /// <summary>
        /// Store the color the line should exhibit
        /// </summary>
        public ColorName Color
        {
            get
            {
                return color;
            }
            set
            {
                if (color == value) return;
                color = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.Color));
            }
        }

        /// <summary>
        /// Store the color the line should exhibit
        /// </summary>
        private ColorName colorSetting;

        /// <summary>
        /// Store the color the line should exhibit
        /// </summary>
        public ColorName ColorSetting
        {
            get
            {
                return colorSetting;
            }
            set
            {
                if (colorSetting == value) return;
                colorSetting = value;
                RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.ColorSetting));
            }
        }

        /// <summary>
		/// Build instance of a filter entry
		/// </summary>
		/// <param name="filterFactory">Factory use to Create the filter dlls</param>
		/// <param name="filter">An instance of the filter</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "<Pending>")]
        public FilterEntry(IFilterFactory filterFactory, IFilter filter)
		{
			// Assigned through the property so the capability interfaces are derived at
			// construction.
			this.Filter = filter;
			this.filterFactory = filterFactory;
		}

		/// <summary>
		/// Called after serialize to set filter
		/// </summary>
		/// <param name="filterFactory">filter factory</param>
		public void PostSerialize(IFilterFactory filterFactory)
		{
			// Restores the factory, which is not serialized. CreateFilter and the filter name
			// drop-down read it.
			this.filterFactory = filterFactory;
		}

		/// <summary>
		/// Sets the filter for this entry. Note: this is so the nested propertybag can change the filter
		/// see property page for code that uses. Generally, the code
		/// should actually look like: myentry.Filter = new FilterName()
		/// </summary>
		/// <param name="filter">the filter</param>
        private void SetFilter(IFilter filter)
		{
			Filter = filter;
            RaiseChangedEvent(new FilterEntryEventArgs(FilterEntryEventArgs.ChangedEle.Filter));
		}
		/// <summary>
		/// Replaces filter object with another filter object of same name passed as string
		/// </summary>
		/// <param name="name">string of new object</param>
		/// <returns>true if successful</returns>
		public bool CreateFilter(string name)
		{
			// Returns false, keeping the current filter and its settings, when the factory knows
			// no filter by this name.
			IFilter newFilter = filterFactory.Create(name);
			if (newFilter == null)
				return false; // could not find filter in list
			// Settings are copied before the swap so that parameters sharing a name and type carry
			// over from the old filter to the new one.
			PropertyBag.XChangeSettings(newFilter, Filter);
			// Goes through SetFilter rather than the property so subscribers get a Filter change
			// notification.
			SetFilter(newFilter);
			return true;
		}

        /// <summary>
        /// Get property information
        /// </summary>
        public CanPropertyBag Property
        {
            get
            {
                // A new bag is built on each read, so its rows match the filter and actions
                // current at the time of the call.
                return new PropertyBag(this);
            }
        }

        #region ISerializable Members
        /// <summary>
		/// Serialize constructor
		/// </summary>
		/// <param name="info">Used to store serialized info</param>
		/// <param name="context">Serialize context</param>
		protected FilterEntry(SerializationInfo info, StreamingContext context)
		{
			// filter, _do and enabled are read without a guard, so a stream lacking any of them
			// fails to load. Every later key is optional. When a key is absent, the exception is
			// swallowed and the field keeps its initial value; for example _do2 stays PassThru and
			// inhibitTime stays 0. Values go straight into the fields, so no events fire and the
			// Do/Do2 colour reset is not applied.
			Filter = (IFilter)info.GetValue("filter", typeof(IFilter));
			// Filter above is set through the property so the capability interfaces are derived
			// again after loading. filterFactory is not restored here, so PostSerialize has to run
			// before CreateFilter or the filter name drop-down is used.
			_do = (FilterAction)info.GetInt32("_do");
			enabled = (bool)info.GetValue("enabled", typeof(bool));
			try
			{
				color = (ColorName)info.GetInt32("color");
			}
			catch { }

			try
			{
				colorSetting = (ColorName)info.GetInt32("colorSetting");
			}
			catch { }

			try
			{
				_do2 = (FilterAction)info.GetInt32("_do2");
			}
			catch { }

			try
			{
				suppressAll = (bool)info.GetValue("suppressAll", typeof(bool));
			}
			catch { }

			try
			{
				inhibitTime = (int)info.GetValue("inhibitTime", typeof(int));
			}
			catch { }

			try
			{
				followupPacketCount = (int)info.GetValue("followupPacketCount", typeof(int));
			}
			catch { }

			try
			{
				followupPacketCountFalling = (int)info.GetValue("followupPacketCountFalling", typeof(int));
			}
			catch { }

			try
			{
				logMessage = (string)info.GetValue("logMessage", typeof(string));
			}
			catch { }

			try
			{
				writeEdgeChangesToCanLog = (bool)info.GetValue("writeEdgeChangesToCanLog", typeof(bool));
			}
			catch { }
		}
		/// <summary>
		/// Gets object data to be serialized
		/// </summary>
		/// <param name="info">Used to store serialized info</param>
		/// <param name="context">Serialize context</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage",
            "CA2236:CallBaseClassMethodsOnISerializableTypes",
            Justification = "No really.")]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Keys must match the names read by the serialization constructor. Only these twelve
			// values are written, so after loading Hits is 0, LastHit is the DateTime default and
			// there are no ChangedEvent subscribers.
			info.AddValue("filter", Filter);
			// The enums are stored as numbers: Mono's SOAP reader loses enum values of ISerializable
			// objects (they read back as 0).
			info.AddValue("_do", (int)_do);
			info.AddValue("_do2", (int)_do2);
			info.AddValue("enabled", enabled);
			info.AddValue("color", (int)color);
			info.AddValue("colorSetting", (int)colorSetting);
			info.AddValue("suppressAll", suppressAll);
			info.AddValue("inhibitTime", inhibitTime);
			info.AddValue("followupPacketCount", followupPacketCount);
			info.AddValue("followupPacketCountFalling", followupPacketCountFalling);
			info.AddValue("logMessage", logMessage);
			info.AddValue("writeEdgeChangesToCanLog", writeEdgeChangesToCanLog);
		}
		#endregion

		#region Property bag
		/// <summary>
		/// PropertyBag used to edit the filter entry in a property grid
		/// </summary>
		private class PropertyBag : CanPropertyBag
		{
            /// <summary>
            /// Access to FilterEntry
            /// </summary>
            private FilterEntry filterEntry;

            /// <summary>
            /// Create an instance of the property bag
            /// </summary>
            /// <param name="filterEntry">Access to FilterEntry</param>
            public PropertyBag(FilterEntry filterEntry)
			{
				// The rows offered depend on the filter's capabilities and on the actions, which
				// is why OnSetValue builds a new bag after changing either. Example: a
				// FilterObject supporting multiple actions and suppress all, with Do set to
				// CanIdColor and Do2 to PassThru, gets the rows filter, action1, action2,
				// writeEdgeChangesToCanLog, discardAllWhileLow, enabled, color, inhibitTime,
				// followupPacketCount and followupPacketCountFalling. These are followed by the
				// parameter object's members.
				this.filterEntry = filterEntry;
				PropertySpec ps = new PropertySpec(RM.GetString("properties.filter"), typeof(string),
					RM.GetString("properties.misc"), RM.GetString("properties.desc.filter") + GetComment(filterEntry.Filter.ParameterObject.GetType()), null);
				// The row value is the FilterEntry itself (see OnGetValue). This converter turns
				// it into the filter name and offers the factory's names as the choices.
				ps.ConverterTypeName = typeof(FilterNameConverter).AssemblyQualifiedName;
				Properties.Add(ps);

                // does (new) filter support multiple actions
                CFilterAnyCan filterAnyCan = filterEntry.Filter as CFilterAnyCan;
                bool multiAction = false;
                if (filterAnyCan != null)
                {
                    if (filterAnyCan.FilterObject is IFilterMultiActions)
                    {
                        Properties.Add(new PropertySpec(RM.GetString("properties.action1"),
                            typeof(FilterAction), RM.GetString("properties.misc"), RM.GetString("properties.desc.action1"), null));
                        Properties.Add(new PropertySpec(RM.GetString("properties.action2"),
                            typeof(FilterAction), RM.GetString("properties.misc"), RM.GetString("properties.desc.action2"), null));
                        Properties.Add(new PropertySpec(RM.GetString("properties.writeEdgeChangesToCanLog"),
                            typeof(bool), RM.GetString("properties.misc"), RM.GetString("properties.desc.writeEdgeChangesToCanLog"), null));
                        multiAction = true;
                    }

                    // suppress all support
                    if (filterAnyCan.FilterObject is IFilterCanSuppressAll)
                    {
                        Properties.Add(new PropertySpec(RM.GetString("properties.discardAllWhileLow"), typeof(bool),
                            RM.GetString("properties.misc"), RM.GetString("properties.desc.discardAllWhileLow"), null));
                    }
                }

                // Multi-action filters show action1 and action2 instead of this row. Both action
                // and action1 map to Do.
                if (!multiAction)
                {
                    Properties.Add(new PropertySpec(RM.GetString("properties.action"), typeof(FilterAction),
                        RM.GetString("properties.misc"), RM.GetString("properties.desc.action"), null));
                }

                Properties.Add(new PropertySpec(RM.GetString("properties.enabled"), typeof(bool),
					RM.GetString("properties.misc"), RM.GetString("properties.desc.enabled"), null));

                // Colour rows appear only while the matching action is CanIdColor.
                if (filterEntry.Do == FilterAction.CanIdColor)
                {
                    Properties.Add(new PropertySpec(RM.GetString("properties.color"), typeof(ColorName),
                        RM.GetString("properties.misc"), RM.GetString("properties.desc.color"), null));
                }

                if (filterEntry.Do2 == FilterAction.CanIdColor)
                {
                    Properties.Add(new PropertySpec(RM.GetString("properties.colorFalling"), typeof(ColorName),
                        RM.GetString("properties.misc"), RM.GetString("properties.desc.colorFalling"), null));
                }

                Properties.Add(new PropertySpec(RM.GetString("properties.inhibitTime"), typeof(int),
                    RM.GetString("properties.misc"), RM.GetString("properties.desc.inhibitTime"), null));
                Properties.Add(new PropertySpec(RM.GetString("properties.followupPacketCount"), typeof(int),
                    RM.GetString("properties.misc"), RM.GetString("properties.desc.followupPacketCount"), null));
                // The falling-edge follow-up count is offered only when the filter supports
                // multiple actions.
                if (multiAction)
                {
                    Properties.Add(new PropertySpec(RM.GetString("properties.followupPacketCountFalling"), typeof(int),
                        RM.GetString("properties.misc"), RM.GetString("properties.desc.followupPacketCountFalling"), null));
                }
                // The log message row appears only when Do is FilterProtocol.
                if (filterEntry.Do == FilterAction.FilterProtocol)
                {
                    Properties.Add(new PropertySpec(RM.GetString("properties.logMessage"), typeof(string),
                        RM.GetString("properties.misc"), RM.GetString("properties.desc.logMessage"), 
                        RM.GetString("properties.logMessage")));
                }

                // Public fields are listed before public properties, all under the settings
                // category. A converter is attached to properties only.
                if (filterEntry.Filter.ParameterObject != null)
				{
					// get fields
					foreach(FieldInfo field in filterEntry.Filter.ParameterObject.GetType().GetFields())
						Properties.Add(new PropertySpec(field.Name, field.FieldType, RM.GetString("properties.settings"), GetComment(field)));

					// then properties
					foreach(PropertyInfo prop in filterEntry.Filter.ParameterObject.GetType().GetProperties())
					{
                        // The parameter property named like the properties.name resource is never
                        // shown, and XChangeSettings never copies it.
                        if (prop.Name == RM.GetString("properties.name"))
                            continue;

						PropertySpec p = new PropertySpec(prop.Name, prop.PropertyType,
							RM.GetString("properties.settings"), GetComment(prop));
						p.Converter = GetConverter(prop);
						Properties.Add(p);
					}
				}
			}
			#region Property Comment & Converter
			/// <summary>
			/// Get the comment for a Field or Properties
			/// </summary>
			/// <param name="member">Field or Properties as reflection</param>
			/// <returns>Comment as string or null if none</returns>
			string GetComment(MemberInfo member)
			{
				// Inherited attributes are included. The first DescriptionAttribute found wins,
				// and null leaves the row without a description.
				object [] attr = member.GetCustomAttributes(true);
				if (attr != null)
				{
					foreach (object att in attr)
						if (att is System.ComponentModel.DescriptionAttribute)
							return ((System.ComponentModel.DescriptionAttribute)att).Description;
				}
				return null;
			}
			/// <summary>
			/// Get the converter used for a Field or Properties
			/// </summary>
			/// <param name="member">Field or Properties as reflection</param>
			/// <returns>Converter name or null if none</returns>
			System.ComponentModel.TypeConverter GetConverter(MemberInfo member)
			{
				object [] attr = member.GetCustomAttributes(true);
				if (attr != null)
				{
					foreach (object att in attr) 
					{
						if (att is System.ComponentModel.TypeConverterAttribute)
						{
							// Only the first TypeConverterAttribute is used.
							string converterTypeName = ((System.ComponentModel.TypeConverterAttribute)att).ConverterTypeName;
							// Note: we need to call assemblylookup on the assemlby for the member passed in. 
							// the callback function my return the calling assembly which is not what we need.
							return GetAssemblyQualifiedName(member, converterTypeName);
						}
					}
				}
				return null;
			}
			/// <summary>
			/// Get Assembly qualified name. This prevents the assembly resolve from getting the calling assemlby
			/// and instead gives the assembly of type passed in
			/// </summary>
			/// <param name="member">member passed in</param>
			/// <param name="converter">converter name</param>
			/// <returns></returns>
			System.ComponentModel.TypeConverter GetAssemblyQualifiedName(MemberInfo member, string converter)
			{
				// CreateInstance returns null when the type name is not found in this assembly,
				// which leads to the fallback below.
				Assembly assembly = member.DeclaringType.Assembly;
				object obj =  assembly.CreateInstance(converter);
				if (obj == null)
				{
					// The fallback is the assembly that called this method, here the one holding
					// this class.
					assembly = Assembly.GetCallingAssembly();
					obj = assembly.CreateInstance(converter);
				}
				// Null when neither assembly has the type. The cast throws if the created object
				// is not a TypeConverter.
				return obj == null ? null :
					(System.ComponentModel.TypeConverter) obj;
			}
			#endregion
			#region Get/Set Property Value
			/// <summary>
			/// Gets the value for a property
			/// </summary>
			/// <param name="e">propert spec</param>
			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				string name = e.Property.Name;
				// The properties.filter row yields the entry rather than a string so that
				// FilterNameConverter can reach the factory through it.
				if (name == RM.GetString("properties.filter"))
					e.Value = filterEntry;
				else if (name == RM.GetString("properties.enabled"))
					e.Value = filterEntry.Enabled;
				else if (name == RM.GetString("properties.action") || name == RM.GetString("properties.action1"))
					e.Value = filterEntry.Do;
				else if (name == RM.GetString("properties.action2"))
					e.Value = filterEntry.Do2;
                else if (name == RM.GetString("properties.writeEdgeChangesToCanLog"))
                    e.Value = filterEntry.WriteEdgeChangesToCanLog;
                else if (name == RM.GetString("properties.discardAllWhileLow"))
                    e.Value = filterEntry.SuppressAll;
                else if (name == RM.GetString("properties.color"))
                    e.Value = filterEntry.Color;
                else if (name == RM.GetString("properties.colorFalling"))
                    e.Value = filterEntry.ColorSetting;
                else if (name == RM.GetString("properties.inhibitTime"))
                    e.Value = filterEntry.InhibitTime;
                else if (name == RM.GetString("properties.followupPacketCount"))
                    e.Value = filterEntry.FollowupPacketCount;
                else if (name == RM.GetString("properties.followupPacketCountFalling"))
                    e.Value = filterEntry.FollowupPacketCountFalling;
                else if (name == RM.GetString("properties.logMessage"))
                    e.Value = filterEntry.LogMessage;
                else if (filterEntry.Filter.ParameterObject != null)
                {
                    // Names not matched above are looked up on the parameter object, fields first
                    // and then properties. An unknown name leaves e.Value as it was.
                    object filter = filterEntry.Filter.ParameterObject;
                    bool found = false;

                    // try fields
                    foreach (FieldInfo field in filter.GetType().GetFields())
                        if (field.Name == e.Property.Name)
                        {
                            e.Value = field.GetValue(filter);
                            found = true;
                            break;
                        }

                    // then properties
                    foreach (PropertyInfo prop in filter.GetType().GetProperties())
                        if (prop.Name == e.Property.Name)
                        {
                            e.Value = prop.GetValue(filter, null);
                            found = true;
                            break;
                        }
                }

                // allow base to finish setting the new value too
                base.OnGetValue(e);
			}

			/// <summary>
			/// Sets a property value
			/// </summary>
			/// <param name="e">Contains the value to get</param>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Set Property")]
            protected override void OnSetValue(PropertySpecEventArgs e)
			{
				// Values are cast to the row's type, so a value of any other type throws
				// InvalidCastException.
				string name = e.Property.Name;
				if (name == RM.GetString("properties.filter"))
				{
                    // An unknown filter name leaves the filter, its settings and the current bag
                    // unchanged.
                    if (!filterEntry.CreateFilter((string)e.Value)) return;
                    // The new filter may bring different capabilities and parameters, so the grid
                    // gets a freshly built bag.
                    RaiseReplaced(new PropertyBag(filterEntry));
                }
                else if (name == RM.GetString("properties.enabled"))
					filterEntry.Enabled = (bool)e.Value;
				else if (name == RM.GetString("properties.action") || name == RM.GetString("properties.action1"))
				{
					// Changing an action can add or remove the colour and log message rows, so the
					// bag is rebuilt.
					filterEntry.Do = (FilterAction)e.Value;
                    RaiseReplaced(new PropertyBag(filterEntry));
				}
                else if (name == RM.GetString("properties.action2"))
                {
                    filterEntry.Do2 = (FilterAction)e.Value;
                    RaiseReplaced(new PropertyBag(filterEntry));
                }
                else if (name == RM.GetString("properties.writeEdgeChangesToCanLog"))
                    filterEntry.WriteEdgeChangesToCanLog = (bool)e.Value;
                else if (name == RM.GetString("properties.discardAllWhileLow"))
                    filterEntry.SuppressAll = (bool)e.Value;
                else if (name == RM.GetString("properties.color"))
                    filterEntry.Color = (ColorName)e.Value;
                else if (name == RM.GetString("properties.colorFalling"))
                    filterEntry.ColorSetting = (ColorName)e.Value;
                else if (name == RM.GetString("properties.inhibitTime"))
                    filterEntry.InhibitTime = (int)e.Value;
                else if (name == RM.GetString("properties.followupPacketCount"))
                    filterEntry.FollowupPacketCount = (int)e.Value;
                else if (name == RM.GetString("properties.followupPacketCountFalling"))
                    filterEntry.FollowupPacketCountFalling = (int)e.Value;
                else if (name == RM.GetString("properties.logMessage"))
                    filterEntry.LogMessage = (string)e.Value;
                else if (filterEntry.Filter.ParameterObject != null)
                {
                    object filter = filterEntry.Filter.ParameterObject;

                    // try fields first
                    foreach (FieldInfo field in filter.GetType().GetFields())
                        if (field.Name == e.Property.Name)
                        {
                            // A parameter member write raises PropertyChanged and returns before
                            // base.OnSetValue. The entry's ChangedEvent is not raised for these.
                            field.SetValue(filter, e.Value);
                            RaisePropertyChanged();
                            return;
                        }

                    // try properties
                    foreach (PropertyInfo prop in filter.GetType().GetProperties())
                        if (prop.Name == e.Property.Name)
                        {
                            prop.SetValue(filter, e.Value, null);
                            RaisePropertyChanged();
                            return;
                        }
                }
                // Also reached for the entry's own rows, after their setters have raised their own
                // events.
                base.OnSetValue(e);
			}

            /// <summary>
            /// Column editing is not supported
            /// </summary>
            /// <param name="column">Column to edit</param>
            /// <param name="text">Text to put in Column</param>
            public override void SetColumnValue(int column, string text)
            {
            }

            /// <summary>
            /// Transfer any settings matching between filters
            /// </summary>
            /// <param name="newFilter">New filter transfer to</param>
            /// <param name="oldFilter">Old filter transfer from</param>
            public static void XChangeSettings(IFilter newFilter, IFilter oldFilter)
            {
                // Neither ParameterObject may be null. Fields are copied first, then properties,
                // so a property setter that also writes a field overrides that field's copy. Field
                // values are assigned as they are, so a reference-typed value ends up shared by
                // both parameter objects.
                object oldParam = oldFilter.ParameterObject;
                object newParam = newFilter.ParameterObject;
                    // A member is copied only when both name and type match exactly. An int field
                    // X holding 5 gives 5 in the new object, while a long field X there keeps its
                    // own value.
                    foreach (FieldInfo oldField in oldParam.GetType().GetFields())
                    {
                        foreach (FieldInfo newField in newParam.GetType().GetFields())
                            if (newField.Name == oldField.Name &&
                                newField.FieldType == oldField.FieldType)
                            {
                                newField.SetValue(newParam, oldField.GetValue(oldParam));
                                break;
                            }
                    }

                // then properties
                foreach (PropertyInfo oldProp in oldParam.GetType().GetProperties())
                {
                    foreach (PropertyInfo newProp in newParam.GetType().GetProperties())
                        if (newProp.Name == oldProp.Name &&
                            oldProp.Name != RM.GetString("properties.name") &&
                            newProp.PropertyType == oldProp.PropertyType)
                        {
                            // Each matched property must be readable on the old object and
                            // writable on the new one, otherwise GetValue or SetValue throws.
                            newProp.SetValue(newParam, oldProp.GetValue(oldParam, null), null);
                            break;
                        }
                }
            }

            /// <summary>
            /// Converts filter names
            /// </summary>
            public class FilterNameConverter : StringConverter
            {
                /// <summary>
                /// Filter Name Converter used by ProperyBag using list of filter names from the filter factory
                /// </summary>
                /// <param name="context">Not Used</param>
                /// <param name="culture">Not Used</param>
                /// <param name="value">Filter Entry Class Instance</param>
                /// <param name="destinationType">Converting To</param>
                /// <returns></returns>
		        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    // The entry seen here is remembered for GetStandardValues. The name list is
                    // fetched once into a static cache that every converter instance shares,
                    // whichever entry filled it.
                    if (destinationType == typeof(string) && value is FilterEntry)
                    {
                        // get access to filter entry
                        filterEntry = (FilterEntry)value;

                        // only create a converter for values once
                        if (cachedSvc == null)
                            cachedSvc = new TypeConverter.StandardValuesCollection(filterEntry.filterFactory.GetNames());

                        return filterEntry.Filter.Name;
                    }
                    else
                    {
                        // Converting a string to string keeps the remembered entry; any other
                        // conversion forgets it.
                        if (destinationType == typeof(string) && value is string)
                        {
                        }
                        else
                        {
                            filterEntry = null;
                        }
                        return base.ConvertTo(context, culture, value, destinationType);
                    }
                }

                /// <summary>
		        /// Cached name converter, so we don't recreate one each time
		        /// </summary>
		        private static TypeConverter.StandardValuesCollection cachedSvc;

                /// <summary>
                /// Access to filter entry
                /// </summary>
                private FilterEntry filterEntry;

		        /// <summary>
		        /// Returns whether this converter can convert an object to a given type
		        /// </summary>
		        /// <param name="context">A TypeDescriptorContext that provides a format context.</param>
		        /// <returns>true</returns>
		        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    // With neither a remembered entry nor a cached list there is nothing to offer.
                    if (filterEntry == null && cachedSvc == null)
                        return false;

			        return true;
		        }

                /// <summary>
                /// Gets names of available filters
                /// </summary>
                /// <param name="context">Context to use</param>
                /// <returns>List of filter names</returns>
                public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			    {
                    // With no remembered entry, the static cache from an earlier conversion is
                    // returned. Otherwise the list is refreshed from that entry's factory.
                    if (filterEntry == null)
                        return cachedSvc;

                    cachedSvc = new TypeConverter.StandardValuesCollection(filterEntry.filterFactory.GetNames());
				    return cachedSvc;
			    }
			    
                /// <summary>
			    /// Returns whether the collection of standard values is an exclusive list of possible values, using
			    /// the specified context.
			    /// </summary>
			    /// <param name="context"> and System.IServiceProvider.</param>
			    /// <returns></returns>
			    public override bool GetStandardValuesExclusive( ITypeDescriptorContext context)
			    {
				    // Exclusive, so the grid only lets the user pick a name from the factory's
				    // list.
				    return true;
			    }
            }
            #endregion
		}
		#endregion
    }
}
