/*
 * Shows the parameter section of a DeviceNet EDS in the editor's tree and property grid, and turns
 * each grid edit into a command object. ParamFolder exposes only the section comment.
 * ParamFolderItem lists a ParamNodeCollection as ParamItem rows, which it builds on expand, drops
 * on collapse, and keeps in step with the collection's Inserted and Removed events. Each ParamItem
 * has a "number - name" label and a Properties bag that shows either a parameter's values or its
 * per-field comments, following the property editor's ShowComments flag. Edits reach the model as
 * SetPropertyCmd, SetCommentCmd or DeleteCmd objects passed to ICommandProcessor.Do, and none of
 * these commands can be undone.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.IO;
using ControlsBase;
using BraveNex;
using Command;
using Eds.DeviceNet;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.OptionalTypes;
namespace DeviceNetEdsEditor.Items {
    /// <summary>
    /// The ParamFolder is the container item of the parameter section.
    /// Its only property is the comment of the section.
    /// </summary>
    internal class ParamFolder : EdsTree.Item, IHaveProperties {
        /// <summary>
        /// The nested Properties bag reads this processor through its paramFolder reference, so
        /// every comment edit on the section goes through the same processor that created the
        /// folder.
        /// </summary>
        private ICommandProcessor cp;
        private DnEds eds;

        /// <summary>
        /// Create the parameter container for all of the parameters.
        /// </summary>
        public ParamFolder(ICommandProcessor cp, DnEds eds) : base("Params") {
            this.cp = cp;
            this.eds = eds;
            ImageIndex = 0;//Folder Item.  Must have or mac will display system folders icon.
        }

        /// <summary>
        /// Always draw the plus/minus sign, that is the dynamic part.
        /// </summary>
        public override bool DrawPlus {
            // The expand marker stays visible even when the section has no parameters, because the
            // folder's content is not computed from any count here.
            get {
                return true;
            }
        }

        public override void OnBeforeExpand(TreeListViewCancelEventArgs e) {
            // Image 1 is set while the folder is open and image 0 when it closes, so the icon
            // follows the expanded state.
            ImageIndex = 1;
            base.OnBeforeExpand(e);
        }

        public override void OnBeforeCollapse(TreeListViewCancelEventArgs e) {
            ImageIndex = 0;
            base.OnBeforeCollapse(e);
        }

        public CanPropertyBag Property {
            get {
                // A new bag is built on every read, so the grid always sees the current eds rather
                // than a cached snapshot.
                return new Properties(this, eds);
            }
        }

        /// <summary>
        /// Only handle the comment.
        /// </summary>
        private class Properties : CanPropertyBag {//Section
            DnEds eds;
            ParamFolder paramFolder;
            public Properties(ParamFolder pf, DnEds eds) {
                paramFolder = pf;
                this.eds = eds;
                // The display name from RM.GetString also serves as the property key: OnGetValue
                // and SetPropertyCmd.Do compare against the same resource string, so changing that
                // resource renames the property and still keeps the match working.
                this.Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.comment"), null, typeof(CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
            }
            protected override void OnGetValue(PropertySpecEventArgs e) {
                string propName = e.Property.Name;
                // The stored comment uses "\n" line breaks, and the grid gets "\r\n" instead, so
                // "a\nb" is shown as "a\r\nb"; SetPropertyCmd.Do converts back. Any other name
                // falls through to the base bag.
                if (propName == RM.GetString("properties.comment"))
                    e.Value = eds.ParamsSection.Comment.Replace("\n", "\r\n");
                else
                    base.OnGetValue(e);
            }
            protected override void OnSetValue(PropertySpecEventArgs e) {
                // Grid edits are not written directly; they are wrapped in a command so the change
                // goes through the command processor.
                DoSetProperty(e.Property.Name, e.Value);
            }
            public void DoSetProperty(string property, object value) {
                // The command holds eds, the property name and the new value, and only touches the
                // model when the processor runs its Do.
                paramFolder.cp.Do(new SetPropertyCmd(eds, property, value));
            }



            private class SetPropertyCmd : ICommand {
                DnEds eds;
                string property;
                object value;
                public SetPropertyCmd(DnEds eds, string property, object value) {
                    this.eds = eds;
                    this.property = property;
                    this.value = value;
                }
                /// <summary>
                /// The command reports itself as irreversible and its Undo returns false, so the
                /// processor cannot roll back a comment change.
                /// </summary>
                public bool Reversible {
                    get {
                        return false;
                    }
                }
                public bool Undo() {
                    return false;
                }
                public string Name {
                    get {
                        // The command text fills the "setPropertyTo" resource pattern with the
                        // property name and the new value, in that order.
                        return string.Format(RM.GetString("command.setPropertyTo"), property, value);
                    }
                }
                /// <summary>
                /// Returns true only when the property is the comment. In that case the grid's
                /// "\r\n" breaks become "\n" before storing, so "x\r\ny" is saved as "x\ny". Any
                /// other name is rejected with false and nothing changes.
                /// </summary>
                public bool Do() {
                    string propName = property;
                    if (propName == RM.GetString("properties.comment"))
                        eds.ParamsSection.Comment = ((string)value).Replace("\r\n", "\n");
                    else
                        return false;
                    return true;
                }
            }

        }
    }

    internal class ParamFolderItem : EdsTree.Item {
        /// <summary>
        /// This is the collection whose nodes become child rows. Its Inserted and Removed events
        /// drive the live updates below.
        /// </summary>
        private ParamNodeCollection paramNodes;
        private ICommandProcessor cp;
        private Eds.DeviceNet.DnEds eds;
        /// <summary>
        /// Passed unchanged to each ParamItem, where it picks LinearEnumTypeEditor instead of
        /// EnumTypeEditor for the enum property.
        /// </summary>
        private bool linear;
        public ParamNodeCollection ParamNodes {
            get { return paramNodes; }
        }
        /// <summary>
        /// Create the parameter container for all of the parameters.
        /// </summary>
        public ParamFolderItem(ICommandProcessor cp, ParamNodeCollection paramNodes, DnEds eds, bool linear) : base("Param") {
            this.cp = cp;
            this.paramNodes = paramNodes;
            this.eds = eds;
            this.linear = linear;
            ImageIndex = 0;//Folder Item.  Must have or mac will display system folders icon.
            // These subscriptions let the tree follow changes made to the collection elsewhere,
            // for example by DeleteCmd; Remove detaches them again.
            this.paramNodes.Inserted += new CollectionWithEvents.CollectionChange(paramNodes_Inserted);
            this.paramNodes.Removed += new CollectionWithEvents.CollectionChange(paramNodes_Removed);
        }
        public override void Remove() {
            // Unsubscribing with a new delegate instance works because C# delegates compare equal
            // when their target and method match. Without this, a removed folder would still react
            // to collection events.
            this.paramNodes.Inserted -= new CollectionWithEvents.CollectionChange(paramNodes_Inserted);
            this.paramNodes.Removed -= new CollectionWithEvents.CollectionChange(paramNodes_Removed);
            base.Remove();
        }
        /// <summary>
        /// Draw the plus/minus sign based on the actual state.
        /// </summary>
        public override bool DrawPlus {
            get {
                // The plus sign appears only when there is at least one node to show, since
                // children are built only on expand.
                return paramNodes.Count > 0;
            }
        }
        /// <summary>
        /// Add our Children - the actual ParamItem Trees
        /// </summary>
        /// <param name="e"></param>
        public override void OnBeforeExpand(TreeListViewCancelEventArgs e) {
            ImageIndex = 1;
            // Child rows are created lazily, one ParamItem per node, in collection order, each
            // time the folder opens.
            foreach(ParamNode pn in paramNodes)
                Items.Add(new ParamItem(cp, pn, eds, linear));
            base.OnBeforeExpand(e);
        }
        /// <summary>
        /// Clear the children.
        /// </summary>
        /// <param name="e"></param>
        public override void OnAfterCollapse(TreeListViewEventArgs e) {
            ImageIndex = 0;
            base.OnAfterCollapse(e);
            // Children are cleared after the base collapse handling, so the rows are gone while
            // the folder is closed and are rebuilt fresh on the next expand.
            Items.Clear();
        }
        private void paramNodes_Inserted(int index, object value) {
            // Values that are null or not a ParamNode are ignored, since only ParamNode entries
            // can become rows.
            if(value == null || !(value is ParamNode))
                return;
            try {
                // The parent is opened first so that this folder, and then the new row, can be
                // made visible.
                if(Parent != null && !Parent.IsExpanded)
                    Parent.Expand();
                ParamNode pn = (ParamNode)value;
                ParamItem pi = null;
                // A closed folder has no rows. Expanding it rebuilds every row from the collection
                // through OnBeforeExpand, so the new node's row is looked up rather than added,
                // which would duplicate it. An open folder gets a new row appended directly.
                if(!IsExpanded) {
                    Expand();
                    pi = Find(pn);
                } else {
                    Items.Add(pi = new ParamItem(cp, pn, eds, linear));
                }
                // If a row was found or created, it becomes the only selected row in the list
                // view. Any exception from these steps is caught and discarded, so the insert
                // notification never throws back into the collection.
                if(pi != null)
                    ListView.SingleSelect(pi.Index);
            } catch {
            }
        }
        private void paramNodes_Removed(int index, object value) {
            // A closed folder has no child rows, so there is nothing to remove and the event is
            // ignored.
            if(!IsExpanded)
                return;
            if(value == null || !(value is ParamNode))
                return;
            ParamNode pn = (ParamNode)value;
            ParamItem pi = Find(pn);
            if(pi == null)
                return;
            // The row is removed by its current position among the children. A node with no
            // matching row is left alone.
            Items.RemoveAt(Items.GetIndexOf(pi));
        }
        private ParamItem Find(ParamNode paramNode) {
            int count = Items.Count;
            // This is a linear scan over the children, comparing each row's Param with == and
            // returning the first match, or null. The cast assumes every child is a ParamItem,
            // which holds because only ParamItem rows are added here.
            for(int i = 0; i < count; ++i)
                if(((ParamItem)(object)Items[i]).Param == paramNode)
                    return (ParamItem)(object)Items[i];
            return null;
        }

    }

    /// <summary>
    /// The actual item has a Property window and can be deleted, but has no children.
    /// </summary>
    internal class ParamItem : EdsTree.Item, IHaveProperties, IRemoveable {
        private ParamNode param;
        private ICommandProcessor cp;
        private DnEds eds;
        private bool linear;
        public ParamNode Param {
            get { return param; }
        }

        /// <summary>
        /// Create the parameter item.
        /// </summary>
        public ParamItem(ICommandProcessor cp, ParamNode param, DnEds eds, bool linear) : base(string.Empty) {
            this.cp = cp;
            this.param = param;
            this.eds = eds;
            this.linear = linear;
            ImageIndex = 10;
            // The label is built from the node's current values, for example number 3 and name
            // "Speed" give "3 - Speed".
            UpdateItemText();
            // The subscription keeps the label in step with the node after edits made through
            // SetPropertyCmd or elsewhere.
            param.Modified += new ParamNode.ModifiedDelegate(param_Modified);
        }
        private void UpdateItemText() {
            Text = param.Number.ToString() + " - " + param.ParameterName;
        }
        private void param_Modified(object sender, ParamNode.ModifiedArgs args) {
            // Only changes to the name or number affect the label. Any other modified element
            // returns early without redrawing the text.
            switch(args.Modified) {
            case ParamNode.ModifiedArgs.ModifiedEle.Name:
            case ParamNode.ModifiedArgs.ModifiedEle.Number:
                break;
            default:
                return;
            }
            UpdateItemText();
        }
        /// <summary>
        /// Return the property bag.  This provides the value and type of the properties that can be changed.
        /// </summary>
        public CanPropertyBag Property {
            get {
                // A fresh bag is built on each read. Its constructor calls Refresh, so the bag
                // matches the editor's current comment mode.
                return new Properties(this, linear);
            }
        }

        public void DoSetProperty(string property, object value) {
            // Value edits from the bag arrive here and are wrapped in a SetPropertyCmd for the
            // processor.
            cp.Do(new SetPropertyCmd(param, eds, property, value));
        }
        public void DoSetComment(string property, string comment) {
            // Comment edits from CommentProperties arrive here and are wrapped in a SetCommentCmd.
            cp.Do(new SetCommentCmd(param, eds, property, comment));
        }
        void IRemoveable.DoDelete(DnEds eds, object value) {
            // The row to delete is taken from value, not from this instance, and the eds argument
            // is used rather than the field.
            cp.Do(new DeleteCmd(eds, (ParamItem)value));
        }        /// <summary>
        /// The comment properties of the ParamItem.
        /// </summary>
        public class CommentProperties {
            private ParamItem paramItem;
            private ParamNode param;

            /// <summary>
            /// Create them.
            /// </summary>
            public CommentProperties(ParamItem paramItem) {
                this.paramItem = paramItem;
                // The node is cached at construction, so this bag keeps editing the same ParamNode
                // for as long as it exists.
                this.param = paramItem.param;
            }

            /// <summary>
            /// Add this items parameters to the supplied array.
            /// </summary>
            public void AddParameters(PropertyBag.PropertySpecCollection Properties) {
                // The full value layout is added first and then trimmed. This relies on the
                // collection being empty beforehand, which Refresh ensures by clearing it. The 22
                // specs from AddParameters become 20 comment rows, matching the 20 names handled
                // in OnGetValue and SetCommentCmd.Do.
                ParamItem.Properties.AddParameters(Properties, typeof(byte), false);

                // The removals depend on AddParameters putting Number first and Enum last;
                // reordering those adds would remove the wrong rows.
                Properties.RemoveAt(0);//Number
                Properties.RemoveAt(Properties.Count - 1);//Enum

                //All types must be string.
                foreach(PropertySpec spec in Properties) {
                    // Every comment row is plain text, whatever the value's own type, so editors
                    // and converters are dropped along with the type.
                    spec.TypeName = typeof(string).FullName;
                    spec.EditorTypeName = null; //Can not use CommentEditor (other wise double clicking on name has error because all others cancel editor)
                    spec.ConverterTypeName = null;
                }
            }
            /// <summary>
            /// Get the value when it is requested.  The name of the property determines the value returned.
            /// </summary>
            public void OnGetValue(PropertySpecEventArgs e) {
                string propName = e.Property.Name;
                // Each display name maps to the matching comment field of the node. Names with no
                // match leave e.Value untouched.
                if(propName == RM.GetString("properties.linkPathSize"))//"link path size"
                    e.Value = param.LinkPathSizeComment;
                else if(propName == RM.GetString("properties.linkPath"))
                    e.Value = param.LinkPathComment;
                else if(propName == RM.GetString("properties.descriptor"))
                    e.Value = param.DescriptorComment;
                else if(propName == RM.GetString("properties.dataType"))
                    e.Value = param.DataTypeComment;
                else if(propName == RM.GetString("properties.dataSize"))
                    e.Value = param.DataSizeComment;
                else if(propName == RM.GetString("properties.name"))
                    e.Value = param.ParameterNameComment;
                else if(propName == RM.GetString("properties.unitsString"))
                    e.Value = param.UnitsStringComment;
                else if(propName == RM.GetString("properties.helpString"))
                    e.Value = param.HelpStringComment;
                else if(propName == RM.GetString("properties.minimumValue"))
                    e.Value = param.MinimumValueComment;
                else if(propName == RM.GetString("properties.maximumValue"))
                    e.Value = param.MaximumValueComment;
                else if(propName == RM.GetString("properties.defaultValue"))
                    e.Value = param.DefaultValueComment;
                else if(propName == RM.GetString("properties.scalingMultiplier"))
                    e.Value = param.ScalingMultiplierComment;
                else if(propName == RM.GetString("properties.scalingDivider"))
                    e.Value = param.ScalingDividerComment;
                else if(propName == RM.GetString("properties.scalingBase"))
                    e.Value = param.ScalingBaseComment;
                else if(propName == RM.GetString("properties.scalingOffset"))
                    e.Value = param.ScalingOffsetComment;
                else if(propName == RM.GetString("properties.multiplierLink"))
                    e.Value = param.MultiplierLinkComment;
                else if(propName == RM.GetString("properties.divisorLink"))
                    e.Value = param.DivisorLinkComment;
                else if(propName == RM.GetString("properties.baseLink"))
                    e.Value = param.BaseLinkComment;
                else if(propName == RM.GetString("properties.offsetLink"))
                    e.Value = param.OffsetLinkComment;
                else if(propName == RM.GetString("properties.decimalPrecision"))
                    e.Value = param.DecimalPrecisionComment;
            }

            public void OnSetValue(PropertySpecEventArgs e) {
                // Comments are always strings here because AddParameters retypes every row to
                // string.
                paramItem.DoSetComment(e.Property.Name, (string)e.Value);
            }
        }

        /// <summary>
        /// The properties of the ParamItem.
        /// </summary>
        public class Properties : CanPropertyBag, IAmAEnum {
            private ParamItem paramItem;
            private ParamNode param;
            private bool linear;
            /// <summary>
            /// A non-null value marks comment mode. OnGetValue and OnSetValue check it to decide
            /// between value fields and comment fields, and Refresh sets or clears it.
            /// </summary>
            private CommentProperties commentProperties;

            /// <summary>
            /// Class to derive the descriptor type editor.
            /// </summary>
            public class DescriptorTypeEditor : BinaryCheckedListTypeEditor {
                /// <summary>
                /// Return the names of the check box values.
                /// </summary>
                protected override string[] GetNames() {
                    // The list has 16 entries: seven named flags followed by nine that share the
                    // reserved label. Their order is the order the check boxes appear in.
                    return new string[] {
                                RM.GetString("propname.supportsSettablePath"),
                                RM.GetString("propname.supportsEnumeratedStrings"),
                                RM.GetString("propname.supportsScaling"),
                                RM.GetString("propname.supportsScalingLinks"),
                                RM.GetString("propname.readOnlyParameter"),
                                RM.GetString("propname.monitorParameter"),
                                RM.GetString("propname.supportsExtendedPrecisionScaling"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                RM.GetString("propname.reserved"),
                                };
                }
            }

            /// <summary>
            /// This type converter is modified to show the TypeData dialog or not.
            /// </summary>
            public class DataTypeConverter : TypeConverter {
                /// <summary>
                /// The type data string is a TypeData object.
                /// </summary>
                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
                    // A TypeData is shown in the grid as its TypeName. Other values and targets go
                    // to the base converter.
                    if (destinationType == typeof(string) && value is TypeData)
                        return ((TypeData)value).TypeName;
                    return base.ConvertTo(context, culture, value, destinationType);
                }
                /// <summary>
                /// The string to set is a TypeData object string.
                /// </summary>
                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
                    // Any typed text, listed or not, becomes a new TypeData built from that
                    // string. SetPropertyCmd.Do then applies it to the node.
                    if (value is string)
                        return new TypeData((string)value);
                    return base.ConvertFrom(context, culture, value);
                }
                /// <summary>
                /// Can view the Type as a string (type name).
                /// </summary>
                public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
                    if (destinationType == typeof(string))
                        return true;
                    return base.CanConvertTo(context, destinationType);
                }
                /// <summary>
                /// Can read the type from a string.
                /// </summary>
                public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
                    if (sourceType == typeof(string))
                        return true;
                    return base.CanConvertFrom(context, sourceType);
                }
                /// <summary>
                /// Specifies that this type converter will generate a list (all types) of standard values from the default context.
                /// </summary>
                public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
                    return true;
                }
                /// <summary>
                /// Return the list of string types.
                /// </summary>
                public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                    // The drop-down entries come from TypeData.GetTypeList each time the list is
                    // requested.
                    StandardValuesCollection cln = new StandardValuesCollection(TypeData.GetTypeList());
                    return cln;
                }
                /// <summary>
                /// This means allow a custom type.
                /// </summary>
                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
                    // Returning false leaves the drop-down open to typed entries, which
                    // ConvertFrom then turns into a TypeData.
                    return false;
                }
            }

            /// <summary>
            /// Add the property specs of a param item to the supplied collection.
            /// </summary>
            public static void AddParameters(PropertyBag.PropertySpecCollection Properties, 
                System.Type optional,
                bool linear) {

                //The following are always here
                Properties.Add(new PropertySpec(RM.GetString("properties.number"), typeof(int), RM.GetString("properties.Required"), RM.GetString("properties.desc.number"))); //Number
                // The order of these adds is the display order, and CommentProperties depends on
                // Number being first and Enum being last.
                Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.name")));
                Properties.Add(new PropertySpec(RM.GetString("properties.linkPathSize"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.linkPathSize")));
                Properties.Add(new PropertySpec(RM.GetString("properties.linkPath"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.linkPath2")));
                Properties.Add(new PropertySpec(RM.GetString("properties.descriptor"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.descriptor"), null, typeof(DescriptorTypeEditor), (string)null));
                Properties.Add(new PropertySpec(RM.GetString("properties.dataType"), typeof(TypeData), RM.GetString("properties.Required"), RM.GetString("properties.desc.dataType"), null, (string)null, typeof(DataTypeConverter)));
                // The data size type comes from the caller. Both calls in this code pass
                // typeof(byte), which SetPropertyCmd.Do relies on when it casts the value to byte.
                Properties.Add(new PropertySpec(RM.GetString("properties.dataSize"), optional, RM.GetString("properties.Required"), RM.GetString("properties.desc.dataSize"))); //string, optional parameter
                Properties.Add(new PropertySpec(RM.GetString("properties.unitsString"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.unitsString")));
                Properties.Add(new PropertySpec(RM.GetString("properties.helpString"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.helpString"), null, typeof(CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
                Properties.Add(new PropertySpec(RM.GetString("properties.minimumValue"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.minimumValue")));
                Properties.Add(new PropertySpec(RM.GetString("properties.maximumValue"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.maximumValue")));
                Properties.Add(new PropertySpec(RM.GetString("properties.defaultValue"), typeof(string), RM.GetString("properties.Required"), RM.GetString("properties.desc.defaultValue")));
                Properties.Add(new PropertySpec(RM.GetString("properties.scalingMultiplier"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.scalingMultiplier")));
                Properties.Add(new PropertySpec(RM.GetString("properties.scalingDivider"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.scalingDivider")));
                Properties.Add(new PropertySpec(RM.GetString("properties.scalingBase"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.scalingBase")));
                Properties.Add(new PropertySpec(RM.GetString("properties.scalingOffset"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.scalingOffset")));
                Properties.Add(new PropertySpec(RM.GetString("properties.multiplierLink"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.multiplierLink")));
                Properties.Add(new PropertySpec(RM.GetString("properties.divisorLink"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.divisorLink")));
                Properties.Add(new PropertySpec(RM.GetString("properties.baseLink"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.baseLink")));
                Properties.Add(new PropertySpec(RM.GetString("properties.offsetLink"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.offsetLink")));
                Properties.Add(new PropertySpec(RM.GetString("properties.decimalPrecision"), typeof(string), RM.GetString("properties.Optional"), RM.GetString("properties.desc.decimalPrecision")));

                // Enum is added last, under its own category. The linear flag picks
                // LinearEnumTypeEditor over EnumTypeEditor.
                Properties.Add(new PropertySpec(RM.GetString("properties.enum"), typeof(string), RM.GetString("properties.Enum.section"), RM.GetString("properties.desc.enum"), null, linear ? typeof(LinearEnumTypeEditor) : typeof(EnumTypeEditor), ""));
            }

            /// <summary>
            /// Create them.
            /// </summary>
            public Properties(ParamItem paramItem, bool linear) {
                this.paramItem = paramItem;
                this.param = paramItem.param;
                this.linear = linear;
                // The bag is filled at construction from the shared property editor, so it starts
                // out in that editor's current comment mode.
                ShowToolbar = ShowPropertyToolbar.ShowColumnHeaders;
                Refresh(CommonWindows.Instance.PropertyEditor);
            }
            /// <summary>
            /// Add the properties of this design element to the property window.
            /// Add them in the order that should appear.
            /// </summary>
            public override void Refresh(IPropertyEditor propertyEditor) {
                base.Refresh(propertyEditor);
                // Clearing first lets Refresh run again, for example when the comment mode
                // changes, without stacking a second set of specs on the old ones.
                Properties.Clear();
                // When comments are shown, the rows come from CommentProperties and later reads
                // and writes go to it. Otherwise the value layout is used with a byte data size.
                if(propertyEditor.ShowComments) {
                    commentProperties = new CommentProperties(paramItem);
                    commentProperties.AddParameters(Properties);
                } else {
                    commentProperties = null;
                    AddParameters(Properties, typeof(byte), linear);
                }
            }
            /// <summary>
            /// Get the value when it is requested.  The name of the property determines the value returned.
            /// </summary>
            protected override void OnGetValue(PropertySpecEventArgs e) {
                // In comment mode every read goes to the comment fields. Otherwise the display
                // name picks a node value.
                if(commentProperties != null)
                    commentProperties.OnGetValue(e);
                else {
                    string propName = e.Property.Name;
                    // Data type is wrapped in a TypeData so DataTypeConverter can display it. Enum
                    // is shown as the entry's EnumsText. An unknown name goes to the base bag.
                    if(propName == RM.GetString("properties.number"))
                        e.Value = param.Number;
                    else if(propName == RM.GetString("properties.linkPathSize"))//"link path size"
                        e.Value = param.LinkPathSize;
                    else if(propName == RM.GetString("properties.linkPath"))
                        e.Value = param.LinkPath;
                    else if(propName == RM.GetString("properties.descriptor"))
                        e.Value = param.Descriptor;
                    else if(propName == RM.GetString("properties.dataType"))
                        e.Value = new TypeData(param.DataType);
                    else if(propName == RM.GetString("properties.dataSize"))
                        e.Value = param.DataSize;
                    else if(propName == RM.GetString("properties.name"))
                        e.Value = param.ParameterName;
                    else if(propName == RM.GetString("properties.unitsString"))
                        e.Value = param.UnitsString;
                    else if(propName == RM.GetString("properties.helpString"))
                        e.Value = param.HelpString;
                    else if(propName == RM.GetString("properties.minimumValue"))
                        e.Value = param.MinimumValue;
                    else if(propName == RM.GetString("properties.maximumValue"))
                        e.Value = param.MaximumValue;
                    else if(propName == RM.GetString("properties.defaultValue"))
                        e.Value = param.DefaultValue;
                    else if(propName == RM.GetString("properties.scalingMultiplier"))
                        e.Value = param.ScalingMultiplier;
                    else if(propName == RM.GetString("properties.scalingDivider"))
                        e.Value = param.ScalingDivider;
                    else if(propName == RM.GetString("properties.scalingBase"))
                        e.Value = param.ScalingBase;
                    else if(propName == RM.GetString("properties.scalingOffset"))
                        e.Value = param.ScalingOffset;
                    else if(propName == RM.GetString("properties.multiplierLink"))
                        e.Value = param.MultiplierLink;
                    else if(propName == RM.GetString("properties.divisorLink"))
                        e.Value = param.DivisorLink;
                    else if(propName == RM.GetString("properties.baseLink"))
                        e.Value = param.BaseLink;
                    else if(propName == RM.GetString("properties.offsetLink"))
                        e.Value = param.OffsetLink;
                    else if(propName == RM.GetString("properties.decimalPrecision"))
                        e.Value = param.DecimalPrecision;
                    else if(propName == RM.GetString("properties.enum"))
                        e.Value = param.EnumEntry.EnumsText;
                    else
                        base.OnGetValue(e);
                }
            }
            /// <summary>
            /// Since a number for .Number must be set before the feild name (which has dependencies on param.Number for item string) we will use a cmd statement.
            /// </summary>
            protected override void OnSetValue(PropertySpecEventArgs e) {
                // The same mode test as OnGetValue sends the edit to either a comment command or a
                // value command, so a row always writes to the field it displays.
                if(commentProperties != null)
                    commentProperties.OnSetValue(e);
                else
                    paramItem.DoSetProperty(e.Property.Name, e.Value);
            }

            EnumEntry IAmAEnum.EnumEntry {
                get {
                    // The enum editors reach the node's entry through this interface instead of
                    // through the grid value.
                    return param.EnumEntry;
                }
            }

            int IAmAEnum.LowerBound {
                get {
                    // The enum bounds are read from the current minimum and maximum value strings,
                    // parsed by EnumEntry.ParsePrefixInt each time they are asked for.
                    return EnumEntry.ParsePrefixInt(param.MinimumValue);
                }
            }

            int IAmAEnum.UpperBound {
                get {
                    return EnumEntry.ParsePrefixInt(param.MaximumValue);
                }
            }
        }

        private class SetPropertyCmd : ICommand {
            private ParamNode param;
            private DnEds eds;
            private string property;
            private object value;
            public SetPropertyCmd(ParamNode param, DnEds eds, string property, object value) {
                this.param = param;
                this.eds = eds;
                this.property = property;
                this.value = value;
            }
            public bool Reversible {
                get { return false; }
            }
            public bool Undo() {
                return false;
            }
            public string Name {
                get {
                    // A null value, for example from a failed conversion in the grid, gets the
                    // "settingPropertyInvalid" text with only the property name. Otherwise the
                    // property name and value fill "setPropertyTo".
                    if(value == null)
                        return string.Format(RM.GetString("command.settingPropertyInvalid"), property);
                    return string.Format(RM.GetString("command.setPropertyTo"), property, value);
                }
            }
            public bool Do() {
                string propName = property;
                // Each branch casts the value to the type its spec declared: an int for number, a
                // TypeData for data type, a byte for data size and a string for the rest. An
                // unknown name returns false with no change.
                if(propName == RM.GetString("properties.number"))//"number"
                    param.Number = (int)value;
                else if(propName == RM.GetString("properties.name"))
                    param.ParameterName = (string)value;
                else if(propName == RM.GetString("properties.linkPathSize"))//"link path size"
                    param.LinkPathSize = (string)value;
                else if(propName == RM.GetString("properties.linkPath"))
                    param.LinkPath = (string)value;
                else if(propName == RM.GetString("properties.descriptor"))
                    param.Descriptor = (string)value;
                else if(propName == RM.GetString("properties.dataType")) {
                    ((TypeData)value).SetParam(param);
                    CommonWindows.Instance.PropertyEditor.Refresh();//Requires refreshing maximum and minimum value window data.
                } else if(propName == RM.GetString("properties.dataSize"))
                    param.DataSize = ((byte)value).ToString();
                else if(propName == RM.GetString("properties.unitsString"))
                    param.UnitsString = (string)value;
                else if(propName == RM.GetString("properties.helpString"))
                    param.HelpString = (string)value;
                else if(propName == RM.GetString("properties.minimumValue"))
                    param.MinimumValue = (string)value;
                else if(propName == RM.GetString("properties.maximumValue"))
                    param.MaximumValue = (string)value;
                else if(propName == RM.GetString("properties.defaultValue"))
                    param.DefaultValue = (string)value;
                else if(propName == RM.GetString("properties.scalingMultiplier"))
                    param.ScalingMultiplier = (string)value;
                else if(propName == RM.GetString("properties.scalingDivider"))
                    param.ScalingDivider = (string)value;
                else if(propName == RM.GetString("properties.scalingBase"))
                    param.ScalingBase = (string)value;
                else if(propName == RM.GetString("properties.scalingOffset"))
                    param.ScalingOffset = (string)value;
                else if(propName == RM.GetString("properties.multiplierLink"))
                    param.MultiplierLink = (string)value;
                else if(propName == RM.GetString("properties.divisorLink"))
                    param.DivisorLink = (string)value;
                else if(propName == RM.GetString("properties.baseLink"))
                    param.BaseLink = (string)value;
                else if(propName == RM.GetString("properties.offsetLink"))
                    param.OffsetLink = (string)value;
                else if(propName == RM.GetString("properties.decimalPrecision"))
                    param.DecimalPrecision = (string)value;
                else if(propName == RM.GetString("properties.enum")) {
                    // The enum text typed in the editor is parsed with EnumLexer and EnumParser,
                    // starting from the enum_string rule, into a temporary EnumEntry.
                    EnumEntry tmp = new EnumParser(new EnumLexer(new StringReader(
                        ((string)value)
                        ))).enum_string();
                    // The parsed elements are copied into the node's existing entry, so objects
                    // holding param.EnumEntry keep the same instance.
                    param.EnumEntry.SetElements(tmp);
                } else
                    return false;
                // Reaching this line means a branch matched and the field was written.
                return true;
            }
        }
        private class SetCommentCmd : ICommand {
            private ParamNode param;
            private DnEds eds;
            private string property;
            private string comment;
            public SetCommentCmd(ParamNode param, DnEds eds, string property, string comment) {
                this.param = param;
                this.eds = eds;
                this.property = property;
                this.comment = comment;
            }
            public bool Reversible {
                get { return false; }
            }
            public bool Undo() {
                return false;
            }
            public string Name {
                get {
                    // The command text shows the property name and the new comment through the
                    // "setCommentOfPropertyTo" pattern.
                    return string.Format(RM.GetString("command.setCommentOfPropertyTo"), property, comment);
                }
            }
            public bool Do() {
                string propName = property;
                // These are the same 20 names as in CommentProperties.OnGetValue, each writing its
                // comment field. Number and Enum have no comment branch and return false.
                if(propName == RM.GetString("properties.linkPathSize"))//"link path size"
                    param.LinkPathSizeComment = comment;
                else if(propName == RM.GetString("properties.linkPath"))
                    param.LinkPathComment = comment;
                else if(propName == RM.GetString("properties.descriptor"))
                    param.DescriptorComment = comment;
                else if(propName == RM.GetString("properties.dataType"))
                    param.DataTypeComment = comment;
                else if(propName == RM.GetString("properties.dataSize"))
                    param.DataSizeComment = comment;
                else if(propName == RM.GetString("properties.name"))
                    param.ParameterNameComment = comment;
                else if(propName == RM.GetString("properties.unitsString"))
                    param.UnitsStringComment = comment;
                else if(propName == RM.GetString("properties.helpString"))
                    param.HelpStringComment = comment;
                else if(propName == RM.GetString("properties.minimumValue"))
                    param.MinimumValueComment = comment;
                else if(propName == RM.GetString("properties.maximumValue"))
                    param.MaximumValueComment = comment;
                else if(propName == RM.GetString("properties.defaultValue"))
                    param.DefaultValueComment = comment;
                else if(propName == RM.GetString("properties.scalingMultiplier"))
                    param.ScalingMultiplierComment = comment;
                else if(propName == RM.GetString("properties.scalingDivider"))
                    param.ScalingDividerComment = comment;
                else if(propName == RM.GetString("properties.scalingBase"))
                    param.ScalingBaseComment = comment;
                else if(propName == RM.GetString("properties.scalingOffset"))
                    param.ScalingOffsetComment = comment;
                else if(propName == RM.GetString("properties.multiplierLink"))
                    param.MultiplierLinkComment = comment;
                else if(propName == RM.GetString("properties.divisorLink"))
                    param.DivisorLinkComment = comment;
                else if(propName == RM.GetString("properties.baseLink"))
                    param.BaseLinkComment = comment;
                else if(propName == RM.GetString("properties.offsetLink"))
                    param.OffsetLinkComment = comment;
                else if(propName == RM.GetString("properties.decimalPrecision"))
                    param.DecimalPrecisionComment = comment;
                else
                    return false;
                // True is returned only after a comment field was assigned.
                return true;
            }
        }

        private class DeleteCmd : ICommand {
            private DnEds eds;
            private ParamItem delParam;
            public DeleteCmd(DnEds e, ParamItem p) {
                eds = e;
                delParam = p;
            }
            public bool Reversible {
                get { return false; }
            }
            public bool Undo() {
                return false;
            }
            public string Name {
                get {
                    return string.Format(RM.GetString("command.deleteParam"), delParam.Text);
                }
            }
            public bool Do() {
                // The count is taken before removing, because success is judged by whether the
                // collection shrank.
                int c = eds.ParamsSection.ParamNodes.Count;
                eds.ParamsSection.ParamNodes.Remove(delParam.param);
                // If the count drops, for example from 5 to 4, the result is true. If the node was
                // not in the collection, the count stays the same and the result is false. When
                // this is the collection a ParamFolderItem watches, its Removed handler also drops
                // the tree row.
                return eds.ParamsSection.ParamNodes.Count < c;
            }
        }
    }
}
