/*
 * Holds the fields of an EDS file-information section as plain properties, each with a matching
 * undoable command. Each property setter compares the new value with the stored one, stores it and
 * raises ChangedEvent with a FileInfoEventArgs naming the field. Each DoSet...Command method wraps
 * the new value in a private command and hands it to the ICommandProcessor given to the
 * constructor. The command's Do reads the current value before writing the new one through the
 * same setter, and Undo writes the saved value back, so listeners see undo and redo like a direct
 * edit. Keys no property covers sit in UnknownKeyValues, with no events or commands.
 */
using System;
using Command;

namespace Eds.ObjDir
{
    /// <summary>
    /// The [FileInfo] section of an EDS/DCF: file name, version and revision, EDS version,
    /// description, who created and modified it and when. Setters raise ChangedEvent only when the
    /// value really changes; the DoSet...Command methods make the same edits undoable.
    /// </summary>
    public class FileInfo : ObjDirInfo, IUnknownKeyValues
    {
        /// <summary>
        /// The processor every DoSet...Command method hands its command to; it is set only by the
        /// constructor and must not be null when one of those methods runs, or CP.Do throws a
        /// NullReferenceException.
        /// </summary>
        private ICommandProcessor cp;
        private ICommandProcessor CP { get { return cp; } }

        /// <summary>
        /// Only the processor is taken; every field starts at its initializer, so a new instance
        /// has empty strings, version and revision 0, EDSVersion "3.0" and one shared default
        /// timestamp for creation and modification, and no event is raised for these starting
        /// values.
        /// </summary>
        public FileInfo(ICommandProcessor cp)
        {
            this.cp = cp;
        }

        /// <summary>
        /// Carries only which field changed, not the old or new value, so a listener reads the new
        /// value back from the sender.
        /// </summary>
        public class FileInfoEventArgs : EventArgs
        {
            public enum ChangedEle
            {
                FileName,
                FileVersion,
                FileRevision,
                EDSVersion,
                Description,
                CreationTime,
                CreatedBy,
                ModificationTime,
                ModifiedBy,
                Comment
            }

            /// <summary>
            /// One instance is built per raise and passed to every handler of ChangedEvent in turn.
            /// </summary>
            public ChangedEle Changed;

            public FileInfoEventArgs(ChangedEle changed)
            {
                Changed = changed;
            }
        }

        public delegate void FileInfoDelegate(FileInfo sender, FileInfoEventArgs args);
        /// <summary>
        /// Raised only from the ten property setters, after the new value is stored; assigning
        /// UnknownKeyValues raises nothing.
        /// </summary>
        public event FileInfoDelegate ChangedEvent;

        /// <summary>
        /// With no subscribers ChangedEvent is null and the call does nothing; otherwise every
        /// handler runs synchronously on the caller's thread before the setter returns.
        /// </summary>
        private void RaiseChangedEvent(FileInfoEventArgs args)
        {
            if (ChangedEvent != null)
                ChangedEvent(this, args);
        }

        /// <summary>
        /// Starts as an empty array rather than null; the setter keeps the given array reference as
        /// it is, so it can become null, and later edits to the passed array show up here.
        /// </summary>
        private KeyValue[] unknownKeyValues = new KeyValue[0];
        public KeyValue[] UnknownKeyValues
        {
            get { return unknownKeyValues; }
            set { unknownKeyValues = value; }
        }

        private string fileName = string.Empty;
        public string FileName
        {
            get { return fileName; }
            set
            {
                // String == compares ordinally, so a change of case alone counts as a change and
                // raises the event; null and the empty string differ, so setting null over the
                // empty default raises it too and stores null.
                if (fileName == value)
                    return;
                fileName = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.FileName));
            }
        }

        /// <summary>
        /// Same shape as the nine other commands: the new value is fixed when the command is built,
        /// the old value only when Do runs.
        /// </summary>
        private class SetFileNameCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private string oldFileName;
            private string newFileName;

            public SetFileNameCommand(FileInfo fileInfo, string value)
            {
                this.fileInfo = fileInfo;
                newFileName = value;
            }

            public bool Reversible { get { return true; } }
            /// <summary>
            /// Explicit ICommand member, so this name is reached only through an ICommand
            /// reference; the resource string is looked up on every read.
            /// </summary>
            string ICommand.Name { get { return RM.GetString("cmd.setFileName"); } }
            /// <summary>
            /// Reading the old value here rather than in the constructor means a command built
            /// earlier still undoes to the value that was current when it ran; Do and Undo always
            /// report success.
            /// </summary>
            public bool Do()
            {
                oldFileName = fileInfo.FileName;
                fileInfo.FileName = newFileName;
                return true;
            }
            /// <summary>
            /// Restores through the property, so ChangedEvent fires again with FileName unless the
            /// value already equals the saved one.
            /// </summary>
            public bool Undo()
            {
                fileInfo.FileName = oldFileName;
                return true;
            }
            /// <summary>
            /// Null for all ten commands; only SelectItem points at the file information.
            /// </summary>
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        /// <summary>
        /// The edit goes through CP.Do rather than the setter; whether and when the command's Do
        /// runs is up to the processor.
        /// </summary>
        public void DoSetFileNameCommand(string value)
        {
            CP.Do(new SetFileNameCommand(this, value));
        }

        /// <summary>
        /// A ushort, so callers must bring a version into 0 to 65535 before setting it.
        /// </summary>
        private ushort fileVersion = 0;
        public ushort FileVersion
        {
            get { return fileVersion; }
            set
            {
                if (fileVersion == value)
                    return;
                fileVersion = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.FileVersion));
            }
        }

        private class SetFileVersionCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private ushort oldFileVersion;
            private ushort newFileVersion;

            public SetFileVersionCommand(FileInfo fileInfo, ushort value)
            {
                this.fileInfo = fileInfo;
                newFileVersion = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setFileVersion"); } }
            /// <summary>
            /// Example: FileVersion is 2 and DoSetFileVersionCommand(5) runs: Do saves 2, sets 5
            /// and raises FileVersion; Undo sets 2 and raises it again; a later Do saves 2 afresh
            /// and sets 5 once more.
            /// </summary>
            public bool Do()
            {
                oldFileVersion = fileInfo.FileVersion;
                fileInfo.FileVersion = newFileVersion;
                return true;
            }
            public bool Undo()
            {
                fileInfo.FileVersion = oldFileVersion;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetFileVersionCommand(ushort value)
        {
            CP.Do(new SetFileVersionCommand(this, value));
        }

        /// <summary>
        /// Also a ushort in 0 to 65535; no code here checks it against FileVersion, so the two
        /// change independently.
        /// </summary>
        private ushort fileRevision = 0;
        public ushort FileRevision
        {
            get { return fileRevision; }
            set
            {
                if (fileRevision == value)
                    return;
                fileRevision = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.FileRevision));
            }
        }

        private class SetFileRevisionCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private ushort oldFileRevision;
            private ushort newFileRevision;

            public SetFileRevisionCommand(FileInfo fileInfo, ushort value)
            {
                this.fileInfo = fileInfo;
                newFileRevision = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setFileRevision"); } }
            public bool Do()
            {
                oldFileRevision = fileInfo.FileRevision;
                fileInfo.FileRevision = newFileRevision;
                return true;
            }
            public bool Undo()
            {
                fileInfo.FileRevision = oldFileRevision;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetFileRevisionCommand(ushort value)
        {
            CP.Do(new SetFileRevisionCommand(this, value));
        }

        /// <summary>
        /// Kept as text, not as a number, so "3.0" and "3.00" differ, and setting one over the
        /// other raises EDSVersion.
        /// </summary>
        private string eDSVersion = "3.0";
        public string EDSVersion
        {
            get { return eDSVersion; }
            set
            {
                if (eDSVersion == value)
                    return;
                eDSVersion = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.EDSVersion));
            }
        }

        /// <summary>
        /// If EDSVersion had been set to null, Do saves null as the old value and Undo restores
        /// null.
        /// </summary>
        private class SetEDSVersionCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private string oldEDSVersion;
            private string newEDSVersion;

            public SetEDSVersionCommand(FileInfo fileInfo, string value)
            {
                this.fileInfo = fileInfo;
                newEDSVersion = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setEDSVersion"); } }
            public bool Do()
            {
                oldEDSVersion = fileInfo.EDSVersion;
                fileInfo.EDSVersion = newEDSVersion;
                return true;
            }
            public bool Undo()
            {
                fileInfo.EDSVersion = oldEDSVersion;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetEDSVersionCommand(string value)
        {
            CP.Do(new SetEDSVersionCommand(this, value));
        }

        private string description = string.Empty;
        public string Description
        {
            get { return description; }
            set
            {
                if (description == value)
                    return;
                description = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.Description));
            }
        }

        private class SetDescriptionCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private string oldDescription;
            private string newDescription;

            public SetDescriptionCommand(FileInfo fileInfo, string value)
            {
                this.fileInfo = fileInfo;
                newDescription = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setDescription"); } }
            public bool Do()
            {
                oldDescription = fileInfo.Description;
                fileInfo.Description = newDescription;
                return true;
            }
            public bool Undo()
            {
                fileInfo.Description = oldDescription;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetDescriptionCommand(string value)
        {
            CP.Do(new SetDescriptionCommand(this, value));
        }

        /// <summary>
        /// Creation and modification time start at the same fixed value, and no setter checks that
        /// modification comes after creation.
        /// </summary>
        private DateTime creationTime = new DateTime(2000, 1, 1);
        public DateTime CreationTime
        {
            get { return creationTime; }
            set
            {
                // DateTime == compares ticks only, so a value with the same ticks but another Kind
                // counts as unchanged: nothing is stored, the old Kind stays and no event is
                // raised.
                if (creationTime == value)
                    return;
                creationTime = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.CreationTime));
            }
        }

        /// <summary>
        /// DateTime is a value type, so the saved old and new times are copies that later changes
        /// to the property cannot alter.
        /// </summary>
        private class SetCreationTimeCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private DateTime oldCreationTime;
            private DateTime newCreationTime;

            public SetCreationTimeCommand(FileInfo fileInfo, DateTime value)
            {
                this.fileInfo = fileInfo;
                newCreationTime = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setCreationTime"); } }
            public bool Do()
            {
                oldCreationTime = fileInfo.CreationTime;
                fileInfo.CreationTime = newCreationTime;
                return true;
            }
            public bool Undo()
            {
                fileInfo.CreationTime = oldCreationTime;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetCreationTimeCommand(DateTime value)
        {
            CP.Do(new SetCreationTimeCommand(this, value));
        }

        private string createdBy = string.Empty;
        public string CreatedBy
        {
            get { return createdBy; }
            set
            {
                if (createdBy == value)
                    return;
                createdBy = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.CreatedBy));
            }
        }

        private class SetCreatedByCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private string oldCreatedBy;
            private string newCreatedBy;

            public SetCreatedByCommand(FileInfo fileInfo, string value)
            {
                this.fileInfo = fileInfo;
                newCreatedBy = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setCreatedBy"); } }
            public bool Do()
            {
                oldCreatedBy = fileInfo.CreatedBy;
                fileInfo.CreatedBy = newCreatedBy;
                return true;
            }
            public bool Undo()
            {
                fileInfo.CreatedBy = oldCreatedBy;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetCreatedByCommand(string value)
        {
            CP.Do(new SetCreatedByCommand(this, value));
        }

        /// <summary>
        /// Changing any other property does not touch this value; it changes only through its own
        /// setter or command.
        /// </summary>
        private DateTime modificationTime = new DateTime(2000, 1, 1);
        public DateTime ModificationTime
        {
            get { return modificationTime; }
            set
            {
                if (modificationTime == value)
                    return;
                modificationTime = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.ModificationTime));
            }
        }

        private class SetModificationTimeCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private DateTime oldModificationTime;
            private DateTime newModificationTime;

            public SetModificationTimeCommand(FileInfo fileInfo, DateTime value)
            {
                this.fileInfo = fileInfo;
                newModificationTime = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setModificationTime"); } }
            public bool Do()
            {
                oldModificationTime = fileInfo.ModificationTime;
                fileInfo.ModificationTime = newModificationTime;
                return true;
            }
            public bool Undo()
            {
                fileInfo.ModificationTime = oldModificationTime;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetModificationTimeCommand(DateTime value)
        {
            CP.Do(new SetModificationTimeCommand(this, value));
        }

        /// <summary>
        /// Like ModificationTime, nothing here fills this in when other fields change.
        /// </summary>
        private string modifiedBy = string.Empty;
        public string ModifiedBy
        {
            get { return modifiedBy; }
            set
            {
                if (modifiedBy == value)
                    return;
                modifiedBy = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.ModifiedBy));
            }
        }

        private class SetModifiedByCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private string oldModifiedBy;
            private string newModifiedBy;

            public SetModifiedByCommand(FileInfo fileInfo, string value)
            {
                this.fileInfo = fileInfo;
                newModifiedBy = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setModifiedBy"); } }
            public bool Do()
            {
                oldModifiedBy = fileInfo.ModifiedBy;
                fileInfo.ModifiedBy = newModifiedBy;
                return true;
            }
            public bool Undo()
            {
                fileInfo.ModifiedBy = oldModifiedBy;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        public void DoSetModifiedByCommand(string value)
        {
            CP.Do(new SetModifiedByCommand(this, value));
        }

        /// <summary>
        /// Changes raise ChangedEle.Comment, the last member of the enum.
        /// </summary>
        private string comment = string.Empty;
        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment == value)
                    return;
                comment = value;
                RaiseChangedEvent(new FileInfoEventArgs(FileInfoEventArgs.ChangedEle.Comment));
            }
        }

        private class SetCommentCommand : ICommand, IObjDirCommand
        {
            private FileInfo fileInfo;
            private string oldComment;
            private string newComment;

            public SetCommentCommand(FileInfo fileInfo, string value)
            {
                this.fileInfo = fileInfo;
                newComment = value;
            }

            public bool Reversible { get { return true; } }
            string ICommand.Name { get { return RM.GetString("cmd.setComment"); } }
            public bool Do()
            {
                oldComment = fileInfo.Comment;
                fileInfo.Comment = newComment;
                return true;
            }
            public bool Undo()
            {
                fileInfo.Comment = oldComment;
                return true;
            }
            public ObjectInfoBase SelectObject { get { return null; } }
            public CommandSelect SelectItem { get { return CommandSelect.FileInfo; } }
        }

        /// <summary>
        /// Like every DoSet method, a value equal to the current one still reaches CP.Do; its Do
        /// and Undo then leave the field as it was and raise no event.
        /// </summary>
        public void DoSetCommentCommand(string value)
        {
            CP.Do(new SetCommentCommand(this, value));
        }
    }
}
