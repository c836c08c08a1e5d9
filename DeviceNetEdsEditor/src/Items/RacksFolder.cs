/*
 * Shows the chassis (rack) list of a DeviceNet EDS modular section as a folder in the editor tree,
 * and edits that section's width, query and comment through a property grid. The folder builds its
 * RackItem children only while expanded and drops them on collapse. Handlers on the rack
 * collection keep the visible children in step with inserts and removals. Every property write
 * goes through the command processor as a SetPropertyCmd. The nested QueryField is an expandable
 * grid value whose setters push the whole query back into the section.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Windows.Forms;


using Eds;
using Eds.DeviceNet;
using Eds.DeviceNet.Collections;
using static DeviceNetEdsEditor.EdsTree;

using ControlsBase;
using BraveNex;
using Command;

namespace DeviceNetEdsEditor.Items
{
    /// <summary>
    /// Tree node for the racks folder; it also serves as the property-grid source for the modular
    /// section as a whole.
    /// </summary>
    class RacksFolder : EdsTree.Item, IHaveProperties
    {
        /// <summary>
        /// Read once from resources and used as the node caption for every instance.
        /// </summary>
        private static string RackFolderName = RM.GetString("fitsToChassis");

        /// <summary>
        /// Shared with each RackItem child and with the property bags so edits run as commands.
        /// </summary>
        private ICommandProcessor cp;
        private DnEds eds;
        /// <summary>
        /// The collection whose Inserted and Removed events drive the children shown under this
        /// node.
        /// </summary>
        private RackFieldsCollection racks;
        private EdsEditorPrj edsEditorPrj;

        public RackFieldsCollection Racks
        {
            get
            {
                return racks;
            }
        }

        /// <summary>
        /// The handlers hooked here stay attached until Remove detaches them.
        /// </summary>
        public RacksFolder(ICommandProcessor cp, DnEds eds, EdsEditorPrj edsEditorPrj)
            : base(RackFolderName)
        {
            this.cp = cp;
            this.eds = eds;
            this.edsEditorPrj = edsEditorPrj;
            // When the section has no rack collection, a new empty one is used so the folder still
            // works and shows no plus sign.
            racks = eds.ModularSection.Racks;
            if (racks == null)
                racks = new RackFieldsCollection();
            // Image 0 is the closed-folder icon; OnBeforeExpand switches to 1 and OnAfterCollapse
            // back to 0.
            ImageIndex = 0;

            this.racks.Inserted += new CollectionWithEvents.CollectionChange(racks_Inserted);
            this.racks.Removed += new CollectionWithEvents.CollectionChange(racks_Removed);
        }


        /// <summary>
        /// Detaches the collection handlers before the node goes away, so later collection changes
        /// no longer reach a removed node. Detaching with new delegates works because delegates to
        /// the same method on the same target compare equal.
        /// </summary>
        public override void Remove()
        {
            this.racks.Inserted -= new CollectionWithEvents.CollectionChange(racks_Inserted);
            this.racks.Removed -= new CollectionWithEvents.CollectionChange(racks_Removed);

            base.Remove();
        }

        /// <summary>
        /// Gets whether the user should be able to expand the folder
        /// </summary>
        public override bool DrawPlus
        {
            // With an empty collection no plus sign is drawn, so the user cannot expand an empty
            // folder.
            get { return racks.Count > 0; }
        }

        /// <summary>
        /// Children are built here from the current collection, one RackItem per rack, in
        /// collection order.
        /// </summary>
        public override void OnBeforeExpand(System.Windows.Forms.TreeListViewCancelEventArgs e)
        {
            ImageIndex = 1;
            foreach (RackFields rack in racks)
                Items.Add(new RackItem(cp, rack, eds, edsEditorPrj));
            
            base.OnBeforeExpand(e);
        }

        /// <summary>
        /// Children are cleared after collapsing, so the next expand rebuilds them from the
        /// collection rather than showing stale items.
        /// </summary>
        public override void OnAfterCollapse(System.Windows.Forms.TreeListViewEventArgs e)
        {
            ImageIndex = 0;
            base.OnAfterCollapse(e);
            // After this the folder has no children while collapsed, which is why racks_Removed
            // does nothing unless the folder is expanded.
            Items.Clear();
        }

        /// <summary>
        /// Reveals a newly inserted rack and selects it. Values that are null or not RackFields are
        /// ignored.
        /// </summary>
        private void racks_Inserted(int index, object value)
        {
            if (value == null)
                return;
            if (!(value is RackFields))
                return;
            RackFields racks = (RackFields)value;

            // Stays null if the new rack cannot be found, in which case nothing is selected.
            RackItem ri = null;
            // add new one to view
            if (!this.IsExpanded)
            {
                // Expanding runs OnBeforeExpand, which builds every child from the collection; the
                // new rack is then looked up among those children instead of being added a second
                // time.
                this.Expand();

                ri = Find(racks);
            }
            else
            {
                // When already expanded the children exist, so only the new rack needs a node,
                // added at the end.
                Items.Add(ri = new RackItem(cp, racks, eds, edsEditorPrj));
            }

            // Selects the new rack's row by its index in the list view.
            if (ri != null)
                ListView.SingleSelect(ri.Index);
        }

        /// <summary>
        /// Removes the tree node of a rack taken out of the collection.
        /// </summary>
        private void racks_Removed(int index, object value)
        {
            // A collapsed folder has no children, so there is nothing to remove.
            if (!this.IsExpanded)
                return;

            if (value == null)
                return;
            if (!(value is RackFields))
                return;
            RackFields racks = (RackFields)value;

            // An unknown rack (no matching child) is silently ignored.
            RackItem ri = Find(racks);
            if (ri == null)
                return;

            Items.RemoveAt(Items.GetIndexOf(ri));
        }

        /// <summary>
        /// Linear search by reference identity on the RackFields object, not by value. Every child
        /// is cast to RackItem, so the folder is expected to hold only RackItem children.
        /// </summary>
        private RackItem Find(RackFields rackEntry)
        {
            int n = Items.Count;
            for (int i = 0; i < n; i++)
            {
                if (((RackItem)Items[i]).Rack == rackEntry)
                    return (RackItem)Items[i];
            }
            return null;
        }

        #region IHaveProperties Members
        /// <summary>
        /// A new bag is built on every read, so it always reflects the section's current state,
        /// including whether a query is possible.
        /// </summary>
        public CanPropertyBag Property
        {
            get { return new Properties(this, eds); }
        }

        /// <summary>
        /// Property bag for <see cref="RacksFolder"/>
        /// </summary>
        private class Properties : CanPropertyBag
        {
            private DnEds eds;
            private RacksFolder rackFolder;


            /// <summary>
            /// The query row exists only when the section reports that a query is possible; width
            /// and comment are always listed.
            /// </summary>
            public Properties(RacksFolder rf, DnEds eds)
            {
                this.rackFolder = rf;
                this.eds = eds;

                // Property names are localized strings, and OnGetValue and SetPropertyCmd match on
                // the same resource keys.
                Properties.Add(new PropertySpec(RM.GetString("properties.width"), typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.width")));
                if (eds.ModularSection.IsQueryPossible)
                    Properties.Add(new PropertySpec(RM.GetString("properties.query"), typeof(QueryField), RM.GetString("properties.misc"), RM.GetString("properties.desc.query2"), null, null, typeof(QueryObjectConverter)));

                // The comment uses a single-line converter and a custom editor from the shared
                // controls.
                base.Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.comment3"),
                    null, typeof(BraveNex.CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
            }

            /// <summary>
            /// Reads values straight from the modular section. The comment is shown with \r\n line
            /// breaks, so "a\nb" appears as "a\r\nb"; SetPropertyCmd turns them back into \n when
            /// storing.
            /// </summary>
            protected override void OnGetValue(PropertySpecEventArgs e)
            {
                string name = e.Property.Name;
                // For the query, a fresh QueryField is built from the section each time, so the
                // grid shows the stored values.
                if (name == RM.GetString("properties.width"))
                    e.Value = eds.ModularSection.Width;
                else if (name == RM.GetString("properties.comment"))
                    e.Value = eds.ModularSection.Comment.Replace("\n","\r\n");
                else if (name == RM.GetString("properties.query"))
                    e.Value = new QueryField(this);
                else
                    base.OnGetValue(e);
            }

            protected override void OnSetValue(PropertySpecEventArgs e)
            {
                DoSetProperty(e.Property.Name, e.Value);
            }

            /// <summary>
            /// Every write is wrapped in a command so the command processor performs it.
            /// </summary>
            public void DoSetProperty(string property, object value)
            {
                rackFolder.cp.Do(new SetPropertyCmd(eds, property, value));
            }


            /// <summary>
            /// Lets the grid show the query as one summary string while expanding it into
            /// sub-properties. For path "20 04", service 14, length 2 and ID "X" the text is "\"20
            /// 04\", 14, 2, \"X\"".
            /// </summary>
            internal class QueryObjectConverter : ExpandableObjectConverter
            {
                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    if (destinationType == typeof(string))
                    {
                        if (value is QueryField)
                        {
                            QueryField qf = (QueryField)value;
                            return '\"' + qf.Path + "\", " + qf.Service.ToString() +
                                ", " + qf.Length.ToString() + ", \"" + qf.ExternalID + '\"';
                        }
                    }
                    return base.ConvertTo(context, culture, value, destinationType);
                }

                /// <summary>
                /// Always claims string conversion so the grid asks for the summary text.
                /// </summary>
                public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
                {
                    if (destinationType == typeof(string))
                        return true;
                    return base.CanConvertTo(context, destinationType);
                }
            }

            /// <summary>
            /// Editable copy of the section's query. Setting any of its four properties writes the
            /// full query back through the outer bag.
            /// </summary>
            private class QueryField : DynamicTypeDescriptor, IHaveProperties
            {
                private string path;
                private ushort service;
                private ushort length;
                /// <summary>
                /// Backing field for ExternalID; it is loaded from the query's Default value.
                /// </summary>
                private string def;

                /// <summary>
                /// The outer bag, used to reach the command processor and the EDS and to issue the
                /// write-back.
                /// </summary>
                private RacksFolder.Properties properties;

                /// <summary>
                /// Each setter stores the value first and then calls UpdateData, so the command
                /// sees the new value.
                /// </summary>
                public string Path
                {
                    get { return path; }
                    set { path = value; UpdateData(); }
                }

                public ushort Service
                {
                    get { return service; }
                    set { service = value; UpdateData(); }
                }

                public ushort Length
                {
                    get { return length; }
                    set { length = value; UpdateData(); }
                }

                public string ExternalID
                {
                    get { return def; }
                    set { def = value; UpdateData(); }
                }
                                
                #region IHaveProperties Members

                /// <summary>
                /// Hidden from the grid so the bag itself does not show up as a sub-property.
                /// </summary>
                [System.ComponentModel.Browsable(false)]
                public CanPropertyBag Property
                {
                    // Builds a new nested bag on each read, using the outer bag's command
                    // processor and EDS.
                    get { return new Properties(this, properties.rackFolder.cp, properties.eds); }
                }

                /// <summary>
                /// Supplies the grid's sub-property descriptors from the nested bag, so expanding
                /// the query row shows path, service, length and ID.
                /// </summary>
                protected override System.ComponentModel.PropertyDescriptorCollection GetDesc()
                {
                    return ((Properties)Property).GetDesc();
                }
                #endregion

                /// <summary>
                /// Sets the fields directly, without UpdateData, so loading from the section does
                /// not issue a write command.
                /// </summary>
                private void Init(string p, ushort s, ushort l, string d)
                {
                    path = p;
                    service = s;
                    length = l;
                    def = d;
                }

                public QueryField(RacksFolder.Properties p)
                {
                    QueryFields qf = p.eds.ModularSection.Query;
                    Init(qf.Path, qf.Service, qf.Length, qf.Default);
                    this.properties = p;
                }

                /// <summary>
                /// Sends this whole object as the query value; the outer SetPropertyCmd copies its
                /// fields into the section's query.
                /// </summary>
                public void UpdateData()
                {
                    properties.DoSetProperty(RM.GetString("properties.query"), this);
                }

                #region Embedded classes
                /// <summary>
                /// Length conversion, with the bounds 1 and 16 passed to the base converter.
                /// </summary>
                private class LengthTypeConverter : NodeNumberTypeConverter
                {
                    public LengthTypeConverter()
                        : base(1, 16)
                    {
                    }

                    /// <summary>
                    /// Parses a decimal string and rejects values outside the inherited min and
                    /// max; text that is not a number fails in ushort.Parse.
                    /// </summary>
                    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                    {
                        if (value is string)
                        {
                            ushort tmp = ushort.Parse((string)value);
                            if (tmp < min || tmp > max)
                                throw new InvalidEnumArgumentException(RM.GetString("properties.length"), (int)tmp, typeof(ushort));
                            return tmp;
                        }
                        return base.ConvertFrom(context, culture, value);
                    }
                }

                /// <summary>
                /// Service conversion that accepts numbers from 1 to 14 only.
                /// </summary>
                private class ServiceTypeConverter : TypeConverter
                {
                    private const ushort min = 1;
                    private const ushort max = 14;

                    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                    {
                        if (value is string)
                        {
                            // Only the leading number is used: trimming and cutting at the first
                            // separator turns "14, Get" into "14", so 14 is returned. "15" or "0"
                            // fails the range check, and non-numeric text fails in ushort.Parse.
                            string str = ((string)value).Trim();

                            int i = str.IndexOfAny(new char[] { ' ', '.', ',', ';', '\t', ':' });
                            if (i == -1)
                                i = str.Length;

                            ushort tmp = ushort.Parse(str.Substring(0, i));
                            if (tmp < min || tmp > max)
                                throw GetConvertFromException(value);

                            return tmp;
                        }
                        return base.ConvertFrom(context, culture, value);
                    }

                    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
                    {
                        if (sourceType == typeof(string))
                            return true;
                        return base.CanConvertFrom(context, sourceType);
                    }
                }

                /// <summary>
                /// Drop-down editor for the service that offers two localized names.
                /// </summary>
                public class ServiceTypeEditor : ListBoxTypeEditor
                {
                    protected override string[] GetNames()
                    {
                        return new string[] { RM.GetString("getAttributeAll"), 
                        RM.GetString("getAttributeSingle")};
                    }

                    public ServiceTypeEditor()
                        : base()
                    { }
                }

                /// <summary>
                /// Nested bag behind the expanded query row. Its property names are public so
                /// SetPropertyCmd can match against them.
                /// </summary>
                public class Properties : CanPropertyBag
                {
                    public readonly string propPath = RM.GetString("properties.path");
                    public readonly string propService = RM.GetString("properties.service");
                    public readonly string propLength = RM.GetString("properties.length");
                    public readonly string propExtID = RM.GetString("properties.externalID");

                    private DnEds eds;
                    private RacksFolder.Properties.QueryField info;
                    private ICommandProcessor cp;

                    /// <summary>
                    /// Service gets both a list editor and the range-checking converter; length
                    /// gets the 1 to 16 converter.
                    /// </summary>
                    public Properties(RacksFolder.Properties.QueryField info, ICommandProcessor cp, DnEds eds)
                    {
                        this.info = info;
                        this.eds = eds;
                        this.cp = cp;

                        Properties.Add(new PropertySpec(propPath, typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.propPath")));
                        Properties.Add(new PropertySpec(propService, typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.propService"), null, typeof(ServiceTypeEditor), typeof(RacksFolder.Properties.QueryField.ServiceTypeConverter)));
                        Properties.Add(new PropertySpec(propLength, typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.propLength"), new QueryField.LengthTypeConverter()));
                        Properties.Add(new PropertySpec(propExtID, typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.propExtID")));
                    }

                    /// <summary>
                    /// Exposes the bag's descriptors for QueryField.GetDesc.
                    /// </summary>
                    public System.ComponentModel.PropertyDescriptorCollection GetDesc()
                    {
                        return GetProperties(null);
                    }

                    protected override void OnGetValue(PropertySpecEventArgs e)
                    {
                        object value;
                        if (GetTheValue(e.Property.Name, out value))
                            e.Value = value;
                        else
                            base.OnGetValue(e);
                    }

                    /// <summary>
                    /// Reads the QueryField's private fields directly. It returns false for unknown
                    /// names so the caller can fall back to the base behaviour.
                    /// </summary>
                    public bool GetTheValue(string name, out object value)
                    {
                        if (name == propPath)
                            value = info.path;
                        else if (name == propService)
                            value = info.service;
                        else if (name == propLength)
                            value = info.length;
                        else if (name == propExtID)
                            value = info.def;
                        else
                        {
                            // Unknown name: the value is null and false tells the caller the name
                            // was not handled.
                            value = null;
                            return false;
                        }
                        return true;
                    }

                    /// <summary>
                    /// A handled name stops here; anything else goes to the base bag.
                    /// </summary>
                    protected override void OnSetValue(PropertySpecEventArgs e)
                    {
                        if (SetTheValue(e.Property.Name, e.Value))
                            return;
                        base.OnSetValue(e);
                    }

                    /// <summary>
                    /// After a successful set, the shared property editor is refreshed so the
                    /// summary line of the query row shows the new value.
                    /// </summary>
                    public bool SetTheValue(string name, object value)
                    {
                        if (!DoSetProperty(info, name, value))
                            return false;
                        CommonWindows.Instance.PropertyEditor.Refresh();
                        return true;
                    }

                    /// <summary>
                    /// Goes through the command processor, so the change runs as a command; the
                    /// result of cp.Do decides whether the grid refreshes.
                    /// </summary>
                    public bool DoSetProperty(RacksFolder.Properties.QueryField info, string name, object value)
                    {
                        return cp.Do(new RacksFolder.Properties.QueryField.Properties.SetPropertyCmd(eds, info, name, value));
                    }


                    /// <summary>
                    /// Sets one field of a QueryField through its public setter. This triggers
                    /// UpdateData, which issues the outer command that writes the whole query to
                    /// the section.
                    /// </summary>
                    private class SetPropertyCmd : ICommand
                    {
                        private DnEds eds;
                        private RacksFolder.Properties.QueryField info;
                        private string name;
                        private object value;

                        public SetPropertyCmd(DnEds eds, RacksFolder.Properties.QueryField info, string name, object value)
                        {
                            this.eds = eds;
                            this.info = info;
                            this.name = name;
                            this.value = value;
                        }


                        // ICommand
                        public bool Reversible
                        {
                            // Not undoable; the command processor can only run it forward.
                            get { return false; }
                        }

                        public bool Undo()
                        {
                            return false;
                        }

                        public string Name
                        {
                            // Label built from the QueryField's text, the property name and the
                            // new value.
                            get { return string.Format(RM.GetString("setPropertyTo"), info.ToString(), name, value); }
                        }

                        public bool Do()
                        {
                            // A fresh bag is fetched only to get the localized property names to
                            // match against.
                            RacksFolder.Properties.QueryField.Properties p = (RacksFolder.Properties.QueryField.Properties)info.Property;
                            if (name == p.propPath)
                                info.Path = (string)value;
                            else if (name == p.propService)
                                info.Service = (ushort)value;
                            else if (name == p.propLength)
                                info.Length = (ushort)value;
                            else if (name == p.propExtID)
                                info.ExternalID = (string)value;
                            else
                                return false;
                            // False is returned only for names outside the four query properties.
                            return true;
                        }
                    }
                }
                #endregion
            }


            /// <summary>
            /// Writes width, query or comment of the modular section. It is not undoable.
            /// </summary>
            private class SetPropertyCmd : ICommand
            {
                private DnEds eds;
                private string property;
                private object value;

                public SetPropertyCmd(DnEds eds, string property, object value)
                {
                    this.eds = eds;
                    this.property = property;
                    this.value = value;
                }

                // ICommand
                public bool Reversible
                {
                    get { return false; }
                }

                public bool Undo()
                {
                    return false;
                }

                public string Name
                {
                    // Label built from the property name and the new value.
                    get { return string.Format(RM.GetString("command.setPropertyTo"), property, value); }
                }

                public bool Do()
                {

                    // The value must already have the target type, such as a ushort for width, or
                    // the cast throws.
                    if (property == RM.GetString("properties.width"))
                        eds.ModularSection.Width = (ushort)value;
                    else if (property == RM.GetString("properties.query"))
                    {
                        // Copies the edited QueryField's fields into the section's query object.
                        QueryField qf = ((QueryField)value);
                        eds.ModularSection.Query.Init(qf.ExternalID, qf.Service, qf.Length, qf.Path);
                    }
                    else if (property == RM.GetString("properties.comment"))
                        eds.ModularSection.Comment = ((string)value).Replace("\r\n", "\n");
                    else
                        return false;
                    // Returns false for an unknown property so the command processor can tell that
                    // nothing was set.
                    return true;
                }
            }
        }
        #endregion
    }
}
