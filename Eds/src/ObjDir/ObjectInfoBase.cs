/*
 * Holds the editable attributes of one object-directory entry and reports each real change through
 * ChangedEvent. Every attribute pairs a setter that ignores equal values with a private reversible
 * command. The command's Do saves the current value before writing the new one, and its Undo
 * writes the saved value back. The public DoSet* methods hand these commands to the processor kept
 * in cp. Instances are built from a processor, copied field by field, filled from an EntryData, or
 * rebuilt by the ISerializable constructor, which leaves cp null until InitDeserialized supplies
 * it. GetTypeSizeObject maps numeric data-type codes to byte sizes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using Command;
using Eds.CODB;
using System.Windows.Forms;

namespace Eds.ObjDir
{
    /// <summary>
    /// Serialization goes through GetObjectData and the protected (SerializationInfo,
    /// StreamingContext) constructor, and the thirteen fields written there are the ones this class
    /// saves. cp, Line, UnknownKeyValues, ForceExportPDOMapping and ChangedEvent subscribers are
    /// not among them.
    /// </summary>
    [Serializable()]
    public abstract class ObjectInfoBase : ObjDirInfo, IUnknownKeyValues, ISerializable
    {
        /// <summary>
        /// Numeric codes for the data-type attribute, backed by ushort to match the DataType
        /// property. That property stores a raw ushort, so codes with no member here are accepted
        /// too. GetTypeSizeObject keys its size table on these members, and the string, time,
        /// bit-string, domain and parameter codes have no entry there.
        /// </summary>
        public enum DataTypes : ushort
        {
            BOOLEAN         = 0x0001,
            Integer8        = 0x0002,
            Integer16       = 0x0003,
            Integer32       = 0x0004,
            Unsigned8       = 0x0005,
            Unsigned16      = 0x0006,
            Unsigned32      = 0x0007,
            REAL32          = 0x0008,
            VISIBLE_STRING  = 0x0009,
            OCTET_STRING    = 0x000A,
            UNICODE_STRING  = 0x000B,
            TIME_OF_DAY     = 0x000C,
            TIME_DIFFERENCE = 0x000D,
            BIT_STRING      = 0x000E,
            DOMAIN          = 0x000F,
            Integer24       = 0x0010,
            REAL64          = 0x0011,
            Integer40       = 0x0012,
            Integer48       = 0x0013,
            Integer56       = 0x0014,
            Integer64       = 0x0015,
            Unsigned24      = 0x0016,
            Unsigned40      = 0x0018,
            Unsigned48      = 0x0019,
            Unsigned56      = 0x001A,
            Unsigned64      = 0x001B,
            PDO_COMMUNICATION_PARAMETER = 0x0020,
            PDO_MAPPING     = 0x0021,
            SDO_PARAMETER   = 0x0022,
            IDENTITY        = 0x0023,
            DEBUGGER_PARAMETER = 0x0024,
            COMMAND_PARAMETER  = 0x0025,
        }

        /// <summary>
        /// Kind of entry kept in ObjectType; new instances start at NULL. Inside this class the
        /// name Type means this enum, not System.Type, which is why GetObjectData and the
        /// deserialization constructor pass typeof(Type) for it.
        /// </summary>
        public enum Type
        {
            NULL   = 0x00,
            DOMAIN = 0x02,
            DEFTYPE = 0x05,
            DEFSTRUCT = 0x06,
            VAR    = 0x07,
            ARRAY  = 0x08,
            RECORD = 0x09,
        }

        /// <summary>
        /// Access rights kept in AccessType; new instances start at RW, while the EntryData
        /// constructor takes the entry's DefaultAccess instead.
        /// </summary>
        public enum Access
        {
            RO     = 0x00,
            WO     = 0x01,
            RW     = 0x02,
            RWR    = 0x03,
            RWW    = 0x04,
            CONST  = 0x05,
        }

        /// <summary>
        /// Bit values for the ObjFlags word, which is a plain uint, so callers combine them with
        /// bitwise OR; for example, both flags together give 0x00000003, and SetObjFlagsCommand
        /// shows that as "3".
        /// </summary>
        public enum OBJFLAGS : uint
        {
            RefuseWriteOnDownload = 0x00000001,
            RefuseReadOnScan = 0x00000002,
        }

        /// <summary>
        /// Event payload naming which single attribute a setter just changed; the setters create a
        /// new instance for each change.
        /// </summary>
        public class ObjectInfoEventArgs : EventArgs
        {
            public enum ChangedEle
            {
                ParameterName,
                ObjectType,
                DataType,
                LowLimit,
                HighLimit,
                AccessType,
                DefaultValue,
                PDOMapping,
                ObjFlags,
                Comment,
                ObjectIndex,
                CompactSubObj,
                Subindex,
                HeaderDataType,
                HeaderVarName,
                VarName,
            }

            public ChangedEle Changed;
            public ObjectInfoEventArgs(ChangedEle changed) { Changed = changed; }
        }

        public delegate void ObjectInfoDelegate(ObjectInfoBase sender, ObjectInfoEventArgs args);
        /// <summary>
        /// Handlers are called after the field already holds the new value, so reading the property
        /// inside a handler gives the updated value.
        /// </summary>
        public event ObjectInfoDelegate ChangedEvent;
        /// <summary>
        /// Calls each subscriber in turn rather than invoking the multicast delegate directly, so
        /// each one can run on the thread it needs. A handler whose target implements
        /// ISynchronizeInvoke and reports InvokeRequired, such as a Windows Forms control reached
        /// from another thread, is run through target.Invoke, which blocks until it finishes. All
        /// other handlers run on the calling thread. An exception from one handler ends the loop,
        /// so later handlers are not called. With no subscribers nothing happens.
        /// </summary>
        protected void RaiseChangedEvent(ObjectInfoEventArgs args)
        {
            if (ChangedEvent != null)
            {
                foreach (ObjectInfoDelegate del in ChangedEvent.GetInvocationList())
                {
                    ISynchronizeInvoke target = del.Target as ISynchronizeInvoke;
                    if ((target != null) && target.InvokeRequired)
                    {
                        // The array supplies sender and args in the order ObjectInfoDelegate
                        // declares them.
                        target.Invoke(del, new object[] { this, args });
                    }
                    else
                    {
                        del.Invoke(this, args);
                    }
                }
            }
        }
        /// <summary>
        /// Set to UnknownLine by the initializer. The copy constructor carries it over, but it is
        /// not serialized, so a deserialized instance gets UnknownLine again from the initializer.
        /// </summary>
        public int Line = UnknownLine;

        #region Property
        #region ParameterName

        private string parameterName = string.Empty;
        public string ParameterName
        {
            get { return parameterName; }
            set
            {
                // Equal values return early, so no ChangedEvent is raised; string == compares
                // contents, and a null value is stored as given. Every setter below follows this
                // same rule.
                if (parameterName == value) return;
                parameterName = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.ParameterName));
            }
        }

        /// <summary>
        /// Reversible command for ParameterName. The old value is read in Do rather than in the
        /// constructor, so Undo restores whatever the name was when the command ran, even if it
        /// changed between creation and execution. Calling Do again after Undo re-reads it. The
        /// setter it calls raises ChangedEvent in both directions.
        /// </summary>
        private class SetNameCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string Name = string.Empty;
            private string OldName = string.Empty;
            public SetNameCommand(ObjectInfoBase objectInfo, string name)
            {
                this.objectInfo = objectInfo;
                Name = name;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            /// <summary>
            /// Display text made by formatting the string RM.GetString returns for "cmd.setName"
            /// with the new name as the argument.
            /// </summary>
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setName"), Name); } }
            public bool Do()
            {
                OldName = objectInfo.ParameterName;
                objectInfo.ParameterName = Name;
                return true;
            }
            public bool Undo()
            {
                // OldName starts as string.Empty, so an Undo before any Do would clear the name.
                objectInfo.ParameterName = OldName;
                return true;
            }
            #region IObjDirCommand Members
            /// <summary>
            /// SelectObject hands back the changed instance, and SelectItem is
            /// CommandSelect.Nothing for this command.
            /// </summary>
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion

        #region HeaderVarName
        private string headerVarName = string.Empty;
        public string HeaderVarName
        {
            get { return headerVarName; }
            set
            {
                if (headerVarName == value) return;
                headerVarName = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.HeaderVarName));
            }
        }
        /// <summary>
        /// Same shape as SetNameCommand but for HeaderVarName; oldName starts null and only holds a
        /// real value after Do.
        /// </summary>
        private class SetHeaderNameCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldName;
            private string Name;
            public SetHeaderNameCommand(ObjectInfoBase objectInfo, string name)
            {
                this.objectInfo = objectInfo;
                Name = name;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setHeaderName"), Name); } }
            public bool Do()
            {
                oldName = objectInfo.HeaderVarName;
                objectInfo.HeaderVarName = Name;
                return true;
            }
            public bool Undo()
            {
                objectInfo.HeaderVarName = oldName;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion
        #region Comment
        private string comment = string.Empty;
        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment == value) return;
                comment = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.Comment));
            }
        }

        /// <summary>
        /// Reversible command for Comment; its display text comes from the "cmd.setComment2" key
        /// with the new comment as argument.
        /// </summary>
        private class SetCommentCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldComment;
            private string Comment;
            public SetCommentCommand(ObjectInfoBase objectInfo, string comment)
            {
                this.objectInfo = objectInfo;
                Comment = comment;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setComment2"), Comment); } }
            public bool Do()
            {
                oldComment = objectInfo.Comment;
                objectInfo.Comment = Comment;
                return true;
            }
            public bool Undo()
            {
                objectInfo.Comment = oldComment;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion

        #region Access
        /// <summary>
        /// Defaults to RW unless a constructor supplies another value.
        /// </summary>
        private Access accessType = Access.RW;
        public Access AccessType
        {
            get { return accessType; }
            set
            {
                if (accessType == value) return;
                accessType = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.AccessType));
            }
        }

        /// <summary>
        /// Reversible command for AccessType; string.Format renders the enum by member name, so
        /// setting Access.RO puts "RO" into the display text.
        /// </summary>
        private class SetAccessCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private Access oldAccess;
            private Access Access;
            public SetAccessCommand(ObjectInfoBase objectInfo, Access access)
            {
                this.objectInfo = objectInfo;
                this.Access = access;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setAccess"), Access); } }
            public bool Do()
            {
                oldAccess = objectInfo.AccessType;
                objectInfo.AccessType = Access;
                return true;
            }
            public bool Undo()
            {
                objectInfo.AccessType = oldAccess;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }

        #endregion
        #region ObjectType

        /// <summary>
        /// Starts at Type.NULL and is saved by GetObjectData as its enum value under the key
        /// "objectType".
        /// </summary>
        private Type objectType = Type.NULL;
        public Type ObjectType
        {
            get { return objectType; }
            set
            {
                if (objectType == value) return;
                objectType = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.ObjectType));
            }
        }
        /// <summary>
        /// Reversible command for ObjectType, following the same save-in-Do, restore-in-Undo
        /// pattern.
        /// </summary>
        private class SetObjectTypeCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private Type oldObjectType;
            private Type ObjectType;
            public SetObjectTypeCommand(ObjectInfoBase objectInfo, Type objectType)
            {
                this.objectInfo = objectInfo;
                ObjectType = objectType;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setObjectType"), ObjectType); } }
            public bool Do()
            {
                oldObjectType = objectInfo.ObjectType;
                objectInfo.ObjectType = ObjectType;
                return true;
            }
            public bool Undo()
            {
                objectInfo.ObjectType = oldObjectType;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }

        #endregion

        #region DataType

        /// <summary>
        /// Raw data-type code. It is zero by default, which matches no DataTypes member, so
        /// GetTypeSizeObject returns null for it until a type is set. Values beyond the named range
        /// are accepted unchanged.
        /// </summary>
        private ushort dataType = 0;
        public ushort DataType
        {
            get { return dataType; }
            set
            {
                if (dataType == value) return;
                dataType = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.DataType));
            }
        }

        /// <summary>
        /// Reversible command for DataType; unlike most of these commands its display text takes no
        /// argument, so the new code does not appear in it.
        /// </summary>
        private class SetDataTypeCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private ushort oldDataType;
            private ushort DataType;
            public SetDataTypeCommand(ObjectInfoBase objectInfo, ushort dataType)
            {
                this.objectInfo = objectInfo;
                DataType = dataType;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setDataType"); } }
            public bool Do()
            {
                oldDataType = objectInfo.DataType;
                objectInfo.DataType = DataType;
                return true;
            }
            public bool Undo()
            {
                objectInfo.DataType = oldDataType;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }

        /// <summary>
        /// Returns the command without running it, so a caller can hand it to a command processor
        /// itself; DoSetDataTypeCommand goes through this method.
        /// </summary>
        public ICommand CreateSetDataTypeCommand( ushort dataType)
        {
            return new SetDataTypeCommand(this, dataType);
        }
        #endregion

        #region HeaderDataType
        /// <summary>
        /// Free-text type name, held separately from the numeric DataType; setting one leaves the
        /// other unchanged.
        /// </summary>
        private string headerDataType = string.Empty;

        public string HeaderDataType
        {
            get { return headerDataType; }
            set
            {
                if (headerDataType == value) return;
                headerDataType = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.HeaderDataType));
            }
        }

        /// <summary>
        /// Reversible command for HeaderDataType; its display text comes from the
        /// "cmd.setCHeaderDataType" key with no argument.
        /// </summary>
        private class SetHeaderDataTypeCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldDataType;
            private string DataType;
            public SetHeaderDataTypeCommand(ObjectInfoBase objectInfo, string dataType)
            {
                this.objectInfo = objectInfo;
                DataType = dataType;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setCHeaderDataType"); } }
            public bool Do()
            {
                oldDataType = objectInfo.HeaderDataType;
                objectInfo.HeaderDataType = DataType;
                return true;
            }
            public bool Undo()
            {
                objectInfo.HeaderDataType = oldDataType;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }

        /// <summary>
        /// Builds the command without running it, like CreateSetDataTypeCommand.
        /// </summary>
        public ICommand CreateSetHeaderDataTypeCommand(string headerDataType)
        {
            return new SetHeaderDataTypeCommand(this, headerDataType);
        }
        #endregion

        #region DefaultValue

        /// <summary>
        /// Default value kept as text. GetValueInt32 and GetValueUInt32 parse it on demand through
        /// ObjectDirectory, so an unparsable string is stored here without complaint and only shows
        /// up as a false result there.
        /// </summary>
        private string defaultValue = string.Empty;
        public string DefaultValue
        {
            get { return defaultValue; }
            set
            {
                if (defaultValue == value) return;
                defaultValue = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.DefaultValue));
            }
        }
        /// <summary>
        /// Reversible command for DefaultValue.
        /// </summary>
        private class SetValueCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldValue;
            private string Value;
            public SetValueCommand(ObjectInfoBase objectInfo, string Value)
            {
                this.objectInfo = objectInfo;
                this.Value = Value;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setValue"), Value); } }
            public bool Do()
            {
                oldValue = objectInfo.DefaultValue;
                objectInfo.DefaultValue = Value;
                return true;
            }
            public bool Undo()
            {
                objectInfo.DefaultValue = oldValue;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion

        #region PDOMapping

        /// <summary>
        /// Mapping permission flag; false for new instances and saved under "pDOMapping".
        /// </summary>
        private bool pDOMapping = false;
        public bool PDOMapping
        {
            get { return pDOMapping; }
            set
            {
                if (pDOMapping == value) return;
                pDOMapping = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.PDOMapping));
            }
        }

        /// <summary>
        /// Plain auto-property. Setting it raises no ChangedEvent and has no command. It is not
        /// copied by the copy constructor and not serialized, so it reverts to false in copies and
        /// deserialized instances.
        /// </summary>
        public bool ForceExportPDOMapping { get; set; }

        /// <summary>
        /// Reversible command for PDOMapping; the bool is formatted into the display text as "True"
        /// or "False".
        /// </summary>
        private class SetPDOMappingCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private bool oldPDOMapping;
            private bool PDOMapping;
            public SetPDOMappingCommand(ObjectInfoBase objectInfo, bool PDOMapping)
            {
                this.objectInfo = objectInfo;
                this.PDOMapping = PDOMapping;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setPDOMapping"), PDOMapping); } }
            public bool Do()
            {
                oldPDOMapping = objectInfo.PDOMapping;
                objectInfo.PDOMapping = PDOMapping;
                return true;
            }
            public bool Undo()
            {
                objectInfo.PDOMapping = oldPDOMapping;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }

        #endregion

        #region LowLimit

        /// <summary>
        /// Lower limit kept as text, like DefaultValue; nothing here compares it with HighLimit or
        /// DefaultValue.
        /// </summary>
        private string lowLimit = string.Empty;
        public string LowLimit
        {
            get { return lowLimit; }
            set
            {
                if (lowLimit == value) return;
                lowLimit = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.LowLimit));
            }
        }
        /// <summary>
        /// Reversible command for LowLimit.
        /// </summary>
        private class SetLowLimitCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldLowLimit;
            private string LowLimit;
            public SetLowLimitCommand(ObjectInfoBase objectInfo, string LowLimit)
            {
                this.objectInfo = objectInfo;
                this.LowLimit = LowLimit;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setLowLimit"), LowLimit); } }
            public bool Do()
            {
                oldLowLimit = objectInfo.LowLimit;
                objectInfo.LowLimit = LowLimit;
                return true;
            }
            public bool Undo()
            {
                objectInfo.LowLimit = oldLowLimit;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion

        #region HighLimit

        /// <summary>
        /// Upper limit kept as text, with the same no-validation rule as LowLimit.
        /// </summary>
        private string highLimit = string.Empty;
        public string HighLimit
        {
            get { return highLimit; }
            set
            {
                if (highLimit == value) return;
                highLimit = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.HighLimit));
            }
        }
        /// <summary>
        /// Reversible command for HighLimit.
        /// </summary>
        private class SetHighLimitCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldHighLimit;
            private string HighLimit;
            public SetHighLimitCommand(ObjectInfoBase objectInfo, string HighLimit)
            {
                this.objectInfo = objectInfo;
                this.HighLimit = HighLimit;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setHighLimit"), HighLimit); } }
            public bool Do()
            {
                oldHighLimit = objectInfo.HighLimit;
                objectInfo.HighLimit = HighLimit;
                return true;
            }
            public bool Undo()
            {
                objectInfo.HighLimit = oldHighLimit;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion

        #region ObjFlags

        /// <summary>
        /// Bit set built from OBJFLAGS values; zero means neither flag is set.
        /// </summary>
        private uint objFlags = 0;
        public uint ObjFlags
        {
            get { return objFlags; }
            set
            {
                if (objFlags == value) return;
                objFlags = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.ObjFlags));
            }
        }

        private class SetObjFlagsCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private uint oldObjFlags;
            private uint ObjFlags;
            public SetObjFlagsCommand(ObjectInfoBase objectInfo, uint ObjFlags)
            {
                this.objectInfo = objectInfo;
                this.ObjFlags = ObjFlags;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            /// <summary>
            /// The flags appear in hexadecimal without leading zeros, so 0x00000002 becomes "2".
            /// </summary>
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setObjFlags"), ObjFlags.ToString("X")); } }
            public bool Do()
            {
                oldObjFlags = objectInfo.ObjFlags;
                objectInfo.ObjFlags = ObjFlags;
                return true;
            }
            public bool Undo()
            {
                objectInfo.ObjFlags = oldObjFlags;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion

        #region VarName
        /// <summary>
        /// Copied by the copy constructor and written by GetObjectData. Data saved without it
        /// reads back as empty.
        /// </summary>
        private string varName = string.Empty;
        public string VarName
        {
            get { return varName; }
            set
            {
                if (varName == value) return;
                varName = value;
                RaiseChangedEvent(new ObjectInfoEventArgs(ObjectInfoEventArgs.ChangedEle.VarName));
            }
        }
        /// <summary>
        /// Reversible command for VarName; Do and Undo both go through the property setter, so each
        /// raises ChangedEvent with VarName.
        /// </summary>
        private class SetObjVarNameCommand : ICommand, IObjDirCommand
        {
            private ObjectInfoBase objectInfo;
            private string oldVarName;
            private string varName;
            public SetObjVarNameCommand(ObjectInfoBase objectInfo, string varName)
            {
                this.objectInfo = objectInfo;
                this.varName = varName;
            }

            //ICommand
            bool ICommand.Reversible { get { return true; } }
            string ICommand.Name { get { return string.Format(RM.GetString("cmd.setLowLimit"), varName); } }
            public bool Do()
            {
                oldVarName = objectInfo.VarName;
                objectInfo.VarName = varName;
                return true;
            }
            public bool Undo()
            {
                objectInfo.VarName = oldVarName;
                return true;
            }
            #region IObjDirCommand Members
            public ObjectInfoBase SelectObject { get { return objectInfo; } }
            public CommandSelect SelectItem { get { return CommandSelect.Nothing; } }
            #endregion
        }
        #endregion
        #endregion

        #region Command
        /// <summary>
        /// Returns the processor stored in cp, which is null after deserialization until
        /// InitDeserialized runs.
        /// </summary>
        public ICommandProcessor CP { get { return cp; } }

        /// <summary>
        /// Marked NonSerialized and also left out of GetObjectData, so a rebuilt instance must get
        /// its processor from InitDeserialized before any DoSet* method is called.
        /// </summary>
        [NonSerialized]
        private Command.ICommandProcessor cp = null;
        /// <summary>
        /// Each DoSet* method makes a fresh command for this instance and passes it to CP.Do, so a
        /// null CP makes these calls throw NullReferenceException. Assigning the properties
        /// directly changes the same fields but bypasses the processor, so such changes are not
        /// recorded as commands.
        /// </summary>
        public void DoSetNameCommand(string name) { CP.Do(new SetNameCommand(this, name)); }
        public void DoSetHeaderNameCommand(string name) { CP.Do(new SetHeaderNameCommand(this, name)); }
        public void DoSetCommentCommand(string comment) { CP.Do(new SetCommentCommand(this, comment)); }
        public void DoSetAccessCommand(Access access) { CP.Do(new SetAccessCommand(this, access)); }
        public void DoSetObjectTypeCommand(Type type) { CP.Do(new SetObjectTypeCommand(this, type)); }
        public void DoSetDataTypeCommand(ushort dataType) { CP.Do(CreateSetDataTypeCommand(dataType)); }
        public void DoSetHeaderDataTypeCommand(string headerDataType) { CP.Do(CreateSetHeaderDataTypeCommand(headerDataType)); }
        public void DoSetValueCommand(string Value) { CP.Do(new SetValueCommand(this, Value)); }
        public void DoSetPDOMappingCommand(bool mapping) { CP.Do(new SetPDOMappingCommand(this, mapping)); }
        public void DoSetLowLimitCommand(string lowLimit) { CP.Do(new SetLowLimitCommand(this, lowLimit)); }
        public void DoSetHighLimitCommand(string highLimit) { CP.Do(new SetHighLimitCommand(this, highLimit)); }
        public void DoSetObjFlagsCommand(uint objFlags) { CP.Do(new SetObjFlagsCommand(this, objFlags)); }
        public void DoSetVarName(string varName) { CP.Do(new SetObjVarNameCommand(this, varName)); }


        #endregion
        /// <summary>
        /// Marker value for Line when no line is known.
        /// </summary>
        public const int UnknownLine = -1;

        /// <summary>
        /// Extra key/value pairs with no dedicated field. The array starts empty, is not copied by
        /// the copy constructor and is not serialized. The setter stores whatever array it gets,
        /// including null, without raising ChangedEvent.
        /// </summary>
        private KeyValue[] unknownKeyValues = new KeyValue[0];
        public KeyValue[] UnknownKeyValues
        {
            get { return unknownKeyValues; }
            set { unknownKeyValues = value; }
        }
        public const ushort CustomDataTypeID = 0x0040;

        /// <summary>
        /// Returns the byte size of a numeric data type as a boxed int, or null when the code has
        /// no entry; the table is rebuilt on every call. For example, 0x0004 (Integer32) gives 4
        /// and 0x0016 (Unsigned24) gives 3. By contrast, 0x0009 (VISIBLE_STRING), or any code
        /// without a DataTypes member, gives null, so callers must check for null before unboxing.
        /// </summary>
        public static object GetTypeSizeObject(ushort type)
        {
            Hashtable table = new Hashtable();
            table.Add(DataTypes.BOOLEAN, (int)1);
            table.Add(DataTypes.Integer8, (int)1);
            table.Add(DataTypes.Integer16, (int)2);
            table.Add(DataTypes.Integer32, (int)4);
            table.Add(DataTypes.Unsigned8, (int)1);
            table.Add(DataTypes.Unsigned16, (int)2);
            table.Add(DataTypes.Unsigned32, (int)4);
            table.Add(DataTypes.REAL32, (int)4);
            table.Add(DataTypes.Integer24, (int)3);
            table.Add(DataTypes.REAL64, (int)8);
            table.Add(DataTypes.Integer40, (int)5);
            table.Add(DataTypes.Integer48, (int)6);
            table.Add(DataTypes.Integer56, (int)7);
            table.Add(DataTypes.Integer64, (int)8);
            table.Add(DataTypes.Unsigned24, (int)3);
            table.Add(DataTypes.Unsigned40, (int)5);
            table.Add(DataTypes.Unsigned48, (int)6);
            table.Add(DataTypes.Unsigned56, (int)7);
            table.Add(DataTypes.Unsigned64, (int)8);

            // The cast lets the ushort match the enum keys: Hashtable compares the boxed enum
            // values by type and value, and its indexer returns null rather than throwing for a
            // missing key.
            object result = table[(DataTypes)type];
            return result;
        }


        /// <summary>
        /// Starts with every attribute at its field-initializer default and stores the processor
        /// for later DoSet* calls.
        /// </summary>
        public ObjectInfoBase(Command.ICommandProcessor cp)
        {
            this.cp = cp;
        }

        /// <summary>
        /// Copies every attribute field plus cp and Line, so the copy shares the same processor.
        /// ChangedEvent subscribers, UnknownKeyValues and ForceExportPDOMapping are not copied.
        /// Fields are assigned directly, so no event is raised.
        /// </summary>
        protected ObjectInfoBase(ObjectInfoBase copy)
        {
            cp = copy.cp;
            Line = copy.Line;
            parameterName = copy.parameterName;
            objectType = copy.objectType;
            dataType = copy.dataType;
            lowLimit = copy.lowLimit;
            highLimit = copy.highLimit;
            accessType = copy.accessType;
            defaultValue = copy.defaultValue;
            pDOMapping = copy.pDOMapping;
            objFlags = copy.objFlags;
            comment = copy.comment;
            headerDataType = copy.headerDataType;
            headerVarName = copy.headerVarName;
            varName = copy.varName;
        }

        /// <summary>
        /// Fills the main attributes from an EntryData, while Comment, the header names, VarName,
        /// PDOMapping and ObjFlags keep their defaults. ObjectType is written to its field
        /// directly; the others go through their setters.
        /// </summary>
        public ObjectInfoBase(ICommandProcessor cp, EntryData objectEntry)
        {
            this.cp = cp;
            this.ParameterName =  objectEntry.ParameterName;
            this.objectType = objectEntry.ObjectType;
            this.DataType = objectEntry.DataType;
            this.LowLimit = objectEntry.LowLimit;
            this.HighLimit = objectEntry.HighLimit;
            this.AccessType = objectEntry.DefaultAccess;
            this.DefaultValue = objectEntry.DefaultValue;
        }

        /// <summary>
        /// Rebuilds the thirteen attributes from the names written by GetObjectData, and cp stays
        /// null until InitDeserialized. Every key except varName must be present; otherwise the
        /// SerializationInfo getter throws SerializationException and deserialization fails.
        /// </summary>
        protected ObjectInfoBase(SerializationInfo info, StreamingContext context)
        {
            parameterName = info.GetString("parameterName");
            objectType = (Type)info.GetValue("objectType", typeof(Type));
            dataType = info.GetUInt16("dataType");
            lowLimit = info.GetString("lowLimit");
            highLimit = info.GetString("highLimit");
            accessType = (Access)info.GetValue("accessType", typeof(Access));
            defaultValue = info.GetString("defaultValue");
            pDOMapping = info.GetBoolean("pDOMapping");
            objFlags = info.GetUInt32("objFlags");
            comment = info.GetString("comment");
            headerDataType = info.GetString("headerDataType");
            headerVarName = info.GetString("headerVarName");
            try { varName = info.GetString("varName"); }
            catch (SerializationException) { varName = string.Empty; }
        }

        /// <summary>
        /// Virtual, so derived classes can add their own values. The key names here must stay
        /// identical to the ones the deserialization constructor reads, or loading fails with
        /// SerializationException; only varName falls back to empty.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("parameterName", parameterName);
            info.AddValue("objectType", objectType, typeof(Type));
            info.AddValue("dataType", dataType);
            info.AddValue("lowLimit", lowLimit);
            info.AddValue("highLimit", highLimit);
            info.AddValue("accessType", accessType, typeof(Access));
            info.AddValue("defaultValue", defaultValue);
            info.AddValue("pDOMapping", pDOMapping);
            info.AddValue("objFlags", objFlags);
            info.AddValue("comment", comment);
            info.AddValue("headerDataType", headerDataType);
            info.AddValue("headerVarName", headerVarName);
            info.AddValue("varName", varName);
        }
        /// <summary>
        /// Must run after deserialization to give the instance a processor, since cp is not saved;
        /// before that, CP is null and every DoSet* call fails.
        /// </summary>
        public virtual void InitDeserialized(Command.ICommandProcessor cp)
        {
            this.cp = cp;
        }

        /// <summary>
        /// 검증된 defaultValue가 목표하는 자료형에 부합하는지 검사한다
        /// </summary>
        /// <returns>검사결과</returns>
        public virtual bool GetValueInt32(int node, out Int32 ret)
        {
            // Passes the stored text and node unchanged to ObjectDirectory.TextToInt32; both the
            // result and ret come straight from that call.
            return ObjectDirectory.TextToInt32(defaultValue, node, out ret);
        }
        public virtual bool GetValueUInt32(int node, out UInt32 ret)
        {
            // Unsigned counterpart of GetValueInt32, parsing the same defaultValue text through
            // ObjectDirectory.TextToUInt32.
            return ObjectDirectory.TextToUInt32(defaultValue, node, out ret);
        }
    }
}
