using System;
using System.ComponentModel;

namespace CommBase.Protocol
{
    /// <summary>
    /// Holds the event argument type and delegate used by IEditableField.GetValue and SetValue.
    /// </summary>
    public class IEditableFieldDelegates
    {
        /// <summary>
        /// One object travels both ways. SetValue receives the new value in it, and a GetValue
        /// handler writes its result into it.
        /// </summary>
        public class DataArgs : EventArgs
        {
            #region Variables

            /// <summary>
            /// The variable this event carries
            /// </summary>
            object val;

            #endregion

            /// <summary>
            /// Constructs a DataArgs carrying a value
            /// </summary>
            /// <param name="val">The value to carry</param>
            public DataArgs(object val)
            {
                // May be null. A GetValue handler that never sets Value leaves it null.
                this.val = val;
            }

            /// <summary>
            /// Constructs an empty DataArgs
            /// </summary>
            public DataArgs()
            {
            }

            /// <summary>
            /// Gets the value stored in the event arguments
            /// </summary>
            public object Value
            {
                // The parameterless constructor leaves this null until a handler assigns it.
                get { return val; }
                // Settable so that GetValue handlers can return their result through the
                // arguments.
                set { val = value; }
            }
        }

        #region Delegates

        /// <summary>
        /// This delegate is used by read write properties
        /// </summary>
        /// <param name="sender">Object calling the delegate</param>
        /// <param name="arg">Arguments</param>
        public delegate void Data(object sender, DataArgs arg);

        #endregion
    }

    /// <summary>
    /// Represents a generic byte array field.
    /// </summary>
    /// <seealso cref="IPackage.GetFields"/>
    public interface IField
    {
        /// <summary>
        /// Get display name
        /// </summary>
        string Name { get;}
        /// <summary>
        /// Get value
        /// </summary>
        string Value { get;}
        /// <summary>
        /// Get description of the contents of the field.
        /// </summary>
        string Description { get;}
        /// <summary>
        /// Get bits of this field.
        /// </summary>
        BitStrings Bits { get;}
    }

    /// <summary>
    /// Represents an editable field in a packet. Note that the packet
    /// is composed of editable fields.
    /// </summary>
    public interface IEditableField : IField
    {
        /// <summary>
        /// Get/Set delegate that is called when a value must be edited.
        /// </summary>
        event IEditableFieldDelegates.Data SetValue;
        /// <summary>
        /// Get/Set delegate that is called when the value must be displayed.
        /// </summary>
        event IEditableFieldDelegates.Data GetValue;
        /// <summary>
        /// Get the type of the field.
        /// </summary>
        Type Type { get;}
        /// <summary>
        /// Get the best matching converter class for the given type.
        /// There is also EnumConverter which also converts conditional fields.
        /// </summary>
        TypeConverter Converter { get;}
        /// <summary>
        /// Get the offset of the byte-array where the value is stored.
        /// If the offset is less than zero it is the index of the condition result.
        /// </summary>
        int Offset { get;}
        /// <summary>
        /// Get/Set value.
        /// </summary>
        new object Value { get; set;}
    }
}
