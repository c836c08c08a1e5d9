/*
 * Shows one object-directory entry as rows of a property sheet and turns each edit into a command
 * on that entry. The constructor picks the rows from the entry's object type and CompactSubObj
 * value, then calls SetCurrentValuesAsDefault. OnGetValue and OnSetValue find a row by comparing
 * its display name with the same resource strings the constructor used; OnSetValue converts the
 * edited value, calls the matching Do...Command method on the entry, and then passes the event to
 * the base class. Two nested converters shape the data type and CompactSubObj rows, and the two
 * ConvertObjectType overloads translate between the sheet's enum and the entry's type enum. The
 * set of rows is fixed when the bag is built, so a changed object type needs a new bag.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace SysaTix.ObjDir
{
    public class ObjectInfoPropertyBag : ControlsBase.CanPropertyBag
    {
        /// <summary>
        /// Maps the sheet's enum onto the entry's enum name for name; a value outside the five
        /// named members, such as a cast integer 7, becomes VAR.
        /// </summary>
        public static Eds.ObjDir.ObjectInfoBase.Type ConvertObjectType(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.NULL:
                    return Eds.ObjDir.ObjectInfoBase.Type.NULL;
                case ObjectType.VAR:
                    return Eds.ObjDir.ObjectInfoBase.Type.VAR;
                case ObjectType.ARRAY:
                    return Eds.ObjDir.ObjectInfoBase.Type.ARRAY;
                case ObjectType.RECORD:
                    return Eds.ObjDir.ObjectInfoBase.Type.RECORD;
                case ObjectType.DOMAIN:
                    return Eds.ObjDir.ObjectInfoBase.Type.DOMAIN;
                default:
                    return Eds.ObjDir.ObjectInfoBase.Type.VAR;
            }
        }
        /// <summary>
        /// Entry types with no counterpart in the sheet's enum, such as DEFSTRUCT or DEFTYPE, come
        /// back as VAR, so the object type row shows VAR for them.
        /// </summary>
        public static ObjectType ConvertObjectType(Eds.ObjDir.ObjectInfoBase.Type type)
        {
            switch (type)
            {
                case Eds.ObjDir.ObjectInfoBase.Type.NULL:
                    return ObjectType.NULL;
                case Eds.ObjDir.ObjectInfoBase.Type.VAR:
                    return ObjectType.VAR;
                case Eds.ObjDir.ObjectInfoBase.Type.ARRAY:
                    return ObjectType.ARRAY;
                case Eds.ObjDir.ObjectInfoBase.Type.RECORD:
                    return ObjectType.RECORD;
                case Eds.ObjDir.ObjectInfoBase.Type.DOMAIN:
                    return ObjectType.DOMAIN;
                default:
                    return ObjectType.VAR;
            }
        }

        /// <summary>
        /// The values the object type row offers. Conversion goes through the two switch statements
        /// above, not through these numbers.
        /// </summary>
        public enum ObjectType
        {
            NULL = 0,
            VAR = 1,
            ARRAY = 2,
            RECORD = 3,
            DOMAIN = 4,
        }
        /// <summary>
        /// The entry that every row reads from and every edit goes to; it is set once, in the
        /// constructor.
        /// </summary>
        private Eds.ObjDir.ObjectInfo objectInfo;

        /// <summary>
        /// Offers every DataTypes name as a drop-down list but still allows free text, because the
        /// list is not exclusive; OnSetValue then takes a hex code, one of these names, or any
        /// other text as a custom type.
        /// </summary>
        public class DataTypeConverter : StringConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(Enum.GetNames(typeof(Eds.ObjDir.ObjectInfoBase.DataTypes)));
            }
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the byte 0 as the word Disabled and any other byte as decimal digits, and reads
        /// both forms back: "disabled" in any case gives 0, "12" gives 12, and 12 is shown as "12".
        /// OnSetValue also calls it directly to turn the edited value into a byte.
        /// </summary>
        class CompactSubObjTypeConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string)) return true;
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // A null value counts as 0, like Disabled. Text that is neither Disabled nor a
                // decimal number from 0 to 255, such as "300" or "0x10", makes byte.Parse throw.
                if (value == null)
                    return (byte)0;
                else if (value is string)
                    if (string.Compare((string)value, "Disabled", true) == 0)
                        return (byte)0;
                    else
                        return byte.Parse((string)value);
                else if (value is byte)
                    return value;
                return base.ConvertFrom(context, culture, value);
            }
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // Only a byte going to string is handled here; every other pair goes to the base
                // TypeConverter.
                if (value is byte && destinationType == typeof(string))
                    return ((byte)value) == 0 ? "Disabled" : ((byte)value).ToString();
                return base.ConvertTo(context, culture, value, destinationType);
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(
                    new string[]
                    {
                        "Disabled",
                    }
                );
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return false;
            }
        }

        /// <summary>
        /// The entry must not be null, because its ObjectID, Comment, ObjectType and CompactSubObj
        /// are read while the rows are built.
        /// </summary>
        public ObjectInfoPropertyBag(Eds.ObjDir.ObjectInfo objectInfo)
        {
            this.objectInfo = objectInfo;

            // The index row starts as the ObjectID in hex, so an ObjectID of 4120 starts as
            // "1018".
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.index"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.index"), objectInfo.ObjectID.ToString("X").ToUpper()));
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.edsName"), null));
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.headerName"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.headerName"), null));
            // The comment row uses the entry's current comment as its description. That text is
            // copied here, so a changed comment needs a new bag to update it. The row edits
            // through CommentEditor with the converter named by its assembly-qualified type.
            ControlsBase.PropertySpec comment = new ControlsBase.PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"), objectInfo.Comment, null, typeof(BraveNex.CommentEditor), null);
                comment.ConverterTypeName = typeof(BraveNex.CommentEditor.SingleLineStringConverter).AssemblyQualifiedName;
            this.Properties.Add(comment);
            //
            // CompactSubObj      for DEFSTRUCT, ARRAY and RECORD objects
            //
            if (objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.DEFSTRUCT ||
                objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.ARRAY ||
                objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.RECORD)
            {
                // This row gets its own CompactSubObjTypeConverter, so the byte shows as Disabled
                // or as a number.
                this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.compactSubObj"), typeof(byte), RM.GetString("properties.misc"), RM.GetString("properties.desc.compactSubObj"), new CompactSubObjTypeConverter()));
            }
            //
            // ObjectType         for all
            //
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.objectType"), typeof(ObjectType), RM.GetString("properties.type"), RM.GetString("properties.desc.objectType")));
            //
            // Mappable           for VAR and DEFTYPE objects, and for DEFSTRUCT, ARRAY and RECORD objects if CompactSubObj != 0
            //
            if (objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.VAR ||
                objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.DEFTYPE ||
                (objectInfo.CompactSubObj != 0 &&
                 (objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.DEFSTRUCT ||
                  objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.ARRAY ||
                  objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.RECORD)))
            {
                this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.mappable"), typeof(bool), RM.GetString("properties.misc"), RM.GetString("properties.desc.mappable")));
            }
            //
            // DataType           for all
            //
            ControlsBase.PropertySpec dt = new ControlsBase.PropertySpec(RM.GetString("properties.dataType"), typeof(string), RM.GetString("properties.type"), string.Empty);
            // The row's type is string, so it can hold an enum name, a bare hex code or a custom
            // header type; the converter only adds the list of known names.
            dt.ConverterTypeName = typeof(DataTypeConverter).AssemblyQualifiedName;
            this.Properties.Add(dt);
            //
            // Access             for VAR, DEFTYPE and DOMAIN objects, and for DEFSTRUCT, ARRAY and RECORD objects if CompactSubObj != 0
            //
            if (objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.VAR ||
                objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.DEFTYPE ||
                objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.DOMAIN ||
                (objectInfo.CompactSubObj != 0 &&
                 (objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.DEFSTRUCT ||
                  objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.ARRAY ||
                  objectInfo.ObjectType == Eds.ObjDir.ObjectInfoBase.Type.RECORD)))
            {
                this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.access"), typeof(Eds.ObjDir.ObjectInfoBase.Access), RM.GetString("properties.type"), string.Empty));
            }
            //
            // Value              for all
            //
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.value"), typeof(string), RM.GetString("properties.value"), string.Empty));
            // Default value, low limit and high limit are plain strings, and OnSetValue passes
            // them to the entry as typed, without any checking in this class.
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.lowLimit"), typeof(string), RM.GetString("properties.value"), string.Empty));
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.highLimit"), typeof(string), RM.GetString("properties.value"), string.Empty));
            //
            // ObjFlags           for all
            //
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.refuseWriteOnDownload"), typeof(bool), RM.GetString("properties.flags"), RM.GetString("properties.desc.refuseWriteOnDownload")));
            // The two checkboxes and the hex flags row all edit the same ObjFlags word: bit 0 and
            // bit 1 as booleans, and the whole word as hex text.
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.refuseReadOnScan"), typeof(bool), RM.GetString("properties.flags"), RM.GetString("properties.desc.refuseWriteOnDownload")));
            this.Properties.Add(new ControlsBase.PropertySpec(RM.GetString("properties.flags"), typeof(string), RM.GetString("properties.flags"), RM.GetString("properties.desc.refuseWriteOnDownload")));
            this.SetCurrentValuesAsDefault();
        }

        /// <summary>
        /// Looks each row up by its display name, so every branch must use the same resource key
        /// the constructor used for that row. A name that matches no branch goes to the base class.
        /// </summary>
        protected override void OnGetValue(ControlsBase.PropertySpecEventArgs e)
        {
            string key = e.Property.Name;
            if (key == RM.GetString("properties.index"))
            {
                // Convert.ToString with base 16 gives lower-case hex with no padding, so ToUpper
                // turns 0x1a00 into "1A00", the same form as the constructor's starting value.
                e.Value = Convert.ToString(objectInfo.ObjectID, 16).ToUpper();
            }
            else if (key == RM.GetString("properties.name"))
            {
                e.Value = objectInfo.ParameterName;
            }
            else if (key == RM.GetString("properties.headerName"))
            {
                e.Value = objectInfo.HeaderVarName;
            }
            else if (key == RM.GetString("properties.comment"))
            {
                e.Value = objectInfo.Comment;
            }
            else if (key == RM.GetString("properties.access"))
            {
                e.Value = objectInfo.AccessType;
            }
            else if (key == RM.GetString("properties.compactSubObj"))
            {
                e.Value = objectInfo.CompactSubObj;
            }
            else if (key == RM.GetString("properties.varName"))
            {
                e.Value = objectInfo.VarName;
            }
            else if (key == RM.GetString("properties.objectType"))
            {
                e.Value = ConvertObjectType(objectInfo.ObjectType);
            }
            else if (key == RM.GetString("properties.dataType"))
            {
                // OnSetValue stores 0x40 for a custom type and saves its text in HeaderDataType,
                // so that text is shown here. A code named in DataTypes shows its name; any other
                // code shows bare hex, so 0x123 shows "123".
                if (objectInfo.DataType == 0x40)
                    e.Value = objectInfo.HeaderDataType;
                else if (Enum.IsDefined(typeof(Eds.ObjDir.ObjectInfoBase.DataTypes), objectInfo.DataType))
                    e.Value = ((Eds.ObjDir.ObjectInfoBase.DataTypes)objectInfo.DataType).ToString();
                else
                    e.Value = objectInfo.DataType.ToString("X");
            }
            else if (key == RM.GetString("properties.mappable"))
            {
                e.Value = objectInfo.PDOMapping;
            }
            else if (key == RM.GetString("properties.value"))
            {
                e.Value = objectInfo.DefaultValue;
            }
            else if (key == RM.GetString("properties.lowLimit"))
            {
                e.Value = objectInfo.LowLimit;
            }
            else if (key == RM.GetString("properties.highLimit"))
            {
                e.Value = objectInfo.HighLimit;
            }
            else if (key == RM.GetString("properties.refuseWriteOnDownload"))
            {
                // Bit 0, value 1. With flags 3, this row and the next both show true.
                e.Value = ((objectInfo.ObjFlags & 1) == 1);
            }
            else if (key == RM.GetString("properties.refuseReadOnScan"))
            {
                e.Value = ((objectInfo.ObjFlags & 2) == 2);
            }
            else if(key == RM.GetString("properties.flags"))
            {
                // The whole flag word in hex without padding, so flags 3 shows "3" and flags 26
                // shows "1A".
                e.Value = objectInfo.ObjFlags.ToString("X");
            }
            else
            {
                base.OnGetValue(e);
            }
        }

        /// <summary>
        /// Each recognised row becomes one call on the entry. base.OnSetValue runs after every
        /// branch except a refused index, which returns first. A value of the wrong type makes its
        /// cast throw before the entry is changed.
        /// </summary>
        protected override void OnSetValue(ControlsBase.PropertySpecEventArgs e)
        {
            string key = e.Property.Name;
            if (key == RM.GetString("properties.index"))
            {
                ushort index;
                // The text is read as hex; text that is not hex, or a value above FFFF, makes
                // Convert.ToUInt16 throw before anything is set.
                index = Convert.ToUInt16((string)e.Value, 16);
                // Indexes below 0x1000 are dropped without notice, so "0FFF" changes nothing.
                if (index < 0x1000) return;
                objectInfo.DoSetObjectIDCommand(index);
            }
            else if (key == RM.GetString("properties.name"))
            {
                objectInfo.DoSetNameCommand((string)e.Value);
            }
            else if (key == RM.GetString("properties.headerName"))
            {
                objectInfo.DoSetHeaderNameCommand((string)e.Value);
            }
            else if (key == RM.GetString("properties.comment"))
            {
                objectInfo.DoSetCommentCommand((string)e.Value);
            }
            else if (key == RM.GetString("properties.access"))
            {
                objectInfo.DoSetAccessCommand((Eds.ObjDir.ObjectInfoBase.Access)e.Value);
            }
            else if (key == RM.GetString("properties.compactSubObj"))
            {
                // Goes through the converter, so both "Disabled" and a number such as "5" become a
                // byte, giving 0 and 5.
                objectInfo.DoSetCompactSubObjCommand((byte)new CompactSubObjTypeConverter().ConvertFrom(e.Value));
            }
            else if (key == RM.GetString("properties.objectType"))
            {
                objectInfo.DoSetObjectTypeCommand(ConvertObjectType((ObjectType)e.Value));
            }
            else if (key == RM.GetString("properties.dataType"))
            {
                // Tried in this order: hex code, then enum name, then custom text. Text made only
                // of hex digits is always taken as a code, so "7" sets code 7 even if some name
                // could match.
                try
                {
                    objectInfo.DoSetDataTypeCommand(Convert.ToUInt16((string)e.Value, 16));
                }
                catch(Exception)
                {
                    try
                    {
                        // Second try: an exact name from DataTypes. This Enum.Parse overload is
                        // case-sensitive.
                        objectInfo.DoSetDataTypeCommand((UInt16)Enum.Parse(typeof(Eds.ObjDir.ObjectInfoBase.DataTypes), (string)e.Value));
                    }
                    catch (Exception)
                    {
                        // Any other text, such as "MyStruct", becomes a custom type: code 0x40 and
                        // the header type text are set together in one CompoundCommand passed to
                        // objectInfo.CP.Do. OnGetValue then shows "MyStruct".
                        Command.CompoundCommand compoundCommand = new Command.CompoundCommand(RM.GetString("command.setCustomDataType"));
                        compoundCommand.Add(objectInfo.CreateSetDataTypeCommand((UInt16)0x40));
                        compoundCommand.Add(objectInfo.CreateSetHeaderDataTypeCommand((string)e.Value));
                        objectInfo.CP.Do(compoundCommand);
                    }
                }
            }
            else if (key == RM.GetString("properties.value"))
            {
                objectInfo.DoSetValueCommand((string)e.Value);
            }
            else if (key == RM.GetString("properties.mappable"))
            {
                objectInfo.DoSetPDOMappingCommand((bool)e.Value);
            }
            else if (key == RM.GetString("properties.lowLimit"))
            {
                objectInfo.DoSetLowLimitCommand((string)e.Value);
            }
            else if (key == RM.GetString("properties.highLimit"))
            {
                objectInfo.DoSetHighLimitCommand((string)e.Value);
            }
            else if (key == RM.GetString("properties.refuseWriteOnDownload"))
            {
                // Sets or clears only bit 0 and keeps the others: ticking it turns flags 2 into 3,
                // and clearing it turns 3 into 2.
                objectInfo.DoSetObjFlagsCommand((bool)e.Value ? (objectInfo.ObjFlags | 0x1) : (objectInfo.ObjFlags & ~0x1u));
            }
            else if (key == RM.GetString("properties.refuseReadOnScan"))
            {
                // The same for bit 1: ticking it turns flags 1 into 3, and clearing it turns 3
                // into 1.
                objectInfo.DoSetObjFlagsCommand((bool)e.Value ? (objectInfo.ObjFlags | 0x2) : (objectInfo.ObjFlags & ~0x2u));
            }
            else if (key == RM.GetString("properties.flags"))
            {
                // The hex text replaces the whole word, so "5" sets bits 0 and 2. Text that is not
                // hex throws before any change.
                objectInfo.DoSetObjFlagsCommand(Convert.ToUInt32((string)e.Value, 16));
            }
            else if (key == RM.GetString("properties.varName"))
            {
                objectInfo.DoSetVarName((string)e.Value);
            }
            else
            {
            }
            base.OnSetValue(e);
        }

        public override void SetColumnValue(int column, string text)
        {

        }
    }
}
