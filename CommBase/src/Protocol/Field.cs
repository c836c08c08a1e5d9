/*
 * Field holds a display name, a string value, a description and the bit runs the field covers. All
 * three constructors end in the BitStrings one. EditableField adds a type and a converter. Its
 * Value is read and written through the GetValue and SetValue events, so the real data lives
 * wherever the event handlers keep it. When no GetValue handler is attached, it falls back to the
 * string given at construction.
 */
using System.ComponentModel;

namespace CommBase.Protocol
{
    public class Field : IField
    {
        private string name, _value, description;
        private BitStrings bits;

        public Field(ulong bits, string name, string _value, string description)
            : this(new BitStrings(bits), name, _value, description)
        { }


        public Field(BitString bits, string name, string _value, string description)
            : this(new BitStrings(bits), name, _value, description)
        { }

        /// <summary>
        /// The BitStrings instance is stored as passed, not copied.
        /// </summary>
        public Field(BitStrings bits, string name, string _value, string description)
        {
            this.name = name;
            this._value = _value;
            this.description = description;
            this.bits = bits;
        }

        #region IField Member

        public BitStrings Bits { get { return bits; } }
        public string Description { get { return description; } }
        public string Name { get { return name; } }
        public string Value { get { return _value; } }

        #endregion
    }

    public class EditableField : Field, IEditableField
    {
		#region Delegates
		/// <summary>
		/// <see cref="IEditableFieldDelegates"/>
		/// </summary>
		public event IEditableFieldDelegates.Data SetValue;
		/// <summary>
		/// <see cref="IEditableFieldDelegates"/>
		/// </summary>
		public event IEditableFieldDelegates.Data GetValue;
		#endregion

        private TypeConverter converter; 
        private System.Type type;
        private int offset;

        public EditableField(BitString bits, string name, string _value, string description,
            System.Type type, TypeConverter converter)
            : base(bits, name, _value, description)
        {
            this.converter = converter;
            this.type = type;
        }
        /// <summary>
        /// Mask 0 produces an empty BitStrings, so this field covers no bits.
        /// </summary>
        public EditableField(string name, string _value, string description,
            System.Type type, TypeConverter converter)
            : base(0, name, _value, description)
        {
            this.converter = converter;
            this.type = type;
        }

        #region IEditableField Member

        public System.Type Type
        {
            get
            {
                return type;
            }
        }

        public TypeConverter Converter
        {
            get
            {
                return converter;
            }
        }

        public int Offset
        {
            get
            {
                return offset;
            }
        }


        /// <summary>
        /// This hides Field.Value. Code holding the object as Field or IField gets the stored
        /// string instead of the event result.
        /// </summary>
        public new object Value
        {
            set
            {
                // Without a SetValue handler the assigned value is dropped.
                if (SetValue != null)
                    SetValue(this,new IEditableFieldDelegates.DataArgs(value));
            }
            get
            {
                if (GetValue != null)
                {
                    // Each subscriber receives the same empty DataArgs. The value left in it after
                    // the last handler runs is returned, so with several handlers the last writer
                    // wins.
                    IEditableFieldDelegates.DataArgs data = new IEditableFieldDelegates.DataArgs();
                    GetValue(this, data);
                    return data.Value;
                }
                else
                {
                    return base.Value;
                }
            }
        }

        #endregion
    }
}
