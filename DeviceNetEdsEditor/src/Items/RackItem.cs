/*
 * Shows one rack entry of an EDS modular section as a tree item whose text is the product name
 * found for the rack's five-part electronic key. The item listens to the entry's Modified event
 * and renames itself when a key field changes. Property returns a property bag for the grid. Its
 * edits, and deletes through IRemoveable, are wrapped in ICommand objects and run through the
 * shared command processor, so they reach rackEntry only inside a command's Do. A nested
 * DeviceInfo holds a read-only copy of the key, and DeviceObjectConverter turns that copy into a
 * rack product name or a drop-down of known rack names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using static DeviceNetEdsEditor.EdsTree;
using Command;
using ControlsBase;
using BraveNex;
using Eds.DeviceNet;

namespace DeviceNetEdsEditor.Items
{
    /// <summary>
    /// Tree item for a RackFields entry: Property supplies the grid bag and DoDelete removes the
    /// entry through a command.
    /// </summary>
    class RackItem : Item, IHaveProperties, IRemoveable
    {
        /// <summary>
        /// Command processor through which deletes and property sets on this rack are run.
        /// </summary>
        private ICommandProcessor cp;
        /// <summary>
        /// The edited rack record; nested bags and commands keep the same reference and write to it
        /// directly.
        /// </summary>
        private RackFields rackEntry;
        private DnEds eds;
        /// <summary>
        /// Project whose known racks are searched by product name or electronic key.
        /// </summary>
        private EdsEditorPrj edsEditorPrj;

        /// <summary> Accessor for the <see cref="Eds.DeviceNet.RackFields"/> object this item wraps around. </summary>
        public RackFields Rack { get { return rackEntry; } }

        /// <summary>
        /// The base text starts empty and UpdateItemText sets it from the rack name before the
        /// Modified handler is attached.
        /// </summary>
        public RackItem(ICommandProcessor cp, RackFields rackEntry, DnEds eds, EdsEditorPrj edsEditorPrj)
            : base(string.Empty)
        {
            this.cp = cp;
            this.rackEntry = rackEntry;
            this.eds = eds;
            this.edsEditorPrj = edsEditorPrj;
            UpdateItemText();
            // wait until after updating the item in case the data is invalid to avoid an exception
            rackEntry.Modified += new RackFields.ModifiedDelegate(rackEntry_Modified);
            ImageIndex = 9;
        }

        /// <summary>
        /// Linear search of the project's racks by product name; the first match wins if names
        /// repeat, and null means no rack has that name.
        /// </summary>
        private EdsEditorPrj.Rack FindRack(string name)
        {
            foreach (EdsEditorPrj.Rack r in edsEditorPrj.GetRacks())
                if (r.EdsInfo.ProductName == name) return r;
            return null;
        }

        /// <summary>
        /// Builds the key from the five stored fields and asks the project for the rack;
        /// GetSlotNames relies on the null it returns when none matches.
        /// </summary>
        private EdsEditorPrj.Rack FindRack()
        {
            return edsEditorPrj.FindRack(new ElectronicKey(
                rackEntry.VendorID,
                rackEntry.ProdType,
                rackEntry.ProdCode,
                rackEntry.MajorRev,
                rackEntry.MinorRev));
        }
        /// <summary>
        /// Same key as FindRack, but the name is resolved through Pool.Instance rather than the
        /// project.
        /// </summary>
        private string FindRackName()
        {
            return FindRackName(new ElectronicKey(
                rackEntry.VendorID,
                rackEntry.ProdType,
                rackEntry.ProdCode,
                rackEntry.MajorRev,
                rackEntry.MinorRev));
        }

        public string FindRackName(ElectronicKey rack)
        {
            Pool.EdsInfo info = Pool.Instance.GetRack(rack);
            // An unknown key yields an empty string, so the tree item then shows no text.
            if (info == null) return string.Empty;
            return info.ProductName;
        }

        /// <summary>
        /// Follows the rack's own EDS from ModularSection.Rule to the parameter, then to its enum,
        /// and returns one "value text" string per enum element. For example, an element with Value
        /// 2 and Text "Left" gives "2 Left". It returns null when the rack, its EDS, the rule or
        /// the enum is missing.
        /// </summary>
        public string[] GetSlotNames()
        {
            EdsEditorPrj.Rack rack = FindRack();
            if (rack == null) return null;
            // This local eds is the referenced rack's document and hides the field, which is the
            // document being edited.
            DnEds eds = rack.Eds;
            if (eds == null || eds.ModularSection.Rule == string.Empty) return null;
            ParamNode param = eds.ParamsSection.FindParam(eds.ModularSection.Rule);
            EnumEntry enumList = eds.ParamsSection.FindEnum(param);
            if (enumList == null) return null;
            int count = enumList.Elements.Count;
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
            {
                // Defaulting to empty keeps the array the same length as the element list when a
                // value is invalid or its formatting throws, so indices stay aligned with enum
                // elements.
                names[i] = string.Empty;
                EnumEntry.Element ele = enumList.Elements[i];
                try
                {
                    if (ele.ValueValid) names[i] = ele.Value.ToString() + " " + ele.Text;
                }
                catch
                {
                }
            }
            return names;
        }

        /// <summary>
        /// Maps a product name chosen in the grid back to a key: an unknown name sets all five key
        /// fields to zero, a known one copies its key. Text is then refreshed.
        /// </summary>
        public void SetRackName(string rack)
        {
            EdsEditorPrj.Rack rackInfo = FindRack(rack);
            if (rackInfo == null)
            {
                rackEntry.VendorID = 0;
                rackEntry.ProdType = 0;
                rackEntry.ProdCode = 0;
                rackEntry.MajorRev = 0;
                rackEntry.MinorRev = 0;
            }
            else
            {
                rackEntry.VendorID = rackInfo.EdsInfo.Key.VendCode;
                rackEntry.ProdType = rackInfo.EdsInfo.Key.ProdType;
                rackEntry.ProdCode = rackInfo.EdsInfo.Key.ProdCode;
                rackEntry.MajorRev = rackInfo.EdsInfo.Key.MajRev;
                rackEntry.MinorRev = rackInfo.EdsInfo.Key.MinRev;
            }
            UpdateItemText();
        }

        private void UpdateItemText()
        {
            Text = FindRackName();
        }

        /// <summary>
        /// Only the five key fields affect the displayed name, so changes to any other field are
        /// ignored.
        /// </summary>
        private void rackEntry_Modified(object sender, RackFields.ModifiedArgs args)
        {
            switch (args.Modified)
            {
                case RackFields.ModifiedArgs.ModifiedEle.VendorID:
                case RackFields.ModifiedArgs.ModifiedEle.ProductType:
                case RackFields.ModifiedArgs.ModifiedEle.ProductCode:
                case RackFields.ModifiedArgs.ModifiedEle.MajorRev:
                case RackFields.ModifiedArgs.ModifiedEle.MinorRev:
                    UpdateItemText();
                    break;
            }
        }

        /// <summary>
        /// A new bag is built on each access, so it reads rackEntry at that moment rather than
        /// holding stale values.
        /// </summary>
        public CanPropertyBag Property
        {
            get { return new Properties(this, eds); }
        }

        /// <summary>
        /// value must be a RackItem or the cast throws; the command runs against the document
        /// passed in, not the stored field.
        /// </summary>
        void IRemoveable.DoDelete(DnEds eds, object value)
        {
            cp.Do(new DeleteCmd(eds, (RackItem)value));
        }

        // -------------------------------------------------------------------
        // A nested class to create the properties
        private class Properties : CanPropertyBag, IAmARacker, ISupportSlotSelector
        {
            private RackItem rackItem;
            /// <summary>
            /// Same RackFields object as rackItem.rackEntry, not a copy.
            /// </summary>
            private RackFields rackEntry;
            private DnEds eds;

            public Properties(RackItem rackItem, DnEds eds)
            {
                this.rackItem = rackItem;
                rackEntry = rackItem.rackEntry;
                this.eds = eds;

                // Both properties share one category; device data uses DeviceObjectConverter for
                // display and the drop-down, and legal slots use the SlotSelector editor.
                string catPathing = RM.GetString("properties.plugModuleInto");
                Properties.Add(new PropertySpec(RM.GetString("properties.deviceData"),
                    typeof(DeviceInfo), catPathing, RM.GetString("properties.desc.deviceData"), null,
                    null, typeof(DeviceObjectConverter)));
                Properties.Add(new PropertySpec(RM.GetString("properties.legalSlots"),
                    typeof(string), catPathing, RM.GetString("properties.desc.legalSlots"), null,
                    typeof(SlotSelector), null));
            }

            /// <summary>
            /// Property names are the localized resource strings, so matching is by those strings.
            /// Device data returns a fresh DeviceInfo snapshot of the key, and legal slots return
            /// the stored text.
            /// </summary>
            protected override void OnGetValue(PropertySpecEventArgs e)
            {
                string propName = e.Property.Name;
                if (propName == RM.GetString("properties.deviceData"))
                    e.Value = new DeviceInfo(rackItem.edsEditorPrj,
                        rackEntry.VendorID, rackEntry.ProdType, rackEntry.ProdCode,
                        rackEntry.MajorRev, rackEntry.MinorRev, this);
                else if (propName == RM.GetString("properties.legalSlots"))
                    e.Value = rackEntry.LegalSlotText;
                else
                    base.OnGetValue(e);
            }

            protected override void OnSetValue(PropertySpecEventArgs e)
            {
                // Every grid edit goes through the command processor instead of writing rackEntry
                // here.
                DoSetProperty(e.Property.Name, e.Value);
            }

            //-----------------------------------------------------------------------
            // implement the IAmARacker interface
            string[] IAmARacker.GetRackNames()
            {
                // Supplies the rack-name drop-down in the order GetRacks returns them, or null
                // when the project has no racks.
                EdsEditorPrj.Rack[] racks = rackItem.edsEditorPrj.GetRacks();
                int count = racks.Length;
                if (count == 0) return null;
                string[] names = new string[count];
                for (int i = 0; i < count; i++)
                    names[i] = racks[i].EdsInfo.ProductName;
                return names;
            }

            // implement the ISupportSlotSelector interface
            public string[] GetSlotNames()
            {
                return rackItem.GetSlotNames();
            }

            public ushort[] GetLegalSlots()
            {
                // Null stands for "no legal slots", both when the list is absent and when it is
                // empty.
                if (rackEntry.LegalSlots == null || rackEntry.LegalSlots.Count == 0)
                    return null;
                ushort[] vals = new ushort[rackEntry.LegalSlots.Count];
                for (int j = 0; j < rackEntry.LegalSlots.Count; j++)
                    vals[j] = ((AstUShort)rackEntry.LegalSlots[j]).Value;
                return vals;
            }

            // -------------------------------------------------------------------
            // Do the actual setting of the property
            public void DoSetProperty(string property, object value)
            {
                // Wraps the change in a command so the processor performs it.
                rackItem.cp.Do(new SetPropertyCmd(rackItem, property, value));
            }

            // -------------------------------------------------------------------
            // A nested class to implement to command to set the properties
            private class SetPropertyCmd : ICommand
            {
                private RackFields rackEntry;
                private RackItem rackItem;
                string property;
                object value;

                public SetPropertyCmd(RackItem rackItem, string property, object value)
                {
                    this.rackItem = rackItem;
                    rackEntry = rackItem.rackEntry;
                    this.property = property;
                    this.value = value;
                }

                /// <summary>
                /// These commands cannot be undone, and Undo always reports failure.
                /// </summary>
                public bool Reversible { get { return false; } }

                public bool Undo()
                {
                    return false;
                }

                public string Name
                {
                    // Describes the command from the property name and new value for the
                    // processor.
                    get { return String.Format(RM.GetString("command.setPropertyTo"), property, value); }
                }

                /// <summary>
                /// Device data values are product names handed to SetRackName, which rewrites the
                /// key. Legal slot values replace the slot text. Any other name returns false
                /// without refreshing the grid.
                /// </summary>
                public bool Do()
                {
                    string name = property;
                    if (name == RM.GetString("properties.deviceData"))
                        rackItem.SetRackName((string)value);
                    else if (name == RM.GetString("properties.legalSlots"))
                        rackEntry.LegalSlotText = (string)value;
                    else
                        return false;
                    // The grid refreshes after a successful change so the converter re-evaluates
                    // the rack name shown.
                    CommonWindows.Instance.PropertyEditor.Refresh();
                    return true;
                }

            }

            // -------------------------------------------------------------------
            // A nested class to convert the device data to a rack name for properties
            internal class DeviceObjectConverter : ExpandableObjectConverter
            {
                public override object ConvertTo(ITypeDescriptorContext context,
                    System.Globalization.CultureInfo culture,
                    object value, Type destinationType)
                {
                    // Only DeviceInfo-to-string is handled here: the key is looked up in the
                    // project, and a missing rack shows the invalidRackDoesntExist resource text
                    // instead of a name.
                    if (destinationType == typeof(string)
                        && value is DeviceInfo)
                    {
                        DeviceInfo info = (DeviceInfo)value;
                        ElectronicKey rack = new ElectronicKey(info.VendorCode, info.ProductType, info.ProductCode,
                            info.MajorRevision, info.MinorRevision);
                        EdsEditorPrj.Rack rackEds = info.EdsEditorPrj.FindRack(rack);
                        if (rackEds == null)
                            return RM.GetString("invalidRackDoesntExist");
                        else
                            return rackEds.EdsInfo.ProductName;
                    }
                    return base.ConvertTo(context, culture, value, destinationType);
                }

                public override object ConvertFrom(ITypeDescriptorContext context,
                    System.Globalization.CultureInfo culture,
                    object value)
                {
                    // Strings pass through unchanged and reach SetPropertyCmd.Do as the product
                    // name.
                    if (value is string)
                        return value;
                    return base.ConvertFrom(context, culture, value);
                }

                // IAmARacker drop down for rack name
                public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
                {
                    // String input is allowed only when the grid object is an IAmARacker, which is
                    // what the Properties bag implements.
                    if (context.Instance is IAmARacker
                        && sourceType == typeof(string))
                        return true;
                    return base.CanConvertFrom(context, sourceType);
                }
                public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    // The drop-down appears only for IAmARacker instances, and GetStandardValues
                    // checks this again before casting.
                    if (context.Instance is IAmARacker)
                        return true;
                    return false;
                }
                public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
                {
                    if (!GetStandardValuesSupported(context)) return null;
                    string[] names = ((IAmARacker)context.Instance).GetRackNames();
                    return new TypeConverter.StandardValuesCollection(names);
                }
                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
                {
                    // Not exclusive, so a typed name outside the list is accepted; SetRackName
                    // then zeroes the key if no rack matches.
                    return false;
                }
            }
            // -------------------------------------------------------------------
            // A Nested class to implement the item used for Device
            private class DeviceInfo : DynamicTypeDescriptor, IHaveProperties
            {
                /// <summary>
                /// The five fields hold a snapshot of the rack key taken when the grid read the
                /// value.
                /// </summary>
                private ushort vendorCode;
                private ushort prodType;
                private ushort prodCode;
                private byte minorRev;
                private byte majorRev;
                private EdsEditorPrj edsEditorPrj;
                /// <summary>
                /// Back reference used to reach the rack item's command processor and edited
                /// document.
                /// </summary>
                private RackItem.Properties properties;

                public ushort VendorCode { get { return vendorCode; } }
                public ushort ProductType { get { return prodType; } }
                public ushort ProductCode { get { return prodCode; } }
                public byte MajorRevision { get { return majorRev; } }
                public byte MinorRevision { get { return minorRev; } }

                public DeviceInfo(EdsEditorPrj edsEditorPrj,
                    ushort vendor, ushort type, ushort code, byte maj, byte min, RackItem.Properties p)
                {
                    this.edsEditorPrj = edsEditorPrj;
                    vendorCode = vendor;
                    prodType = type;
                    prodCode = code;
                    majorRev = maj;
                    minorRev = min;
                    properties = p;
                }

                /// <summary>
                /// Hidden from the grid; each access builds a new bag over this snapshot.
                /// </summary>
                [Browsable(false)]
                public CanPropertyBag Property
                {
                    get
                    {
                        return new DeviceInfo.Properties(this, properties.rackItem.cp, properties.eds);
                    }
                }

                /// <summary>
                /// Descriptors come from the nested bag, so the expanded device data shows the five
                /// key fields.
                /// </summary>
                protected override PropertyDescriptorCollection GetDesc()
                {
                    return ((DeviceInfo.Properties)Property).GetDesc();
                }

                [Browsable(false)]
                internal EdsEditorPrj EdsEditorPrj
                {
                    // Lets DeviceObjectConverter look the key up in the project.
                    get { return edsEditorPrj; }
                }

                public class Properties : CanPropertyBag
                {
                    private DnEds eds;
                    private DeviceInfo info;
                    private ICommandProcessor cp;
                    /// <summary>
                    /// Names are read from resources for each instance, and SetPropertyCmd.Do
                    /// compares against those of a freshly built instance.
                    /// </summary>
                    public readonly string propVendor = RM.GetString("properties.vendorCode");
                    public readonly string propType = RM.GetString("properties.productType");
                    public readonly string propCode = RM.GetString("properties.productCode");
                    public readonly string propMajorRev = RM.GetString("properties.majorRevision");
                    public readonly string propMinorRev = RM.GetString("properties.minorRevision");

                    public Properties(DeviceInfo info, ICommandProcessor cp, DnEds eds)
                    {
                        this.info = info;
                        this.eds = eds;
                        this.cp = cp;

                        Properties.Add(new PropertySpec(propVendor,
                            typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.vendorCode3")));
                        Properties.Add(new PropertySpec(propType,
                            typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.productType3")));
                        Properties.Add(new PropertySpec(propCode,
                            typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.productCode3")));
                        Properties.Add(new PropertySpec(propMajorRev,
                            typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.majorRevision3")));
                        Properties.Add(new PropertySpec(propMinorRev,
                            typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.minorRevision3")));
                        // All five fields are marked read-only, so the grid shows the key without
                        // offering edits.
                        foreach (PropertySpec prop in Properties)
                            prop.ReadOnly = true;
                    }

                    public PropertyDescriptorCollection GetDesc()
                    {
                        // Asks the bag's own type descriptor for its property list, with no
                        // attribute filter.
                        return ((ICustomTypeDescriptor)this).GetProperties(null);
                    }

                    protected override void OnGetValue(PropertySpecEventArgs e)
                    {
                        object ret;
                        if (GetTheValue(e.Property.Name, out ret))
                            e.Value = ret;
                        else
                            base.OnGetValue(e);
                    }

                    /// <summary>
                    /// Maps a property name to the matching snapshot field; an unknown name gives
                    /// null and false so the caller can fall back to the base.
                    /// </summary>
                    public bool GetTheValue(string name, out object value)
                    {
                        if (name == propVendor)
                            value = info.vendorCode;
                        else if (name == propType)
                            value = info.prodType;
                        else if (name == propCode)
                            value = info.prodCode;
                        else if (name == propMajorRev)
                            value = info.majorRev;
                        else if (name == propMinorRev)
                            value = info.minorRev;
                        else
                        {
                            value = null;
                            return false;
                        }
                        return true;
                    }

                    protected override void OnSetValue(PropertySpecEventArgs e)
                    {
                        string name = e.Property.Name;
                        if (!SetTheValue(name, e.Value))
                            base.OnSetValue(e);
                    }

                    /// <summary>
                    /// The grid is refreshed only when the command reports success.
                    /// </summary>
                    public bool SetTheValue(string name, object value)
                    {
                        if (!DoSetProperty(info, name, value))
                            return false;

                        // force the property grid to refresh itself.
                        CommonWindows.Instance.PropertyEditor.Refresh();

                        return true;
                    }

                    // -------------------------------------------------------------------
                    // Do the actual setting of the property
                    public bool DoSetProperty(DeviceInfo info, string name, object value)
                    {
                        // Returns the processor's result for the command it runs.
                        return cp.Do(new SetPropertyCmd(eds, info, name, value));
                    }

                    // -------------------------------------------------------------------
                    // A nested class to implement to command to set the properties
                    private class SetPropertyCmd : ICommand
                    {
                        private DnEds eds;
                        private DeviceInfo info;
                        private string name;
                        object value;

                        public SetPropertyCmd(DnEds eds, DeviceInfo info, string name, object value)
                        {
                            this.eds = eds;
                            this.info = info;
                            this.name = name;
                            this.value = value;
                        }

                        public bool Reversible { get { return false; } }

                        public bool Undo()
                        {
                            return false;
                        }

                        public string Name
                        {
                            // Describes the command from the snapshot, the property name and the
                            // value.
                            get { return String.Format(RM.GetString("setPropertyTo"), info, name, value); }
                        }

                        public bool Do()
                        {
                            // A new bag is built only to read the localized names to compare
                            // against.
                            Properties p = (Properties)info.Property;
                            // Writes go only to the DeviceInfo snapshot, not to the RackFields
                            // entry; the value is cast to the field's type, ushort or byte.
                            if (name == p.propVendor)
                                info.vendorCode = (ushort)value;
                            else if (name == p.propType)
                                info.prodType = (ushort)value;
                            else if (name == p.propCode)
                                info.prodCode = (ushort)value;
                            else if (name == p.propMajorRev)
                                info.majorRev = (byte)value;
                            else if (name == p.propMinorRev)
                                info.minorRev = (byte)value;
                            else
                                return false;
                            return true;
                        }
                    }


                }
            }
        }

        // -------------------------------------------------------------------
        // Nested class used to implement deleting a rack.
        private class DeleteCmd : ICommand
        {
            /// <summary>
            /// Document whose modular section holds the rack list to remove from.
            /// </summary>
            private DnEds eds;
            private RackItem delRack;

            public DeleteCmd(DnEds e, RackItem r)
            {
                eds = e;
                delRack = r;
            }

            /// <summary>
            /// Deletion cannot be undone, and Undo always returns false.
            /// </summary>
            public bool Reversible { get { return false; } }
            public bool Undo() { return false; }

            public string Name
            {
                get
                {
                    // Labels the command with the rack's vendor ID and product code.
                    return string.Format(RM.GetString("command.deleteRack"), delRack.rackEntry.VendorID, delRack.rackEntry.ProdCode);
                }
            }

            public bool Do()
            {
                // Success is judged by comparing the list count before and after removal, so a
                // rack that was not in the list yields false.
                int count = eds.ModularSection.Racks.Count;
                eds.ModularSection.Racks.Remove(delRack.rackEntry);
                return eds.ModularSection.Racks.Count < count;
            }
        }
    }
}
