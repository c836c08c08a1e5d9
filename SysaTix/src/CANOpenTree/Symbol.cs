/*
 * Describes one signal inside CAN data: name, unit, linear scaling, bit position and length, byte
 * order, data type and display mode. Each property setter raises PropertyChanged only when the
 * value actually changes. The DoSet methods route changes through the command processor as
 * SetCommand objects, which set the property by name through reflection and keep the old value for
 * Undo. IDs come from a static counter: a new symbol takes the next value, and loading from XML
 * raises the counter to the highest ID seen. Serialize writes and reads the same attribute names
 * in invariant culture, so files read back alike on any locale.
 */
using CanOpenProtocol;
using Tools;
using Command;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SysaTix.CANOpenTree {
    [Serializable]
    public class Symbol : ICANBase, ICloneable {
        /// <summary>
        /// Goes through the public property setter, so both Do and Undo raise PropertyChanged.
        /// </summary>
        private class SetCommand<T> : ICommand, ICANOpenTreeCommand {
            private Symbol symbol;
            private string propertyName;
            private PropertyInfo propertyInfo;

            private T Value;
            private T OldValue;

            public SetCommand(Symbol symbol, T val, string propertyName) {
                this.symbol = symbol;
                Value = val;
                this.propertyName = propertyName;
                // GetProperty returns null when no public property has this name; Do then reports
                // failure without changing anything.
                propertyInfo = symbol.GetType().GetProperty(propertyName);
            }

            public bool Reversible => true;

            string ICommand.Name => RM.GetString("command.setFactor") + $"{Value}";

            public bool Do() {
                if (propertyInfo == null) return false;
                // The cast needs the property type to be exactly T; each DoSet method pairs its
                // value type with the matching property.
                OldValue = (T)propertyInfo.GetValue(symbol);
                propertyInfo.SetValue(symbol, Value);
                return true;
            }
            public bool Undo() {
                propertyInfo.SetValue(symbol, OldValue);
                return true;
            }

            public CANCommand SelectCommand => null;
            public CANFolder SelectFolder => null;
            public Symbol SelectSymbol => symbol;
        }

        public enum ViewMode {
            Decimal,
            Hex,
            Binary,
        }


        /// <summary>
        /// Shared by all symbols. After loading symbols with IDs 3 and 7, the next new Symbol gets
        /// 8.
        /// </summary>
        private static int currentRunningMaxID = 0;//generate id value by the time of new uploaded
        private static object currentRunningMaxIDLocker = new object();

        // private attributes
        private int id;
        private string name;
        private string unit;
        private double factor = 1;
        private double offset;
        private int bitStart;
        private int bitLength;
        private ViewMode viewMode;

        /// <summary>
        /// Owner, cp and useCanInterface are not serialized; PostSerialize restores the last two,
        /// and Owner must be set by whoever adds the symbol to a folder.
        /// </summary>
        [NonSerialized]
        private CANFolder owner = null;
        [NonSerialized]
        private ICommandProcessor cp = null;

        /// <summary>
        /// Targets the compiler-generated delegate field, so subscribers are not carried along when
        /// the symbol is serialized.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;
        public ICommandProcessor CP { get => cp; }
        public int ID { get => id; }
        /// <summary>
        /// Each setter compares first, and CallerMemberName fills in the property name, so
        /// listeners only see real changes under the right name.
        /// </summary>
        public string Name {
            get => name;
            set {
                if (name != value) {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Unit {
            get => unit;
            set {
                if (unit != value) {
                    unit = value;
                    OnPropertyChanged();
                }
            }
        }
        public double Factor {
            get => factor;
            set {
                if (factor != value) {
                    factor = value;
                    OnPropertyChanged();
                }
            }
        }
        public double Offset {
            get => offset;
            set {
                if (offset != value) {
                    offset = value;
                    OnPropertyChanged();
                }
            }
        }
        public int BitStart {
            get => bitStart;
            set {
                if (bitStart != value) {
                    bitStart = value;
                    OnPropertyChanged();
                }
            }
        }
        public int BitLength {
            get => bitLength;
            set {
                if (bitLength != value) {
                    bitLength = value;
                    OnPropertyChanged();
                }
            }
        }
        public ViewMode Mode {
            get => viewMode;
            set {
                if (viewMode != value) {
                    viewMode = value;
                    OnPropertyChanged();
                }
            }
        }

        private EndianHelpers.Endian endian;
        public EndianHelpers.Endian Endian
        {
            get => endian;
            set
            {
                if (endian != value)
                {
                    endian = value;
                    OnPropertyChanged();
                }
            }
        }

        private EndianHelpers.DataType dataType;
        public EndianHelpers.DataType DataType
        {
            get => dataType;
            set
            {
                if (dataType != value)
                {
                    dataType = value;
                    OnPropertyChanged();
                }
            }
        }

        [NonSerialized]
        private IUseCanInterface useCanInterface;

        //Constructor
        public Symbol(ICommandProcessor cp, IUseCanInterface useCanInterface, string p_name) {
            this.useCanInterface = useCanInterface;
            this.cp = cp;
            name = p_name;
            lock (currentRunningMaxIDLocker) {
                // Incremented under the lock so symbols built on different threads never share an
                // ID.
                id = currentRunningMaxID = currentRunningMaxID + 1;
            }
        }

        /// <summary>
        /// Takes no new ID from the counter; the ID comes from the XML, or is 0 when that attribute
        /// is missing.
        /// </summary>
        public Symbol(ICommandProcessor cp, IUseCanInterface useCanInterface, XmlReader reader) {
            this.useCanInterface = useCanInterface;
            this.cp = cp;
            Serialize(reader); // load data of a new node
        }


        // Command function
        public void DoSetNameCommand(string value) { cp.Do(new SetCommand<string>(this, value, nameof(Name))); }
        /// <summary>
        /// nameof keeps the string that SetCommand looks up in step with the real property name.
        /// </summary>
        public void DoSetUnitCommand(string value) { cp.Do(new SetCommand<string>(this, value, nameof(Unit))); }
        public void DoSetFactorCommand(double value) { cp.Do(new SetCommand<double>(this, value, nameof(Factor))); }
        public void DoSetOffsetCommand(double value) { cp.Do(new SetCommand<double>(this, value, nameof(Offset))); }
        public void DoSetBitStartCommand(int value) { cp.Do(new SetCommand<int>(this, value, nameof(BitStart))); }
        public void DoSetBitLengthCommand(int value) { cp.Do(new SetCommand<int>(this, value, nameof(BitLength))); }
        public void DoSetEndianCommand(EndianHelpers.Endian value) { cp.Do(new SetCommand<EndianHelpers.Endian>(this, value, nameof(Endian))); }
        public void DoSetDataTypeCommand(EndianHelpers.DataType value) { cp.Do(new SetCommand<EndianHelpers.DataType>(this, value, nameof(DataType))); }
        public void DoSetModeCommand(ViewMode value) { cp.Do(new SetCommand<ViewMode>(this, value, nameof(Mode))); }

        // Custom function
        public CANFolder Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        /// <summary>
        /// Needs Owner to be set; a symbol from Clone or from binary deserialization has none until
        /// Owner is assigned.
        /// </summary>
        public void Remove()
        {
            Owner.Items.Remove(this);
        }


        // ICANBase interface
        public CANCommand castCANCommand() { return null; }
        public CANFolder castCANFolder() { return null; }
        public Symbol castSymbol() { return this; }


        // Serialization function
        public void Serialize(XmlWriter writer) {
            // The attribute names here must match those read in Serialize(XmlReader). Enums are
            // written by member name.
            writer.WriteStartElement("symbol");
            writer.WriteAttributeString("id", ID.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("unit", Unit);
            writer.WriteAttributeString("factor", Factor.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("offset", Offset.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("bitStart", BitStart.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("bitLength", BitLength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("endian", Endian.ToString());
            writer.WriteAttributeString("datatype", DataType.ToString());
            writer.WriteAttributeString("mode", Mode.ToString());
            writer.WriteEndElement();
        }
        public void Serialize(XmlReader reader) {
            if (!int.TryParse(reader["id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out id)) {
                id = 0;
            }
            lock (currentRunningMaxIDLocker) {
                // Raising the counter to the loaded ID keeps symbols created later from reusing
                // any ID read from the file.
                currentRunningMaxID = Math.Max(currentRunningMaxID, id);
            }
            // The XmlReader indexer gives null for a missing attribute, so name and unit may be
            // null.
            name = reader["name"];
            unit = reader["unit"];
            // Missing or unreadable values fall back to factor 1, offset 0, bitStart 0 and
            // bitLength 16.
            if (!double.TryParse(reader["factor"], NumberStyles.Float, CultureInfo.InvariantCulture, out factor)) {
                factor = 1;
            }
            if (!double.TryParse(reader["offset"], NumberStyles.Float, CultureInfo.InvariantCulture, out offset)) {
                offset = 0;
            }
            if (!int.TryParse(reader["bitStart"], NumberStyles.Integer, CultureInfo.InvariantCulture, out bitStart)) {
                bitStart = 0;
            }
            if (!int.TryParse(reader["bitLength"], NumberStyles.Integer, CultureInfo.InvariantCulture, out bitLength)) {
                bitLength = 16;
            }
            // Case-sensitive parse. The fallback goes through the property, which raises
            // PropertyChanged only if it differs from the value TryParse left behind.
            if (!Enum.TryParse(reader["endian"], out endian)) {
                Endian = EndianHelpers.Endian.LittleEndian;
            }
            if (!Enum.TryParse(reader["datatype"], out dataType)) {
                DataType = EndianHelpers.DataType.UNSINTEGER16;
            }
            // Parsed ignoring case. On failure the field keeps its value, which is Decimal for a
            // symbol built by the XML constructor.
            if (Enum.TryParse(reader["mode"], true, out ViewMode mode)) {
                Mode = mode;
            }
        }

        /// <summary>
        /// Fills the fields that serialization skips; a deserialized symbol cannot run its DoSet
        /// commands until this is called.
        /// </summary>
        public void PostSerialize(ICommandProcessor cp, IUseCanInterface useCanInterface) {
            this.cp = cp;
            this.useCanInterface = useCanInterface;
        }


        // ICloneable interface
        public Object Clone() {
            // The copy gets a fresh ID and no owner; the other fields are carried over.
            Symbol c = new Symbol(cp, useCanInterface, name);
            // The fields are copied directly, bypassing the setters, so no PropertyChanged fires
            // and no event subscribers carry over to the copy.
            c.unit = unit;
            c.factor = factor;
            c.offset = offset;
            c.bitStart = bitStart;
            c.bitLength = bitLength;
            c.viewMode = viewMode;
            c.endian = endian;
            c.dataType = dataType;
            c.Owner = null;
            return c;
        }

        // Property linked function
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call makes a change with no subscribers harmless.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
