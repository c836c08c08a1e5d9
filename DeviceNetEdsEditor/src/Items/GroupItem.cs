/*
 * Shows one parameter group of a DeviceNet EDS as a tree item whose text gives its number, name
 * and member count, and lets the property grid edit or delete it. The item subscribes to the
 * group's Modified event and rebuilds its text when the number, name or member list changes.
 * Property reads come straight from the GroupEntry. Every write and the delete are wrapped in
 * command objects and handed to the shared ICommandProcessor, and none of these commands can be
 * undone. The parameter list is edited as comma-separated parameter numbers, either typed or built
 * from a drop-down of checkable parameters.
 */
namespace DeviceNetEdsEditor.Items {
    using System;
    using static DeviceNetEdsEditor.EdsTree;
    using Eds.DeviceNet;
    using ControlsBase;
    using Command;

    /// <summary>
    /// Keeps the command processor and document so that the nested property bag and the delete
    /// command can send edits through them.
    /// </summary>
    class GroupItem : Item , IHaveProperties, IRemoveable {
        ICommandProcessor cp;
        GroupEntry groupEntry;
        DnEds eds;

        public GroupEntry Group {
            get { return groupEntry; }
        }

        /// <summary>
        /// The base text is empty and is set at once by UpdateItemText; after that, the Modified
        /// subscription is the only thing in this class that keeps the text current.
        /// </summary>
        public GroupItem(ICommandProcessor cp, GroupEntry groupEntry, DnEds eds) : base("") {
            this.cp = cp;
            this.groupEntry = groupEntry;
            this.eds = eds;
            UpdateItemText();
            groupEntry.Modified += new GroupEntry.ModifiedDelegate(groupEntry_Modified);
            this.ImageIndex = (int)EdsTree.Icon.Group;
        }

        void UpdateItemText(){
            // Example: group 3 named Motor with two members reads 3 - Motor(2); the count comes
            // from Members, so a Param change must refresh the text too.
            this.Text = groupEntry.GrpNumber + " - " + groupEntry.Name + "(" + groupEntry.Members.Count + ")";
        }

        void groupEntry_Modified(object sender, GroupEntry.ModifiedArgs args) {
            // Any other kind of change falls through the switch and leaves the text as it is.
            switch (args.Modified){
                case GroupEntry.ModifiedArgs.ModifiedEle.Number:
                case GroupEntry.ModifiedArgs.ModifiedEle.Name:
                case GroupEntry.ModifiedArgs.ModifiedEle.Param:
                    UpdateItemText();
                    break;
            }
        }

        /// <summary>
        /// A new bag is built on each read; its values are read from the GroupEntry when the grid
        /// asks for them, not stored in the bag.
        /// </summary>
        public CanPropertyBag Property {
            get { return new Properties(this, eds); }
        }

        /// <summary>
        /// The target is taken from the value argument, not from this, and cast to GroupItem, so a
        /// value of another type throws InvalidCastException; the command removes from the eds
        /// argument, not the field.
        /// </summary>
        void IRemoveable.DoDelete(DnEds eds, object value) {
            cp.Do(new DeleteCmd(eds, (GroupItem)value));
        }

        /// <summary>
        /// Exposes three grid rows whose display names are localized strings; the same strings
        /// serve as keys in OnGetValue and in SetPropertyCmd.Do, so all three places must stay in
        /// step.
        /// </summary>
        class Properties : CanPropertyBag {
            GroupItem groupItem;
            GroupEntry groupEntry;
            DnEds eds;

            public Properties(GroupItem groupItem, DnEds eds) {
                this.groupItem = groupItem;
                groupEntry = groupItem.groupEntry;
                this.eds = eds;

                Properties.Add(new PropertySpec(RM.GetString("properties.number"), typeof(int), RM.GetString("properties.misc"), RM.GetString("properties.desc.index")));
                Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.entryName")));
                // Only the parameters row gets a custom editor, the drop-down ParametersTypeEditor
                // below.
                Properties.Add(new PropertySpec(RM.GetString("properties.parameters"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.parameters"), null, typeof(ParametersTypeEditor), null));
            }

            protected override void OnGetValue(PropertySpecEventArgs e) {
                string name = e.Property.Name;
                if (name == RM.GetString("properties.number")) {
                    e.Value = groupEntry.GrpNumber;
                }
                else if (name == RM.GetString("properties.name")) {
                    e.Value = groupEntry.Name;
                }
                else if (name == RM.GetString("properties.parameters")) {
                    // Members are joined with a comma and a space, and a group with no members
                    // yields an empty string.
                    string value = string.Empty;
                    foreach (AstUShort astU in groupEntry.Members) {
                        if (value.Length > 0) value += ", ";
                        value += astU.GetProp();
                    }
                    e.Value = value;
                }
                else {
                    base.OnGetValue(e);
                }
            }

            protected override void OnSetValue(PropertySpecEventArgs e) {
                DoSetProperty(e.Property.Name, e.Value);
            }

            public void DoSetProperty(string property, object value) {
                // The change goes through the owning item's command processor, so it is run as a
                // command rather than written to the entry here.
                groupItem.cp.Do(new SetPropertyCmd(groupEntry, property, value));
            }

            /// <summary>
            /// Applies one property write by row name; Do returns false for an unknown name so the
            /// caller can tell that nothing changed.
            /// </summary>
            class SetPropertyCmd : ICommand {
                GroupEntry groupEntry;
                string property;
                object value;

                public SetPropertyCmd(GroupEntry groupEntry, string property, object value) {
                    this.groupEntry = groupEntry;
                    this.property = property;
                    this.value = value;
                }
                #region ICommand Members

                public bool Reversible { get { return false; } }
                public bool Undo() { return false; }
                public string Name { get { return String.Format(RM.GetString("command.setPropertyTo"), property, value); } }

                public bool Do() {
                    string name = property;
                    if (name == RM.GetString("properties.number")) {
                        // This is an unboxing cast, so value must be a boxed int, as the
                        // typeof(int) row supplies; any other type throws.
                        groupEntry.SetNumber((int)value);
                    }
                    else if (name == RM.GetString("properties.name")) {
                        groupEntry.SetName((string)value);
                    }
                    else if (name == RM.GetString("properties.parameters")) {
                        // Blank pieces are skipped, so 5,,12, gives members 5 and 12; a
                        // non-numeric or over-65535 piece makes ushort.Parse throw before
                        // SetMembers runs, leaving the group unchanged.
                        Eds.DeviceNet.Collections.AstUShortCollection astCol = new Eds.DeviceNet.Collections.AstUShortCollection();
                        foreach (string p in ((string)value).Split(','))
                            if (p.Trim().Length > 0) astCol.Add(new AstUShort(ushort.Parse(p.Trim())));
                        groupEntry.SetMembers(astCol);
                    }
                    else {
                        return false;
                    }

                    return true;
                }

                #endregion
            }

            /// <summary>
            /// A drop-down that lists every parameter of the document with a check box, pre-checked
            /// where that parameter number is already a member of the group.
            /// </summary>
            class ParametersTypeEditor : System.Drawing.Design.UITypeEditor {
                #region IUITypeEditor Members
                private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
                public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
                    // Without a context instance, a service provider or the editor service, the
                    // incoming value is returned unchanged.
                    if (context != null && context.Instance != null && provider != null) {
                        // context.Instance is cast to Properties, so this editor only serves that
                        // bag; being nested, it reads the bag's private eds and groupEntry
                        // directly.
                        Properties prop = (Properties)context.Instance;
                        edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)
                        provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));

                        if (edSvc != null) {
                            System.Windows.Forms.CheckedListBox box = new System.Windows.Forms.CheckedListBox();
                            box.BorderStyle = System.Windows.Forms.BorderStyle.None;

                            foreach (ParamNode paramNode in prop.eds.ParamsSection.ParamNodes) {
                                bool check = false;
                                foreach (AstUShort astNode in prop.groupEntry.Members) {
                                    if (astNode.Value == paramNode.Number) {
                                        check = true; break;
                                    }
                                }

                                // Each item text starts with the parameter number followed by a
                                // space; the read-back loop below cuts the number out at that
                                // first space.
                                box.Items.Add(String.Format("{0} - {1}",
                                    paramNode.Number, paramNode.ParameterName), check);
                            }

                            box.CheckOnClick = true;
                            // Example: a preferred height of 200 gives 280, while 800 gives 1120
                            // and is capped at half of a 1000-pixel working area, so the box gets
                            // 500.
                            box.Height = Math.Min(
                                (int)(box.PreferredHeight * 1.4), // +40%
                                System.Windows.Forms.Screen.FromControl(box).WorkingArea.Height / 2);

                            // DropDownControl returns only when the drop-down closes, so the check
                            // states read next are the user's final choice.
                            edSvc.DropDownControl(box);

                            // Builds numbers joined by bare commas, e.g. checking 3 and 7 gives
                            // 3,7, which SetPropertyCmd.Do splits back; with nothing checked the
                            // result is empty and so is the new member list.
                            System.Text.StringBuilder builder = new System.Text.StringBuilder();
                            for (int i = 0; i < box.Items.Count; i++) {
                                if (box.GetItemChecked(i)) {
                                    if (builder.Length > 0) builder.Append(',');
                                    string itemStr = (string)box.Items[i];
                                    builder.Append(itemStr.Substring(0, itemStr.IndexOf(' ')));
                                }
                            }

                            value = builder.ToString();
                        }
                    }
                    return value;
                }

                public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
                    if (context != null && context.Instance != null) {
                        return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
                    }
                    return base.GetEditStyle(context);
                }

                void ValueChanged(object sender, System.EventArgs e) {
                    if (edSvc != null) {
                        edSvc.CloseDropDown();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Do reports success only if the groups collection got smaller, so a group that was not in
        /// it gives false.
        /// </summary>
        class DeleteCmd : ICommand {
            DnEds eds;
            GroupItem delGroup;

            public DeleteCmd(DnEds e, GroupItem g) {
                eds = e;
                delGroup = g;
            }

            #region ICommand Members

            public bool Reversible { get { return false; } }
            public bool Undo() { return false; }
            /// <summary>
            /// Uses the tree item's text as it is when Name is read, i.e. number, name and member
            /// count.
            /// </summary>
            public string Name { get { return String.Format(RM.GetString("command.deleteGroup"), delGroup.Text); } }

            public bool Do() {
                int count = eds.GroupsSection.Groups.Count;
                eds.GroupsSection.Groups.Remove(delGroup.Group);
                return eds.GroupsSection.Groups.Count < count;
            }

            #endregion
        }


    }
}
