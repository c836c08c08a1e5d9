/*
 * Provides the tree folder and property-grid support for the IO information section of a DeviceNet
 * EDS. IoInfoFolder lists input and output connections as child items, and its property bag holds
 * the default connection mask plus one row for each of five connection kinds. The folder creates
 * children only on expand, tracks later insertions and removals through the section's collection
 * events and unsubscribes in Remove. It also stores the document in a static field that the Input
 * and Output selectors read, so those selectors follow whichever folder was constructed last. Each
 * connection kind appears as an expandable IoInfoItem, shown as enabled or disabled, whose three
 * numeric values are written through commands that cannot be undone.
 */
using System;
using static DeviceNetEdsEditor.EdsTree;
using System.Windows.Forms;
using Eds.DeviceNet;
using System.Text;
using ControlsBase;
using Command;
using System.ComponentModel;
using System.Globalization;

namespace DeviceNetEdsEditor.Items {


    /// <summary>
    /// Offers the document's input connections as number - name strings, in collection order.
    /// </summary>
    class InputSelector : ListBoxTypeEditor {
        protected override string[] GetNames()
        {
            System.Collections.ArrayList names = new System.Collections.ArrayList();
            foreach (ConnectionEntry con in IoInfoFolder.eds.IoInfoSection.Input)
                names.Add(con.Number.ToString() + " - " + con.Name);
            // ToArray with typeof(string) produces a real string[], so the cast holds; an empty
            // section gives an empty array.
            return (string[])names.ToArray(typeof(string));
        }
    }

    /// <summary>
    /// Same as InputSelector but over the output connections.
    /// </summary>
    class OutputSelector : ListBoxTypeEditor {
        protected override string[] GetNames()
        {
            System.Collections.ArrayList names = new System.Collections.ArrayList();
            foreach (ConnectionEntry con in IoInfoFolder.eds.IoInfoSection.Output)
                names.Add(con.Number.ToString() + " - " + con.Name);
            return (string[])names.ToArray(typeof(string));
        }
    }

    /// <summary>
    /// Sixteen labels for a ushort mask; the first five follow the order of the enable bits written
    /// below (1 poll, 2 strobe, 4 change of state, 8 cyclic, 16 multicast poll) and the remaining
    /// eleven share the reserved label.
    /// </summary>
    class DescriptorTypeEditor : CheckedListTypeEditor {
        protected override string[] GetNames() {
            return new string[]{
                                   RM.GetString("desctype.poll"), //Pollable
                                   RM.GetString("desctype.strobe"), //Strobable
                                   RM.GetString("desctype.changeOfState"), //Supports Change of State
                                   RM.GetString("desctype.cyclic"), //Supports Cyclic
                                   RM.GetString("desctype.multicastPoll"), // Pollable Multicast
                                   RM.GetString("propname.reserved"), // Reserved6
                                   RM.GetString("propname.reserved"), // Reserved7
                                   RM.GetString("propname.reserved"), // Reserved8
                                   RM.GetString("propname.reserved"), // Reserved9
                                   RM.GetString("propname.reserved"), // Reserved10
                                   RM.GetString("propname.reserved"), // Reserved11
                                   RM.GetString("propname.reserved"), // Reserved12
                                   RM.GetString("propname.reserved"), // Reserved13
                                   RM.GetString("propname.reserved"), // Reserved14
                                   RM.GetString("propname.reserved"), // Reserved15
                                   RM.GetString("propname.reserved") //Reserved16
                               };
        }
    }

    /// <summary>
    /// Two choices only; the folder bag's SetPropertyCmd compares the chosen text with the enabled
    /// string ignoring case, so any other text is treated as disabled.
    /// </summary>
    class ConInfoTypeEditor : ListBoxTypeEditor{
        protected override string[] GetNames()
        {
            return new string[] { RM.GetString("enabled"), RM.GetString("disabled") };
        }
    }


    /// <summary>
    /// Tree folder for the IO info section, with a property bag for the section's settings and a
    /// delete that drops the whole section.
    /// </summary>
    class IoInfoFolder : Item , IHaveProperties, IRemoveable
    {
        ICommandProcessor cp;
        /// <summary>
        /// Static and overwritten by every constructor; only the selectors above read it, while
        /// this folder's own code works on fileEds.
        /// </summary>
        public static DnEds eds;
        DnEds fileEds;

        public IoInfoFolder( ICommandProcessor cp, DnEds eds) : base("IO-Infos") {
            this.cp = cp;
            IoInfoFolder.eds = eds;
            this.fileEds = eds;
            this.ImageIndex = (int)EdsTree.Icon.FolderClosed;
            // Removals from both collections share conn_Removed, but insertions use separate
            // handlers so the new child knows whether it is an input or an output.
            eds.IoInfoSection.Input.Inserted += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(inInserted);
            eds.IoInfoSection.Input.Removed += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(conn_Removed);
            eds.IoInfoSection.Output.Inserted += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(outInserted);
            eds.IoInfoSection.Output.Removed += new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(conn_Removed);
        }

        public override void Remove() {
            // Each line builds a new delegate over the same method and target; delegate equality
            // lets it match and remove the one added in the constructor.
            fileEds.IoInfoSection.Input.Inserted -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(inInserted);
            fileEds.IoInfoSection.Input.Removed -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(conn_Removed);
            fileEds.IoInfoSection.Output.Inserted -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(outInserted);
            fileEds.IoInfoSection.Output.Removed -= new Eds.DeviceNet.Collections.CollectionWithEvents.CollectionChange(conn_Removed);
            base.Remove();
        }

        #region collection editing
        /// <summary>
        /// An expander is always drawn, since children do not exist until the folder is opened.
        /// </summary>
        public override bool DrawPlus { get { return true; } }

        public override void OnBeforeExpand(System.Windows.Forms.TreeListViewCancelEventArgs e) {
            this.ImageIndex = (int)EdsTree.Icon.FolderOpen;
            // Inputs are added before outputs; OnAfterCollapse clears the list, so children are
            // built fresh each time the folder opens.
            foreach (ConnectionEntry con in fileEds.IoInfoSection.Input) Items.Add(new IoConItem(true, cp, con, fileEds));
            foreach (ConnectionEntry con in fileEds.IoInfoSection.Output) Items.Add(new IoConItem(false, cp, con, fileEds));
            base.OnBeforeExpand(e);
        }

        public override void OnAfterCollapse(System.Windows.Forms.TreeListViewEventArgs e) {
            this.ImageIndex = (int)EdsTree.Icon.FolderClosed;
            base.OnAfterCollapse(e);
            // The children are cleared only after the base collapse handling has run.
            Items.Clear();
        }

        void inInserted(int index, object value) {
            connInserted(true, index, value);
        }

        void outInserted(int index, object value) {
            connInserted(false, index, value);
        }

        void connInserted(bool input, int index, object value)
        {
            // Anything that is not a ConnectionEntry is ignored; the is test is also false for
            // null.
            if (value == null || !(value is ConnectionEntry)) return;
            ConnectionEntry con = (ConnectionEntry)value;
            Item item = null;

            // When collapsed, the folder is expanded and the new entry's child is looked up with
            // Find rather than created here; when already open, a child is appended directly.
            if (!IsExpanded) {
                Expand();
                item = Find(con);
            }
            else {
                this.Items.Add(item = new IoConItem(input, cp, con, fileEds));
            }


            // Selects the new child when one was found or added; if Find returned null, nothing is
            // selected.
            if (item != null) this.ListView.SingleSelect(item.Index);
        }

        void conn_Removed(int index, object value)
        {
            // A collapsed folder has no children, so there is nothing to remove.
            if (!IsExpanded) return;
            if (value == null || !(value is ConnectionEntry)) return;
            ConnectionEntry inf = (ConnectionEntry)value;
            IoConItem item = Find(inf);
            if (item == null) return;
            this.Items.RemoveAt(this.Items.GetIndexOf(item));
        }
        #endregion

        IoConItem Find(ConnectionEntry entry) {
            int count = Items.Count;
            // Linear search by reference; each child is cast to IoConItem, so a child of another
            // type would throw.
            for (int i = 0; i < count; i++) if (((IoConItem)Items[i]).Connection == entry) return (IoConItem)Items[i];
            return null;
        }

        #region IHaveProperties Members
        [Browsable(false)]
        public CanPropertyBag Property {
            get {
                return new Properties(this, cp, fileEds);
            }
        }
        /// <summary>
        /// Remove must run first: it unsubscribes through fileEds.IoInfoSection, which would be
        /// null once the section is cleared on that same document. The property editor is then
        /// emptied so it stops showing the removed section.
        /// </summary>
        public void DoDelete(DnEds eds, object value) {
            this.Remove();
            eds.IoInfoSection = null;
            CommonWindows.Instance.PropertyEditor.SelectProperties(null);
        }

        /// <summary>
        /// Six rows: the default connection mask and one per connection kind; the labels are static
        /// localized strings, built once for the type and used as both display names and lookup
        /// keys.
        /// </summary>
        class Properties : CanPropertyBag {
            /// <summary>
            /// Indexes into infos, so its order must match that array.
            /// </summary>
            enum infoIdx { Poll, Strobe, Cos, Cyclic, MultiCast };
            static string defConn = RM.GetString("properties.ioInformation");
            static string[] infos = new string[]{
                                                    RM.GetString("properties.pollInfo"),
                                                    RM.GetString("properties.strobeInfo"),
                                                    RM.GetString("properties.changeOfStateInfo"),
                                                    RM.GetString("properties.cyclicInfo"),
                                                    RM.GetString("properties.multiCastInfo")
                                                };
            static string defInfos = RM.GetString("default");
            static string conInfos = RM.GetString("information");

            DnEds eds;
            IoInfoFolder folder;
            ICommandProcessor cp;

            public Properties(IoInfoFolder info, ICommandProcessor cp, DnEds eds) {
                this.folder = info;
                this.eds = eds;
                this.cp = cp;
                Properties.Add(new PropertySpec(defConn, typeof(ushort), defInfos,
                    RM.GetString("properties.desc.defConn"), null, typeof(DescriptorTypeEditor), null));

                Properties.Add(new PropertySpec(infos[(int)infoIdx.Poll], typeof(IoInfoItem), conInfos,
                    RM.GetString("properties.desc.infoPoll"),
                    null, typeof(ConInfoTypeEditor), typeof(IoInfoItem.InfoObjectConverter)));

                Properties.Add(new PropertySpec(infos[(int)infoIdx.Strobe], typeof(IoInfoItem), conInfos,
                    RM.GetString("properties.desc.infoStrobe"),
                    null, typeof(ConInfoTypeEditor), typeof(IoInfoItem.InfoObjectConverter)));

                Properties.Add(new PropertySpec(infos[(int)infoIdx.Cos], typeof(IoInfoItem), conInfos,
                    RM.GetString("properties.desc.infoCos"),
                    null, typeof(ConInfoTypeEditor), typeof(IoInfoItem.InfoObjectConverter)));

                Properties.Add(new PropertySpec(infos[(int)infoIdx.Cyclic], typeof(IoInfoItem), conInfos,
                    RM.GetString("properties.desc.infoCyclic"),
                    null, typeof(ConInfoTypeEditor), typeof(IoInfoItem.InfoObjectConverter)));

                Properties.Add(new PropertySpec(infos[(int)infoIdx.MultiCast], typeof(IoInfoItem), conInfos,
                    RM.GetString("properties.desc.infoMultiCast"), 
                    null, typeof(ConInfoTypeEditor), typeof(IoInfoItem.InfoObjectConverter)));
            }

            /// <summary>
            /// Each kind row gets a new IoInfoItem that reads the section when asked;
            /// InfoObjectConverter then shows it as enabled or disabled.
            /// </summary>
            protected override void OnGetValue(PropertySpecEventArgs e) {
                string name = e.Property.Name;
                if (name == defConn) e.Value = eds.IoInfoSection.Default;
                else if (name == infos[(int)infoIdx.Poll]) e.Value = new IoInfoItem(IoInfo.ModifiedArgs.ModifiedEle.Poll, cp, eds);
                else if (name == infos[(int)infoIdx.Strobe]) e.Value = new IoInfoItem(IoInfo.ModifiedArgs.ModifiedEle.Strobe, cp, eds);
                else if (name == infos[(int)infoIdx.Cos]) e.Value = new IoInfoItem(IoInfo.ModifiedArgs.ModifiedEle.COS, cp, eds);
                else if (name == infos[(int)infoIdx.Cyclic]) e.Value = new IoInfoItem(IoInfo.ModifiedArgs.ModifiedEle.Cyclic, cp, eds);
                else if (name == infos[(int)infoIdx.MultiCast]) e.Value = new IoInfoItem(IoInfo.ModifiedArgs.ModifiedEle.MultiCast, cp, eds);
                else base.OnGetValue(e);
            }

            protected override void OnSetValue(PropertySpecEventArgs e) {
                DoSetProperty(e.Property.Name, e.Value);
            }

            public void DoSetProperty(string property, object value) {
                folder.cp.Do(new SetPropertyCmd(eds, property, value));
            }


            /// <summary>
            /// Applies one folder row by name; the default row takes a number, and the kind rows
            /// take the enabled or disabled text.
            /// </summary>
            class SetPropertyCmd : ICommand {
                DnEds eds;
                string property;
                object value;

                public SetPropertyCmd(DnEds eds, string property, object value) {
                    this.eds = eds;
                    this.property = property;
                    this.value = value;
                }
                #region ICommand Members

                public bool Reversible { get { return false; } }
                public bool Undo() { return false; }
                public string Name { get { return String.Format(RM.GetString("command.setPropertyTo"), property, value); } }

                public bool Do() {
                    string name = property;
                    if (name == defConn) {
                        // Unboxing cast: value must be a boxed ushort, as the ushort-typed default
                        // row supplies.
                        eds.IoInfoSection.Default = (ushort)value;
                    }
                    else {
                        // Kind rows expect the string chosen in ConInfoTypeEditor; a non-string
                        // value is rejected with false.
                        if (!(value is String)) return false;

                        bool enabled = String.Compare(RM.GetString("enabled"), (String)value, true) == 0;
                        if (enabled) {
                            // Enabling writes a fixed starting mask for that kind of connection, its
                            // own bit: 1 for poll, 2 for strobe, 4 for change of state, 8 for cyclic
                            // and 16 for multicast poll.
                            if (name == infos[(int)infoIdx.Poll])
                                eds.IoInfoSection.SetData(IoInfo.ModifiedArgs.ModifiedEle.Poll, IoInfo.Component.Type, (ushort)1);
                            else if (name == infos[(int)infoIdx.Strobe])
                                eds.IoInfoSection.SetData(IoInfo.ModifiedArgs.ModifiedEle.Strobe, IoInfo.Component.Type, (ushort)2);
                            else if (name == infos[(int)infoIdx.Cos])
                                eds.IoInfoSection.SetData(IoInfo.ModifiedArgs.ModifiedEle.COS, IoInfo.Component.Type, (ushort)4);
                            else if (name == infos[(int)infoIdx.Cyclic])
                                eds.IoInfoSection.SetData(IoInfo.ModifiedArgs.ModifiedEle.Cyclic, IoInfo.Component.Type, (ushort)8);
                            else if (name == infos[(int)infoIdx.MultiCast])
                                eds.IoInfoSection.SetData(IoInfo.ModifiedArgs.ModifiedEle.MultiCast, IoInfo.Component.Type, (ushort)16);
                            else
                                return false;
                        }
                        else {
                            // Disabling passes the kind to the section's Remove instead of writing
                            // a mask; an unknown row name returns false in either branch.
                            if (name == infos[(int)infoIdx.Poll]) eds.IoInfoSection.Remove(IoInfo.ModifiedArgs.ModifiedEle.Poll);
                            else if (name == infos[(int)infoIdx.Strobe]) eds.IoInfoSection.Remove(IoInfo.ModifiedArgs.ModifiedEle.Strobe);
                            else if (name == infos[(int)infoIdx.Cos]) eds.IoInfoSection.Remove(IoInfo.ModifiedArgs.ModifiedEle.COS);
                            else if (name == infos[(int)infoIdx.Cyclic]) eds.IoInfoSection.Remove(IoInfo.ModifiedArgs.ModifiedEle.Cyclic);
                            else if (name == infos[(int)infoIdx.MultiCast]) eds.IoInfoSection.Remove(IoInfo.ModifiedArgs.ModifiedEle.MultiCast);
                            else
                                return false;
                        }
                    }

                    return true;
                }

                #endregion
            }
        }
        #endregion

    }

    /// <summary>
    /// Stands for one connection kind as an expandable grid value; it keeps only the kind, the
    /// processor and the document, so every read goes to the section at that moment.
    /// </summary>
    class IoInfoItem : DynamicTypeDescriptor, IHaveProperties {
        ICommandProcessor cp;
        DnEds eds;
        IoInfo.ModifiedArgs.ModifiedEle info;

        public IoInfoItem(IoInfo.ModifiedArgs.ModifiedEle info, ICommandProcessor cp, DnEds eds)
        {
            this.info = info;
            this.eds = eds;
            this.cp = cp;
        }

        /// <summary>
        /// Read by InfoObjectConverter to choose the enabled or disabled text.
        /// </summary>
        bool Valid { get { return eds.IoInfoSection.Valid(info); } }

        [Browsable(false)]
        public CanPropertyBag Property {
            get {
                return new Properties(info, cp, eds);
            }
        }

        /// <summary>
        /// Answers descriptor requests with the rows of a new Properties bag for the same kind.
        /// </summary>
        protected override PropertyDescriptorCollection GetDesc() {
            return ((Properties)Property).GetDesc();
        }

        #region IHaveProperties Members

        class Properties : CanPropertyBag {
            DnEds eds;
            IoInfo.ModifiedArgs.ModifiedEle info;
            ICommandProcessor cp;

            /// <summary>
            /// Per-bag label strings that serve as both row names and keys in GetTheValue and
            /// SetTheValue.
            /// </summary>
            public readonly string ioTypeMask = RM.GetString("properties.ioTypeMask");
            public readonly string defProdCon = RM.GetString("properties.defProducingConnection");
            public readonly string defConsCon = RM.GetString("properties.defConsumingConnection");

            public Properties(IoInfo.ModifiedArgs.ModifiedEle info, ICommandProcessor cp, DnEds eds) {
                this.info = info;
                this.eds = eds;
                this.cp = cp;
                Properties.Add(new PropertySpec(ioTypeMask, typeof(ushort), RM.GetString("properties.misc"),
                    RM.GetString("desc.ioTypeMask"), null, typeof(DescriptorTypeEditor), null));

                // The producing connection is picked from outputs and the consuming connection
                // from inputs.
                Properties.Add(new PropertySpec(defProdCon, typeof(ushort), RM.GetString("properties.misc"),
                    RM.GetString("desc.defProducingConnection"), null, typeof(OutputSelector), null));

                Properties.Add(new PropertySpec(defConsCon, typeof(ushort), RM.GetString("properties.misc"),
                    RM.GetString("desc.defConsumingConnection"), null, typeof(InputSelector), null));
            }

            public PropertyDescriptorCollection GetDesc() {
                // Goes through the bag's ICustomTypeDescriptor implementation with no attribute
                // filter.
                return ((ICustomTypeDescriptor)this).GetProperties(null);
            }

            protected override void OnGetValue(PropertySpecEventArgs e) {
                object outValue;
                if (GetTheValue(e.Property.Name, out outValue)) e.Value = outValue;
                else base.OnGetValue(e);
            }

            public bool GetTheValue(string name, out object value) {
                // The mask and both default connections are separate components of the same kind
                // in the section.
                if (name == ioTypeMask) value = eds.IoInfoSection.GetData(info, IoInfo.Component.Type);
                else if (name == defProdCon) value = eds.IoInfoSection.GetData(info, IoInfo.Component.Producing);
                else if (name == defConsCon) value = eds.IoInfoSection.GetData(info, IoInfo.Component.Consuming);
                else {
                    // Unknown names give null and false, so OnGetValue falls back to the base bag.
                    value = null;
                    return false;
                }

                return true;
            }

            protected override void OnSetValue(PropertySpecEventArgs e) {
                string name = e.Property.Name;
                if (!SetTheValue(name, e.Value))
                    base.OnSetValue(e);
            }

            public bool SetTheValue(string name, object value) {
                // Each value is unboxed to ushort here, so a value of another boxed type throws
                // before any command is issued; unknown names return false and fall back to the
                // base.
                if (name == ioTypeMask) DoSetProperty(info, IoInfo.Component.Type, (ushort)value);
                else if (name == defProdCon) DoSetProperty(info, IoInfo.Component.Producing, (ushort)value);
                else if (name == defConsCon) DoSetProperty(info, IoInfo.Component.Consuming, (ushort)value);
                else return false;
                return true;
            }

            public void DoSetProperty(IoInfo.ModifiedArgs.ModifiedEle info, IoInfo.Component what, object value) {
                cp.Do(new SetPropertyCmd(eds, info, what, value));
            }

            /// <summary>
            /// Writes one component of one connection kind; unlike the folder's command, it never
            /// reports failure.
            /// </summary>
            class SetPropertyCmd : ICommand {
                DnEds eds;
                IoInfo.ModifiedArgs.ModifiedEle info;
                IoInfo.Component what;
                object value;

                public SetPropertyCmd(DnEds eds, IoInfo.ModifiedArgs.ModifiedEle info, IoInfo.Component what, object value) {
                    this.eds = eds;
                    this.info = info;
                    this.what = what;
                    this.value = value;
                }
                #region ICommand Members

                public bool Reversible { get { return false; } }
                public bool Undo() { return false; }
                /// <summary>
                /// The label uses the enum names of the kind and component together with the new
                /// value.
                /// </summary>
                public string Name { get { return String.Format(RM.GetString("setPropertyTo2"), info.ToString(), what.ToString(), value); } }

                public bool Do() {
                    // The value is unboxed to ushort again, then the shared property editor is
                    // refreshed so its rows show the new data.
                    eds.IoInfoSection.SetData(info, what, (ushort)value);
                    CommonWindows.Instance.PropertyEditor.Refresh();

                    return true;
                }

                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Shows an IoInfoItem as the enabled or disabled text, depending on whether the section is
        /// valid for that kind.
        /// </summary>
        internal class InfoObjectConverter : ExpandableObjectConverter {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
                if (destinationType == typeof(System.String) && value is IoInfoItem) {
                    IoInfoItem il = (IoInfoItem)value;
                    return il.Valid ? RM.GetString("enabled") : RM.GetString("disabled");
                }
                else {
                    return base.ConvertTo(context, culture, value, destinationType);
                }
            }
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
                if (destinationType == typeof(string)) return true;
                return base.CanConvertTo(context, destinationType);
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
                if (sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
                if (value is System.String) {
                    // Strings are returned unchanged, so the chosen text reaches the folder bag's
                    // command as the new value.
                    return value;
                }
                else {
                    return base.ConvertFrom(context, culture, value);
                }
            }

            /// <summary>
            /// Declares the list of standard values exclusive.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
                return true;
            }
        }


    }
}
