using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ControlsBase;



namespace Eds.ObjDir
{
    /// <summary>
    /// Reads one file per Read call into its section fields and builds an ObjectDirectory from
    /// them; the nested reader classes share its static helpers ReadKeys, ApplyDefaultValues and
    /// Print.
    /// </summary>
    public class EdsReader
    {
        /// <summary>
        /// Shared by every EdsReader instance; while it stays null, Print drops all messages.
        /// </summary>
        private static IMessageWindow messageWindow = null;
        /// <summary>
        /// Set at the start of each Read and passed with every message, so messages printed after a
        /// Read still name the last file read.
        /// </summary>
        private static string currentFile = string.Empty;

        /// <summary>
        /// The order of these members must match SectionNames, because IsSection turns an index
        /// into SectionNames back into a Section by casting; Count only serves as the loop bound.
        /// </summary>
        protected enum Section
        {
            FileInfo,
            DeviceInfo,
            MandatoryObjects,
            OptionalObjects,
            ManufacturerObjects,
            DummyUsage,
            Comments,
            Unknown,
            Count
        }

        /// <summary>
        /// The empty entry at the Unknown position can never match, since IsSection only compares
        /// headings with at least one character between the brackets.
        /// </summary>
        private static string[] SectionNames = new string[]{"FileInfo", "DeviceInfo", "MandatoryObjects", "OptionalObjects", "ManufacturerObjects",
			"DummyUsage", "Comments", string.Empty};

        /// <summary>
        /// Files are decoded as ISO-8859-1 (Latin-1) so every byte maps to one character; if that
        /// encoding can't be obtained, ASCII is used instead.
        /// </summary>
        public static Encoding GetEDSEncoding()
        {
            try
            {
                return Encoding.GetEncoding("iso-8859-1");
            }
            catch (Exception)
            {
                return Encoding.ASCII;
            }
        }

        /// <summary>
        /// Set only while Read runs; the finally block in Read disposes it and sets it back to
        /// null.
        /// </summary>
        private LineReader lr = null;

		private Command.ICommandProcessor cp;
        public EdsReader(Command.ICommandProcessor cp)
        {
            this.cp = cp;
        }

        /// <summary>
        /// This and the other virtual factories let a subclass plug in derived readers without
        /// changing the dispatch in Read and ReadSection.
        /// </summary>
        protected virtual FileInfoReader CreateFileInfoReader(Command.ICommandProcessor cp, LineReader lr)
        {
            return new FileInfoReader(cp, lr);
        }

        protected virtual ObjectSectionReader CreateObjectSectionReader(Command.ICommandProcessor cp, LineReader lr)
        {
            return new ObjectSectionReader(cp, lr);
        }

        /// <summary>
        /// Read calls this once for every hex-numbered heading it finds.
        /// </summary>
        internal virtual ObjectInfoReader CreateObjectInfoReader(Command.ICommandProcessor cp, LineReader lr)
        {
            return new ObjectInfoReader(cp, lr);
        }

        /// <summary>
        /// Read never clears these fields, so a second Read on the same instance starts with the
        /// first file's sections still set and reports them as found twice.
        /// </summary>
        protected FileInfo fileInfo = null;
        protected DeviceInfo deviceInfo = null;
        protected DummyUsageInfo dummyUsage = null;
        protected ObjectSectionInfo mandatoryObjects = null;
        protected ObjectSectionInfo optionalObjects = null;
        protected ObjectSectionInfo manufacturerObjects = null;
        /// <summary>
        /// Every section with an unrecognised name that is not an object heading is added here, in
        /// file order.
        /// </summary>
        protected UnknownSectionInfoCollection unknownSections = new UnknownSectionInfoCollection();

        /// <summary>
        /// Returns a directory in which each section field is non-null; problems in the file are
        /// reported through Print and replaced by defaults rather than thrown.
        /// </summary>
        public ObjectDirectory Read(string filename)
        {
            try
            {
                currentFile = filename;
                // A relative filename is resolved against the folder of the assembly holding this
                // code, not the working directory; Path.Combine returns a rooted filename
                // unchanged.
                String dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                filename = Path.Combine(dir, filename);
                
                // The LineReader constructor reads and closes the whole file, so a missing file
                // throws here before any section is parsed.
                lr = new LineReader(filename);
                var objectList = new ArrayList();
                // Primes CurrentLine with the first line that is not empty, not a ';' comment and
                // not a [Comments] section.
                lr.ReadLine();
                while (lr.CurrentLine != null)
                {
                    // IsSection returns true for any bracketed heading, so the unknown-section
                    // branch also sees object and subindex headings.
                    if (IsSection(lr, out Section section))
                    {
                        // Object headings are sections whose name is not in SectionNames but
                        // parses as a hex index; for example, [1018] gives index 0x1018, and a
                        // heading made only of hex letters, such as [Face], gives 0xFACE.
                        if ((section == Section.Unknown) && IsObject(lr, out ushort index))
                        {
                            ObjectInfo objectInfo = CreateObjectInfoReader(cp, lr).Read();
                            // Keeps objectList sorted by using ObjectInfo's own comparison: a
                            // negative result is the bitwise complement of the insertion point, so
                            // ~j puts the new object in order; a duplicate is reported and only
                            // the first definition kept.
                            int j = objectList.BinarySearch(objectInfo);
                            if (j < 0)
                                objectList.Insert(~j, objectInfo);
                            else
                                Print(lr.Line, string.Format(RM.GetString("msg.objectIDDefinedTwiceSeeLine"),
                                    "0x" + Convert.ToString((int)objectInfo.ObjectID, 16), ((ObjectInfo)objectList[j]).Line));
                            // ObjectInfoReader has already advanced past the object's keys and its
                            // subindex sections, so the loop goes straight to checking the new
                            // current line.
                            continue;
                        }

                        // Every section reader leaves lr on the first line after its keys, which
                        // is what keeps this loop moving forward.
                        ReadSection(cp, lr);
                        continue;
                    }

                    // A line that isn't a heading here is one that no section reader consumed,
                    // such as a line without '=' inside a section; it is reported and skipped.
                    Print(lr.Line, string.Format(RM.GetString("msg.invalidEntry"), lr.CurrentLine));
                    lr.ReadLine();
                }

                // Each missing section is reported at the last line number reached and replaced by
                // a default object, so CreateObjectDirectory and ConcatSections never see null.
                if (fileInfo == null)
                {
                    Print(lr.Line, RM.GetString("msg.fileInfoSectionNotFound"));
                    fileInfo = new FileInfo(cp);
                }

                if (deviceInfo == null)
                {
                    Print(lr.Line, RM.GetString("msg.deviceInfoSectionNotFound"));
                    deviceInfo = new DeviceInfo(cp);
                }

                if (dummyUsage == null)
                {
                    Print(lr.Line, RM.GetString("msg.dummyUsageInfoSectionNotFound"));
                    dummyUsage = new DummyUsageInfo(cp);
                }

                if (mandatoryObjects == null)
                {
                    Print(lr.Line, RM.GetString("msg.mandatoryObjectsSectionNotFound"));
                    mandatoryObjects = new ObjectSectionInfo(ObjectSectionInfo.Section.Mandatory);
                }

                if (optionalObjects == null)
                {
                    Print(lr.Line, RM.GetString("msg.optionalObjectsSectionNotFound"));
                    optionalObjects = new ObjectSectionInfo(ObjectSectionInfo.Section.Optional);
                }

                if (manufacturerObjects == null)
                {
                    Print(lr.Line, RM.GetString("msg.manufacturerObjectsSectionNotFound"));
                    manufacturerObjects = new ObjectSectionInfo(ObjectSectionInfo.Section.Manufacturer);
                }


                // Runs only after the whole file is read, because declarations may list objects
                // that are defined further down the file.
                MatchObjectDeclAndDef(mandatoryObjects, objectList);
                MatchObjectDeclAndDef(optionalObjects, objectList);
                MatchObjectDeclAndDef(manufacturerObjects, objectList);

                // Objects that are defined but not declared in any of the three sections are never
                // added to a section list and so don't reach the directory.
                return CreateObjectDirectory(cp);
            }
            finally
            {
                // Dispose is called even when parsing throws; lr is cleared so a later Read starts
                // with a new reader.
                if (lr != null) lr.Dispose();
                lr = null;
            }
        }

        /// <summary>
        /// Turns each declaration value of a section into a hex index and adds the matching parsed
        /// object to the section's Objects list.
        /// </summary>
        void MatchObjectDeclAndDef(ObjectSectionInfo objectSectionInfo, ArrayList objectList)
        {
            ObjectInfo.IndexComparer comp = new ObjectInfo.IndexComparer();
            foreach (KeyValue keyValue in objectSectionInfo.GetObjectDeclarations())
            {
                ushort indexToFind;
                try
                {
                    // The declared value is read as hex; for example, "0x1000" or "1000" both give
                    // 0x1000, and text that doesn't parse is reported and skipped.
                    indexToFind = Convert.ToUInt16(keyValue.ValueString, 16);
                }
                catch (Exception)
                {
                    Print(keyValue.Line, string.Format(RM.GetString("msg.invalidEntry"), keyValue.KeyName + "=" + keyValue.ValueString));
                    continue;
                }
                // The binary search with IndexComparer relies on objectList being sorted in the
                // same order in which IndexComparer compares indices.
                int indexInList = objectList.BinarySearch(indexToFind, comp);
                if (indexInList >= 0)
                    objectSectionInfo.Objects.Add(objectList[indexInList]);
                else
                    Print(keyValue.Line, string.Format(RM.GetString("msg.definitionOfObjectNotFound"), keyValue.ValueString));
            }

        }


        /// <summary>
        /// Dispatches the heading under lr to the reader for that section; each reader consumes the
        /// heading and its keys.
        /// </summary>
        protected virtual void ReadSection(Command.ICommandProcessor cp, LineReader lr)
        {
            if (IsSection(lr, out Section section))
            {
                switch (section)
                {
                    // A repeated section is reported and then read again, so the later one
                    // replaces the earlier one.
                    case Section.FileInfo:
                        if (fileInfo != null) Print(lr.Line, RM.GetString("msg.sectionFileInfoFoundTwice"));
                        fileInfo = CreateFileInfoReader(cp, lr).Read();
                        break;
                    case Section.DeviceInfo:
                        if (deviceInfo != null) Print(lr.Line, RM.GetString("msg.sectionDeviceInfoFoundTwice"));
                        deviceInfo = new DeviceInfoReader(cp, lr).Read();
                        break;
                    case Section.MandatoryObjects:
                        if (mandatoryObjects != null) Print(lr.Line, RM.GetString("msg.sectionMandatoryObjectsFoundTwice"));
                        mandatoryObjects = CreateObjectSectionReader(cp, lr).Read();
                        break;
                    case Section.OptionalObjects:
                        if (optionalObjects != null) Print(lr.Line, RM.GetString("msg.sectionOptionalObjectsFoundTwice"));
                        // Built directly rather than through CreateObjectSectionReader, so an
                        // override of that factory only affects the mandatory and manufacturer
                        // sections.
                        optionalObjects = new ObjectSectionReader(cp, lr).Read();
                        break;
                    case Section.ManufacturerObjects:
                        if (manufacturerObjects != null) Print(lr.Line, RM.GetString("msg.sectionManufacturerObjectsFoundTwice"));
                        manufacturerObjects = CreateObjectSectionReader(cp, lr).Read();
                        break;
                    case Section.DummyUsage:
                        if (dummyUsage != null) Print(lr.Line, RM.GetString("msg.sectionDummyUsageFoundTwice"));
                        dummyUsage = new DummyUsageReader(cp, lr).Read();
                        break;
                    // Unrecognised sections are kept with all their keys, so they stay in the
                    // directory and are not lost.
                    case Section.Unknown:
                        Print(lr.Line, RM.GetString("msg.UnknownSectionFound"));
                        unknownSections.Add(new UnknownSectionReader(lr).Read());
                        break;
                    // Only Comments can reach this branch, since IsSection never yields Count; the
                    // single line is skipped so Read can continue.
                    default:
                        Print(lr.Line, string.Format(RM.GetString("msg.invalidEntry2"), lr.CurrentLine));
                        lr.ReadLine();
                        break;
                }
            }

        }

        /// <summary>
        /// Passes the three object sections as one combined collection; a subclass can override
        /// this to build a different directory.
        /// </summary>
        protected virtual ObjectDirectory CreateObjectDirectory(Command.ICommandProcessor cp)
        {
            return new ObjectDirectory(fileInfo, deviceInfo, dummyUsage, ConcatSections(mandatoryObjects, optionalObjects, manufacturerObjects), unknownSections);
        }

        /// <summary>
        /// All three arguments must be non-null, which Read ensures by filling in missing sections
        /// before this is called.
        /// </summary>
        protected SortedObjectInfoCollection ConcatSections(ObjectSectionInfo mandatoryObjects, ObjectSectionInfo optionalObjects, ObjectSectionInfo manufacturerObjects)
        {
            SortedObjectInfoCollection ret = new SortedObjectInfoCollection();
            ret.AddRange(mandatoryObjects.Objects);
            ret.AddRange(optionalObjects.Objects);
            ret.AddRange(manufacturerObjects.Objects);
            return ret;
        }

        /// <summary>
        /// Call this before Read to receive its messages; the window is static, so one setting
        /// serves all instances.
        /// </summary>
        public static void SetMessageWindow(IMessageWindow messageWindow)
        {
            EdsReader.messageWindow = messageWindow;
        }

        /// <summary>
        /// The column argument is always -1, since the parser only tracks line numbers.
        /// </summary>
        public static void Print(int line, string message)
        {
            if (messageWindow == null) return;
            messageWindow.Print(currentFile, line, -1, message);
        }

        /// <summary>
        /// Returns false only for lines that are not of the form [name]; section starts as FileInfo
        /// and is only meaningful when true is returned.
        /// </summary>
        protected static bool IsSection(LineReader lr, out Section section)
        {
            section = Section.FileInfo;
            var cur = lr.CurrentLine.Trim();
            // The shortest accepted heading is three characters, one character between the
            // brackets.
            if ((cur.Length < 3) || (cur[0] != '[') || (cur[cur.Length - 1] != ']'))
                return false;
            // Strips only the brackets; spaces inside them stay and take part in the name
            // comparison.
            cur = cur.Substring(1, cur.Length - 2);
            for (int i = 0; i < (int)Section.Count; ++i) ///Gehe die bekannten Sektionsnamen durch
                if (String.Compare(cur, SectionNames[i], true) == 0) ///selbst wenn Gross/Kleinschreibung nicht stimmt wird trotzdem unterstuetzt
                {
                    section = (Section)i;
                    return true;
                }

            // Any other bracketed name, including object and subindex headings, is reported as
            // Unknown while still counting as a section.
            section = Section.Unknown;
            return true;
        }

        /// <summary>
        /// Checks the reader's current line, which the caller must have made non-null.
        /// </summary>
        static bool IsObject(LineReader lr, out ushort objectID)
        {
            return IsObject(lr.CurrentLine, out objectID);
        }

        /// <summary>
        /// Parses a heading such as [1000] or [ 0x1000 ] into an index; for example, [1000sub1]
        /// fails because 's' cannot be parsed as hex, and anything above 0xFFFF fails by overflow.
        /// </summary>
        public static bool IsObject(string str, out ushort objectID)
        {
            objectID = 0;
            str = str.Trim();
            if ((str.Length < 3) || (str[0] != '[') || (str[str.Length - 1] != ']'))
                return false;
            str = str.Substring(1, str.Length - 2).Trim();
            // The first character must be a hex digit, so named sections are rejected early unless
            // their names begin with one of the letters a to f.
            if ((str.Length < 1) || !"0123456789abcdefABCDEF".Contains(str[0]))
                return false;

            try
            {
                // Convert.ToUInt16 with base 16 also accepts a leading "0x", so [0x1000] reads the
                // same as [1000].
                objectID = Convert.ToUInt16(str, 16);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        static bool IsSubindex(LineReader lr, out ushort objectID, out byte subindex)
        {
            return IsSubindex(lr.CurrentLine, out objectID, out subindex);
        }

        /// <summary>
        /// Splits a heading such as [1018sub2] into index 0x1018 and subindex 2; both parts are
        /// read as hex.
        /// </summary>
        public static bool IsSubindex(string str, out ushort objectID, out byte subindex)
        {
            objectID = 0;
            subindex = 0;
            str = str.Trim();
            // Seven characters is the shortest form, for example [1sub0]: two brackets, one index
            // digit, "sub" and one subindex digit.
            if ((str.Length < 7) || (str[0] != '[') || (str[str.Length - 1] != ']'))
                return false;
            str = str.Substring(1, str.Length - 2);
            int index;
            // The search for "sub" starts at position 1, so at least one index character must come
            // before it; the match is case-sensitive, so "SUB" is not found.
            if ((index = str.IndexOf("sub", 1)) == -1)
                return false;

            // Any text after "sub" that is not valid hex, or a subindex above 0xFF, makes the
            // conversion throw and the method return false.
            string idString = str.Substring(0, index);
            string subString = str.Substring(index + "sub".Length);

            try
            {
                objectID = Convert.ToUInt16(idString, 16);
                subindex = Convert.ToByte(subString, 16);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits a line at its first '=' and trims both sides; for example, "Name = a=b" gives key
        /// "Name" and value "a=b".
        /// </summary>
        static bool IsKeyValue(string currentLine, out string keyString, out string valueString)
        {
            keyString = string.Empty;
            valueString = string.Empty;
            // currentLine must not be empty; LineReader.ReadLine never leaves an empty or
            // whitespace-only line as the current line.
            if ((currentLine[0] == ';') || (currentLine[0] == '[')) ///Fehlerhafte Zeile + kann auch auskommentierte Zeile = ignorieren sein
                return false;
            int index;
            if ((index = currentLine.IndexOf('=')) == -1)
                return false;
            keyString = currentLine.Substring(0, index).Trim();
            valueString = currentLine.Substring(index + "=".Length).Trim();
            return true;
        }

        /// <summary>
        /// Moves past the heading, then consumes every following key=value line and stops at the
        /// first line of any other kind, which is left as CurrentLine for the caller.
        /// </summary>
        protected static void ReadKeys(LineReader lr, KeyValue[] keyValues, out KeyValue[] unknownKeyValues)
        {
            ArrayList ret = new ArrayList();

            // The heading line itself is skipped, so the caller must have read anything it needs
            // from the heading, such as lr.Comment, before calling this.
            lr.ReadLine();
            while (lr.CurrentLine != null)
            {
                if (IsKeyValue(lr.CurrentLine, out string key, out string valueString))
                {
                    // Keys not in keyValues are returned through unknownKeyValues with their line
                    // number, so callers can keep them rather than drop them.
                    int index = KeyValue.KeyIndex(keyValues, key);
                    if (index == -1)
                    {
                        ret.Add(new KeyValue(key, string.Empty, valueString, lr.Line));
                        lr.ReadLine();
                        continue;
                    }
                    // An empty value counts as absent: the entry keeps its null ValueString and
                    // ApplyDefaultValues later gives it the default.
                    if (valueString.Length == 0)
                    {
                        lr.ReadLine();
                        continue;
                    }
                    // A null ValueString means the key has not been seen yet; when a key repeats,
                    // it is reported and the last value wins.
                    if (keyValues[index].ValueString != null) Print(lr.Line, string.Format(RM.GetString("msg.keyFoundTwice"), key));
                    keyValues[index].ValueString = valueString;
                    keyValues[index].Line = lr.Line;
                    lr.ReadLine();
                    continue;
                }
                // The first line that isn't key=value ends the section, which is usually the next
                // heading.
                break;
            }

            unknownKeyValues = (KeyValue[])ret.ToArray(typeof(KeyValue));
        }

        /// <summary>
        /// Replaces each value still null with its default, reporting missing Required keys at the
        /// heading line and present NotSupported keys at their own line; missing Optional keys are
        /// filled in without a message.
        /// </summary>
        protected static void ApplyDefaultValues(int line, KeyValue[] keyValues)
        {
            for (int i = 0; i < keyValues.Length; ++i)
                if (keyValues[i].ValueString == null)
                {
                    if (keyValues[i].Needed == KeyValue.Need.Required)
                        Print(line, string.Format(RM.GetString("msg.requiredKeyNotFound"), keyValues[i].KeyName, keyValues[i].DefaultValue));
                    keyValues[i].ValueString = keyValues[i].DefaultValue;
                }
                else
                {
                    if (keyValues[i].Needed == KeyValue.Need.NotSupported)
                        Print(keyValues[i].Line, string.Format(RM.GetString("msg.keyNotSupported"), keyValues[i].KeyName));
                }
        }



        /// <summary>
        /// Reads the FileInfo section into a FileInfo; dates and times are parsed with
        /// month-day-year and 12-hour patterns.
        /// </summary>
        protected class FileInfoReader
        {
            protected enum Key
            {
                FileName, FileVersion, FileRevision, EDSVersion, Description, CreationTime, CreationDate, CreatedBy, ModificationTime,
                ModificationDate, ModifiedBy, Count
            }

			private Command.ICommandProcessor cp;
            /// <summary>
            /// ReadKeys fills these entries in place and Read looks them up by (int)Key, so their
            /// order must match the Key enum.
            /// </summary>
            protected KeyValue[] keyValues = new KeyValue[]{new KeyValue("FileName", string.Empty), ///0
															new KeyValue("FileVersion", "0"), ///1
															new KeyValue("FileRevision", "0"), ///2
															new KeyValue("EDSVersion", "3.0", KeyValue.Need.Optional), ///3
															new KeyValue("Description", string.Empty), ///4
															new KeyValue("CreationTime", "00:00AM"), ///5
															new KeyValue("CreationDate", "01-01-2000"), ///6
															new KeyValue("CreatedBy", string.Empty), ///7
															new KeyValue("ModificationTime", "00:00AM"), ///8
															new KeyValue("ModificationDate", "01-01-2000"), ///9
															new KeyValue("ModifiedBy", string.Empty)}; ///10

            private LineReader lr = null;
            public FileInfoReader(Command.ICommandProcessor cp, LineReader lr)
            {
                this.cp = cp;
                this.lr = lr;
                CheckStart();
            }

            protected virtual FileInfo CreateFileInfo() => new FileInfo(cp);

            /// <summary>
            /// Takes lr.Comment before ReadKeys, because the next ReadLine call clears it; the
            /// heading's line number is kept for reporting missing keys.
            /// </summary>
            public virtual FileInfo Read()
            {
                CheckStart();
                FileInfo ret = CreateFileInfo();

                // The comment is the text of ';' lines and [Comments] sections collected just
                // before this section's heading.
                ret.Comment = lr.Comment;
                int line = lr.Line;
                EdsReader.ReadKeys(lr, keyValues, out KeyValue[] unknownKeyValues);

                ret.UnknownKeyValues = unknownKeyValues;
                ApplyDefaultValues(line, keyValues);

                ToValue keyValue = new ToValue(keyValues);
                // The patterns guide DateTime.Parse toward dates like 01-31-2000 and times like
                // 10:30AM.
                DateTimeFormatInfo format = new DateTimeFormatInfo();
                format.ShortDatePattern = "MM-dd-yyyy";
                format.ShortTimePattern = "hh:mmtt";

                ret.FileName = keyValues[(int)Key.FileName].ValueString;
                ret.FileVersion = keyValue.ToUInt16((int)Key.FileVersion);
                ret.FileRevision = keyValue.ToUInt16((int)Key.FileRevision);
                ret.EDSVersion = keyValues[(int)Key.EDSVersion].ValueString;
                ret.Description = keyValues[(int)Key.Description].ValueString;

                // The date is parsed first and the time of day from the separately parsed time
                // value is then added to it.
                try
                {
                    // A date that does not parse is reported and replaced by midnight on 1 January
                    // 2000; a valid time is still added afterwards.
                    ret.CreationTime = DateTime.Parse(keyValues[(int)Key.CreationDate].ValueString, format);
                }
                catch (Exception)
                {
                    Print(keyValues[(int)Key.CreationDate].Line, string.Format(RM.GetString("msg.invalidDateFormat"),
                        keyValues[(int)Key.CreationDate].KeyName, keyValues[(int)Key.CreationDate].ValueString));
                    ret.CreationTime = new DateTime(2000, 1, 1, 0, 0, 0);
                }

                // Only the hour, minute and second of the parsed time are used; a bad time is
                // reported and leaves the date at midnight.
                try
                {
                    DateTime time = DateTime.Parse(keyValues[(int)Key.CreationTime].ValueString, format);
                    ret.CreationTime += new TimeSpan(time.Hour, time.Minute, time.Second);
                }
                catch (Exception)
                {
                    Print(keyValues[(int)Key.CreationTime].Line, string.Format(RM.GetString("msg.invalidTimeFormat"),
                        keyValues[(int)Key.CreationTime].KeyName, keyValues[(int)Key.CreationTime].ValueString));
                }

                ret.CreatedBy = keyValues[(int)Key.CreatedBy].ValueString;

                // The modification timestamp is built the same way, from ModificationDate plus the
                // time of day from ModificationTime.
                try
                {
                    ret.ModificationTime = DateTime.Parse(keyValues[(int)Key.ModificationDate].ValueString, format);
                }
                catch (Exception)
                {
                    Print(keyValues[(int)Key.ModificationDate].Line, string.Format(RM.GetString("msg.invalidDateFormat"),
                        keyValues[(int)Key.ModificationDate].KeyName, keyValues[(int)Key.ModificationDate].ValueString));
                    ret.ModificationTime = new DateTime(2000, 1, 1, 0, 0, 0);
                }

                try
                {
                    DateTime time = DateTime.Parse(keyValues[(int)Key.ModificationTime].ValueString, format);
                    ret.ModificationTime += new TimeSpan(time.Hour, time.Minute, time.Second);
                }
                catch (Exception)
                {
                    Print(keyValues[(int)Key.ModificationTime].Line, string.Format(RM.GetString("msg.invalidTimeFormat"),
                        keyValues[(int)Key.ModificationTime].KeyName, keyValues[(int)Key.ModificationTime].ValueString));
                }
                ret.ModifiedBy = keyValues[(int)Key.ModifiedBy].ValueString;

                return ret;
            }

            private void CheckStart()
            {
            }
        }

        /// <summary>
        /// Reads the DeviceInfo section; numbers go through ToValue, so "0x" prefixes and leading
        /// zeros select hex and octal.
        /// </summary>
        private class DeviceInfoReader
        {
            private enum Key
            {
                VendorName, VendorNumber, ProductName, ProductNumber, RevisionNumber, OrderCode,
                BaudRate_10, BaudRate_20, BaudRate_50, BaudRate_125, BaudRate_250, BaudRate_500,
                BaudRate_800, BaudRate_1000, SimpleBootUpMaster, SimpleBootUpSlave, Granularity,
                DynamicChannelsSupported, GroupMessaging, NrOfRXPDO, NrOfTXPDO, LSS_Supported,

                Count
            }

            /// <summary>
            /// Looked up by (int)Key, so this order must match the Key enum; each baud rate and
            /// feature flag defaults to "0".
            /// </summary>
            private KeyValue[] keyValues = new KeyValue[]{new KeyValue("VendorName", string.Empty), ///0
															new KeyValue("VendorNumber", "0"), ///1
															new KeyValue("ProductName", string.Empty), ///2
															new KeyValue("ProductNumber", "0"), ///3
															new KeyValue("RevisionNumber", "0"), ///4
															new KeyValue("OrderCode", "0"), ///5
															new KeyValue("BaudRate_10", "0"), ///6
															new KeyValue("BaudRate_20", "0"), ///7
															new KeyValue("BaudRate_50", "0"), ///8
															new KeyValue("BaudRate_125", "0"), ///9
															new KeyValue("BaudRate_250", "0"), ///10
															new KeyValue("BaudRate_500", "0"), ///11
															new KeyValue("BaudRate_800", "0"), ///12
															new KeyValue("BaudRate_1000", "0"), ///13
															new KeyValue("SimpleBootUpMaster", "0"), ///14
															new KeyValue("SimpleBootUpSlave", "0"), ///15
															new KeyValue("Granularity", "0"), ///16
															new KeyValue("DynamicChannelsSupported", "0"), ///17
															new KeyValue("GroupMessaging", "0"), ///18
															new KeyValue("NrOfRXPDO", "0"), ///19
															new KeyValue("NrOfTXPDO", "0"), ///20
															new KeyValue("LSS_Supported", "0")} ///21
            ;

            private Command.ICommandProcessor cp = null;
            private LineReader lr = null;
            public DeviceInfoReader(Command.ICommandProcessor cp, LineReader lr)
            {
                this.cp = cp;
                this.lr = lr;
                CheckStart();
            }

            /// <summary>
            /// Uses the same order of steps as FileInfoReader.Read: comment, keys, defaults,
            /// conversion.
            /// </summary>
            public DeviceInfo Read()
            {
                CheckStart();
                DeviceInfo ret = new DeviceInfo(cp);

                ret.Comment = lr.Comment;
                int line = lr.Line;
                EdsReader.ReadKeys(lr, keyValues, out KeyValue[] unknownKeyValues);

                ret.UnknownKeyValues = unknownKeyValues;
                ApplyDefaultValues(line, keyValues);

                ToValue keyValue = new ToValue(keyValues);

                ret.VendorName = keyValues[(int)Key.VendorName].ValueString;
                ret.VendorNumber = keyValue.ToUInt32((int)Key.VendorNumber);
                ret.ProductName = keyValues[(int)Key.ProductName].ValueString;
                ret.ProductNumber = keyValue.ToUInt32((int)Key.ProductNumber);
                ret.RevisionNumber = keyValue.ToUInt32((int)Key.RevisionNumber);
                ret.OrderCode = keyValues[(int)Key.OrderCode].ValueString;

                // Each BaudRate_ key switches one supported rate on or off; for example,
                // BaudRate_250=1 enables k250.
                ret.SetBaudRate(DeviceInfo.BaudRate.k10, keyValue.ToBool((int)Key.BaudRate_10));
                ret.SetBaudRate(DeviceInfo.BaudRate.k20, keyValue.ToBool((int)Key.BaudRate_20));
                ret.SetBaudRate(DeviceInfo.BaudRate.k50, keyValue.ToBool((int)Key.BaudRate_50));
                ret.SetBaudRate(DeviceInfo.BaudRate.k125, keyValue.ToBool((int)Key.BaudRate_125));
                ret.SetBaudRate(DeviceInfo.BaudRate.k250, keyValue.ToBool((int)Key.BaudRate_250));
                ret.SetBaudRate(DeviceInfo.BaudRate.k500, keyValue.ToBool((int)Key.BaudRate_500));
                ret.SetBaudRate(DeviceInfo.BaudRate.k800, keyValue.ToBool((int)Key.BaudRate_800));
                ret.SetBaudRate(DeviceInfo.BaudRate.k1000, keyValue.ToBool((int)Key.BaudRate_1000));

                ret.SimpleBootUpMaster = keyValue.ToBool((int)Key.SimpleBootUpMaster);
                ret.SimpleBootUpSlave = keyValue.ToBool((int)Key.SimpleBootUpSlave);
                ret.Granularity = keyValue.ToUInt16((int)Key.Granularity);
                ret.DynamicChannelsSupported = keyValue.ToUInt32((int)Key.DynamicChannelsSupported);
                ret.GroupMessaging = keyValue.ToBool((int)Key.GroupMessaging);
                ret.NrOfRXPDO = keyValue.ToUInt16((int)Key.NrOfRXPDO);
                ret.NrOfTXPDO = keyValue.ToUInt16((int)Key.NrOfTXPDO);
                ret.LSS_Supported = keyValue.ToBool((int)Key.LSS_Supported);

                return ret;
            }

            private void CheckStart()
            {
            }
        }

        /// <summary>
        /// Keeps a section whose name is not recognised, storing its name and all of its keys as
        /// unknown key-value pairs.
        /// </summary>
        private class UnknownSectionReader
        {
            private LineReader lr = null;
            public UnknownSectionReader(LineReader lr)
            {
                this.lr = lr;
                CheckStart();
            }

            public UnknownSectionInfo Read()
            {
                CheckStart();
                UnknownSectionInfo ret = new UnknownSectionInfo();

                ret.Comment = lr.Comment;

                // The name is the text between the brackets of the trimmed heading; for example,
                // "[MyData]" gives "MyData".
                string curLine = lr.CurrentLine.Trim();
                ret.Name = curLine.Substring(1, curLine.Length - 2);

                // With no known keys, every key=value line of the section comes back as unknown.
                EdsReader.ReadKeys(lr, new KeyValue[]{}, out KeyValue[] keyValues);
                ret.SetUnknownKeyValues(keyValues);

                return ret;
            }

            private void CheckStart()
            {
            }
        }

        /// <summary>
        /// Reads one of the three object-list sections: a SupportedObjects count followed by
        /// numbered entries such as 1=0x1000, 2=0x1001.
        /// </summary>
        protected class ObjectSectionReader
        {
            private enum Key { SupportedObjects, Count }
			private Command.ICommandProcessor cp;
            /// <summary>
            /// This array belongs to the reader, and EdsReader creates a new reader for each
            /// section, so values do not carry over between sections.
            /// </summary>
            private KeyValue[] keyValues = new[]{new KeyValue("SupportedObjects", "0")};
            private LineReader lr = null;
            public ObjectSectionReader(Command.ICommandProcessor cp, LineReader lr)
            {
                this.cp = cp;
                this.lr = lr;
                CheckStart();
            }

            public ObjectSectionInfo Read()
            {
                CheckStart();
                // The heading is checked again to tell which of the three sections this is; any
                // other section falls back to Mandatory.
                EdsReader.IsSection(lr, out Section section);
                ObjectSectionInfo.Section type;
                switch (section)
                {
                    case Section.MandatoryObjects:
                        type = ObjectSectionInfo.Section.Mandatory;
                        break;
                    case Section.OptionalObjects:
                        type = ObjectSectionInfo.Section.Optional;
                        break;
                    case Section.ManufacturerObjects:
                        type = ObjectSectionInfo.Section.Manufacturer;
                        break;
                    default:
                        type = ObjectSectionInfo.Section.Mandatory;
                        break;
                }

                ObjectSectionInfo ret = new ObjectSectionInfo(type) { Comment = lr.Comment };
                int line = lr.Line;
                // The numbered entries are not known keys, so they all come back in
                // keyValuesObjects for the checks below.
                EdsReader.ReadKeys(lr, keyValues, out KeyValue[] keyValuesObjects);
                ApplyDefaultValues(line, keyValues);
                ToValue keyValue = new ToValue(keyValues);
                KeyValue[] rightKeyValues;
                var unknownKeyValues = new ArrayList();
                var rightKeyValuesArray = new ArrayList();

                // Each entry's key must be the decimal number of its position, counting from 1.
                for (int i = 0; i < keyValuesObjects.Length; ++i)
                {
                    try
                    {
                        // A key that isn't a decimal number, or is above 65535, throws here; the
                        // entry is reported and left out of the declarations.
                        uint index = Convert.ToUInt16(keyValuesObjects[i].KeyName);
                        // A wrong number is reported and replaced; for example, entries 1, 2, 4
                        // give "4" at position 3, which is renamed "3".
                        if (index != (i + 1))
                        {
                            Print(keyValuesObjects[i].Line, string.Format(RM.GetString("msg.wrongObjectNr"), Convert.ToString(i + 1), keyValuesObjects[i].KeyName));
                            keyValuesObjects[i].KeyName = Convert.ToString(i + 1);
                        }

                        rightKeyValuesArray.Add(keyValuesObjects[i]);
                    }
                    catch (Exception)
                    {
                        Print(keyValuesObjects[i].Line, string.Format(RM.GetString("msg.invalidEntry"), keyValuesObjects[i].KeyName + "=" + keyValuesObjects[i].ValueString));
                        unknownKeyValues.Add(keyValuesObjects[i]);
                    }
                }

                keyValuesObjects = (KeyValue[])unknownKeyValues.ToArray(typeof(KeyValue));
                rightKeyValues = (KeyValue[])rightKeyValuesArray.ToArray(typeof(KeyValue));

                // The declared count is compared with the numbered entries that were kept; for
                // example, SupportedObjects=2 with three valid entries is reported as a mismatch.
                int numKeys = keyValue.ToUInt16(0);
                if (numKeys != rightKeyValues.Length)
                {
                    Print(keyValues[0].Line, string.Format(RM.GetString("msg.wrongObjects"), Convert.ToString(numKeys), Convert.ToString(rightKeyValues.Length)));
                    keyValues[0].ValueString = Convert.ToString(rightKeyValues.Length);
                }

                // Only the numbered entries become declarations, which MatchObjectDeclAndDef later
                // resolves to parsed objects.
                ret.SetObjectDeclarations(rightKeyValues);

                return ret;
            }

            private void CheckStart()
            {
            }
        }

        /// <summary>
        /// Reads the keys that objects and subindices share, and picks which keys are required,
        /// optional or not supported from the ObjectType value.
        /// </summary>
        private class ObjectInfoReaderHelper
        {
            /// <summary>
            /// Key gives the column within each keyValuesArray row and Rule gives the row.
            /// </summary>
            public enum Key { SubNumber, ParameterName, ObjectType, DataType, LowLimit, HighLimit, AccessType, DefaultValue, PDOMapping, ObjFlags, CompactSubObj, VarName, HeaderVarName, HeaderDataType, Count }
            public enum Rule { ALL_OPTIONAL, VAR, DEFSTRUCT, DEFSTRUCT_COMPSUB, DOMAIN, Count };

            /// <summary>
            /// Rows follow the Rule order and columns follow the Key order; row 0 marks everything
            /// Optional so the keys can be read before the object type is known, and the other rows
            /// give each type's defaults and needs.
            /// </summary>
            public KeyValue[][] keyValuesArray = new KeyValue[][]{
				new KeyValue[]{new KeyValue("SubNumber", string.Empty, KeyValue.Need.Optional), ///0
							   new KeyValue("ParameterName", string.Empty, KeyValue.Need.Optional), ///1
							   new KeyValue("ObjectType", string.Empty, KeyValue.Need.Optional), ///2
							   new KeyValue("DataType", string.Empty, KeyValue.Need.Optional), ///3
							   new KeyValue("LowLimit", string.Empty, KeyValue.Need.Optional), ///4
							   new KeyValue("HighLimit", string.Empty, KeyValue.Need.Optional), ///5
							   new KeyValue("AccessType", string.Empty, KeyValue.Need.Optional), ///6
							   new KeyValue("DefaultValue", string.Empty, KeyValue.Need.Optional), ///7
							   new KeyValue("PDOMapping", string.Empty, KeyValue.Need.Optional), ///8
							   new KeyValue("ObjFlags", string.Empty, KeyValue.Need.Optional), ///9
							   new KeyValue("CompactSubObj", "0", KeyValue.Need.Optional), ///10
							   new KeyValue("VarName", string.Empty, KeyValue.Need.Optional), ///11
							   new KeyValue("HeaderVarName", string.Empty, KeyValue.Need.Optional), ///12
							   new KeyValue("HeaderDataType", string.Empty, KeyValue.Need.Optional)}, ///13
	    new KeyValue[]{new KeyValue("SubNumber", string.Empty, KeyValue.Need.NotSupported), ///0
							   new KeyValue("ParameterName", string.Empty), ///1
							   new KeyValue("ObjectType", "0x7", KeyValue.Need.Optional), ///2
							   new KeyValue("DataType", string.Empty), ///3
							   new KeyValue("LowLimit", string.Empty, KeyValue.Need.Optional), ///4
							   new KeyValue("HighLimit", string.Empty, KeyValue.Need.Optional), ///5
							   new KeyValue("AccessType", "rw"), ///6
							   new KeyValue("DefaultValue", string.Empty, KeyValue.Need.Optional), ///7
							   new KeyValue("PDOMapping", "0", KeyValue.Need.Optional), ///8
							   new KeyValue("ObjFlags", "0", KeyValue.Need.Optional), ///9
							   new KeyValue("CompactSubObj", string.Empty, KeyValue.Need.NotSupported), ///10
							   new KeyValue("VarName", string.Empty, KeyValue.Need.Optional), ///11
							   new KeyValue("HeaderVarName", string.Empty, KeyValue.Need.Optional), ///12
							   new KeyValue("HeaderDataType", string.Empty, KeyValue.Need.Optional)}, ///13
	    new KeyValue[]{new KeyValue("SubNumber", string.Empty), ///0
							   new KeyValue("ParameterName", string.Empty), ///1
							   new KeyValue("ObjectType", string.Empty), ///2
							   new KeyValue("DataType", string.Empty, KeyValue.Need.Optional), ///3
							   new KeyValue("LowLimit", string.Empty, KeyValue.Need.Optional), ///4
							   new KeyValue("HighLimit", string.Empty, KeyValue.Need.Optional), ///5
							   new KeyValue("AccessType", "rw", KeyValue.Need.NotSupported), ///6
							   new KeyValue("DefaultValue", string.Empty, KeyValue.Need.NotSupported), ///7
							   new KeyValue("PDOMapping", string.Empty, KeyValue.Need.NotSupported), ///8
							   new KeyValue("ObjFlags", "0", KeyValue.Need.Optional), ///9
							   new KeyValue("CompactSubObj", "0", KeyValue.Need.Optional), ///10
							   new KeyValue("VarName", string.Empty, KeyValue.Need.Optional), ///11
							   new KeyValue("HeaderVarName", string.Empty, KeyValue.Need.Optional), ///12
							   new KeyValue("HeaderDataType", string.Empty, KeyValue.Need.Optional)}, ///13
	    new KeyValue[]{new KeyValue("SubNumber", "0", KeyValue.Need.Optional), ///0
							   new KeyValue("ParameterName", string.Empty), ///1
							   new KeyValue("ObjectType", string.Empty), ///2
							   new KeyValue("DataType", string.Empty), ///3
							   new KeyValue("LowLimit", string.Empty, KeyValue.Need.Optional), ///4
							   new KeyValue("HighLimit", string.Empty, KeyValue.Need.Optional), ///5
							   new KeyValue("AccessType", "rw"), ///6
							   new KeyValue("DefaultValue", string.Empty, KeyValue.Need.Optional), ///7
							   new KeyValue("PDOMapping", "0", KeyValue.Need.Optional), ///8
							   new KeyValue("ObjFlags", "0", KeyValue.Need.Optional), ///9
							   new KeyValue("CompactSubObj", string.Empty), ///10
							   new KeyValue("VarName", string.Empty, KeyValue.Need.Optional), ///11
							   new KeyValue("HeaderVarName", string.Empty, KeyValue.Need.Optional), ///12
							   new KeyValue("HeaderDataType", string.Empty, KeyValue.Need.Optional)}, ///13
	    new KeyValue[]{new KeyValue("SubNumber", string.Empty, KeyValue.Need.NotSupported), ///0
							   new KeyValue("ParameterName", string.Empty), ///1
							   new KeyValue("ObjectType", string.Empty), ///2
							   new KeyValue("DataType", "DOMAIN", KeyValue.Need.Optional), ///3
							   new KeyValue("LowLimit", string.Empty, KeyValue.Need.NotSupported), ///4
							   new KeyValue("HighLimit", string.Empty, KeyValue.Need.NotSupported), ///5
							   new KeyValue("AccessType", "rw", KeyValue.Need.Optional), ///6
							   new KeyValue("DefaultValue", string.Empty, KeyValue.Need.Optional), ///7
							   new KeyValue("PDOMapping", string.Empty, KeyValue.Need.NotSupported), ///8
							   new KeyValue("ObjFlags", "0", KeyValue.Need.Optional), ///9
							   new KeyValue("CompactSubObj", string.Empty, KeyValue.Need.NotSupported), ///10
							   new KeyValue("VarName", string.Empty, KeyValue.Need.Optional), ///11
							   new KeyValue("HeaderVarName", string.Empty, KeyValue.Need.Optional), ///12
							   new KeyValue("HeaderDataType", string.Empty, KeyValue.Need.Optional)}}; ///13


            LineReader lr = null;
            public ObjectInfoReaderHelper(LineReader lr)
            {
                this.lr = lr;
            }

            /// <summary>
            /// Returns row 0 filled with the values read, updated with the defaults and needs of
            /// the rule that fits the object type; each helper holds its own rows, so one helper is
            /// made per object or subindex.
            /// </summary>
            public void Read(out KeyValue[] keyValues, out KeyValue[] unknownKeyValues)
            {
                int line = lr.Line;
                // Row 0 is used directly as the output array, so its entries are changed in place
                // by the steps below.
                keyValues = keyValuesArray[0];
                EdsReader.ReadKeys(lr, keyValues, out unknownKeyValues);
                ToValue keyValue = new ToValue(keyValues);
                KeyValue[] rightKeyValues = null;

                // A missing ObjectType is treated as 0x7, so an object without that key is checked
                // under the VAR rule.
                int numType = 0x7;
                if (keyValues[(int)Key.ObjectType].ValueString != null)
                    numType = keyValue.ToUInt16((int)Key.ObjectType);
                // For example, ObjectType=0x8 with CompactSubObj=1 picks DEFSTRUCT_COMPSUB, where
                // SubNumber is optional with default "0", while ObjectType=0x8 without
                // CompactSubObj picks DEFSTRUCT.
                if (numType == 0x5 || numType == 0x7)
                    rightKeyValues = keyValuesArray[(int)Rule.VAR];
                else if (numType == 0x6 || numType == 0x8 || numType == 0x9)
                    if (keyValues[(int)Key.CompactSubObj].ValueString != null && keyValue.ToUInt8((int)Key.CompactSubObj) != 0)
                        rightKeyValues = keyValuesArray[(int)Rule.DEFSTRUCT_COMPSUB];
                    else
                        rightKeyValues = keyValuesArray[(int)Rule.DEFSTRUCT];
                else if (numType == 0x2)
                    rightKeyValues = keyValuesArray[(int)Rule.DOMAIN];
                else
                {
                    // An unlisted type is reported and the value is rewritten to "0x7", so the
                    // later ToObjectType call gives VAR without a second message.
                    Print(lr.Line, string.Format(RM.GetString("msg.wrongObjectType"), Convert.ToString(numType, 16)));
                    keyValues[(int)Key.ObjectType].ValueString = "0x7";
                    rightKeyValues = keyValuesArray[(int)Rule.VAR];
                }

                // Copies only the chosen rule's defaults and needs into the entries that hold the
                // read values; both rows have the same number of entries, in the same key order.
                for (int i = 0; i < keyValues.Length; ++i)
                {
                    keyValues[i].DefaultValue = rightKeyValues[i].DefaultValue;
                    keyValues[i].Needed = rightKeyValues[i].Needed;
                }

                // Missing keys are reported at the heading's line, and keys that the chosen rule
                // marks as not supported are reported at their own lines.
                ApplyDefaultValues(line, keyValues);
            }

            /// <summary>
            /// Shared by ObjectInfoReader and SubindexInfoReader, since both results are treated as
            /// ObjectInfoBase; keyValues must already have defaults applied.
            /// </summary>
            public static void InitObjectBaseInfo(ObjectInfoBase objectInfo, KeyValue[] keyValues)
            {
                ToValue keyValue = new ToValue(keyValues);

                objectInfo.ParameterName = keyValues[(int)Key.ParameterName].ValueString;
                objectInfo.ObjectType = keyValue.ToObjectType((int)Key.ObjectType);
                objectInfo.DataType = keyValue.ToUInt16((int)Key.DataType);
                objectInfo.LowLimit = keyValues[(int)Key.LowLimit].ValueString;
                objectInfo.HighLimit = keyValues[(int)Key.HighLimit].ValueString;
                objectInfo.AccessType = keyValue.ToAccess((int)Key.AccessType);
                objectInfo.DefaultValue = keyValues[(int)Key.DefaultValue].ValueString;
                objectInfo.PDOMapping = keyValue.ToBool((int)Key.PDOMapping);
                objectInfo.ObjFlags = keyValue.ToUInt32((int)Key.ObjFlags);
                objectInfo.HeaderVarName = keyValues[(int)Key.HeaderVarName].ValueString;
                objectInfo.HeaderDataType = keyValues[(int)Key.HeaderDataType].ValueString;
                objectInfo.VarName = keyValues[(int)Key.VarName].ValueString;
            }
        }

        /// <summary>
        /// Reads one object heading with its keys, then every subindex section that directly
        /// follows it.
        /// </summary>
        internal class ObjectInfoReader
        {
            private LineReader lr = null;
			private Command.ICommandProcessor cp;
            public ObjectInfoReader(Command.ICommandProcessor cp, LineReader lr)
            {
                this.cp = cp;
                this.lr = lr;
                CheckStart();
            }

            protected virtual ObjectInfo CreateObjectInfo(Command.ICommandProcessor cp, ushort objectID)
            {
                return new ObjectInfo(cp, objectID);
            }

            protected virtual SubindexInfoReader CreateSubindexInfoReader(Command.ICommandProcessor cp, LineReader lr)
            {
                return new SubindexInfoReader(cp, lr);
            }

            /// <summary>
            /// Expects CurrentLine on an object heading, as checked by Read before this is called.
            /// </summary>
            public virtual ObjectInfo Read()
            {
                CheckStart();

                // The index is taken again from the heading under lr, so the object gets the index
                // written in its heading.
                IsObject(lr, out ushort index);
                ObjectInfo ret = CreateObjectInfo(cp, index);
                ret.Comment = lr.Comment;
                ret.Line = lr.Line;
                ObjectInfoReaderHelper helper = new ObjectInfoReaderHelper(lr);
                helper.Read(out KeyValue[] keyValues, out KeyValue[] unknownKeyValues);
                ret.UnknownKeyValues = unknownKeyValues;
                ObjectInfoReaderHelper.InitObjectBaseInfo(ret, keyValues);
                ToValue keyValue = new ToValue(keyValues);
                ret.CompactSubObj = keyValue.ToUInt8((int)ObjectInfoReaderHelper.Key.CompactSubObj);
                // SubNumber is the count of subindex sections expected; an empty value gives 0.
                ushort numSubindices = keyValue.ToUInt16((int)ObjectInfoReaderHelper.Key.SubNumber);
                // A compact object should not list subindices, so when CompactSubObj and SubNumber
                // are both non-zero this is reported and 0 subindices are expected.
                if ((ret.CompactSubObj != 0) && (numSubindices > 0))
                {
                    Print(lr.Line, RM.GetString("msg.compSubObjAndSubNumber"));
                    numSubindices = 0;
                }

                // Subindex sections must follow their object directly; the loop stops at the first
                // heading of another kind or at the end of the file.
                while (lr.CurrentLine != null && IsSubindex(lr, out ushort readedIndex, out byte subindex))
                {
                    // A subindex naming another index is reported but still added to this object.
                    if (readedIndex != index)
                        Print(lr.Line, string.Format(RM.GetString("msg.theSubindexListForObjectContainsObjectID"),
                            Convert.ToString(index, 16), Convert.ToString(readedIndex, 16)));
                    SubindexInfo subindexInfo = CreateSubindexInfoReader(cp, lr).Read();
                    ret.Items.Add(subindexInfo);
                }

                // For example, SubNumber=3 with two subindex sections is reported as expecting 3
                // and finding 2.
                if (ret.Items.Count != numSubindices)
                {
                    // Falls back to the object's heading line when the SubNumber entry's Line is
                    // -1.
                    int lineKeyValues = keyValues[(int)ObjectInfoReaderHelper.Key.SubNumber].Line;
                    Print((lineKeyValues != -1 ? lineKeyValues : ret.Line), string.Format(RM.GetString("msg.wrongSubindexEntrys"), Convert.ToString(numSubindices), Convert.ToString(ret.Items.Count)));
                }

                return ret;
            }

            private void CheckStart()
            {
            }

            /// <summary>
            /// Reads one [NNNNsubM] section into a SubindexInfo, leaving lr on the line after its
            /// keys.
            /// </summary>
            public class SubindexInfoReader
            {
                private LineReader lr = null;
				private Command.ICommandProcessor cp;
                public SubindexInfoReader(Command.ICommandProcessor cp, LineReader lr)
                {
                    this.cp = cp;
                    this.lr = lr;
                    CheckStart();
                }

                protected virtual SubindexInfo CreateSubindexInfo(Command.ICommandProcessor cp, byte subindex)
                {
                    return new SubindexInfo(cp, subindex);
                }

                public virtual SubindexInfo Read()
                {
                    CheckStart();

                    // The subindex number comes from the heading; the heading's index is checked
                    // by the caller.
                    EdsReader.IsSubindex(lr, out ushort index, out byte subindex);
                    SubindexInfo ret = CreateSubindexInfo(cp, subindex);
                    ret.Comment = lr.Comment;
                    ret.Line = lr.Line;
                    ObjectInfoReaderHelper helper = new ObjectInfoReaderHelper(lr);
                    helper.Read(out KeyValue[] keyValues, out KeyValue[] unknownKeyValues);
                    ret.UnknownKeyValues = unknownKeyValues;
                    ObjectInfoReaderHelper.InitObjectBaseInfo(ret, keyValues);
                    return ret;
                }

                private void CheckStart()
                {
                }
            }
        }

        /// <summary>
        /// Reads the DummyUsage section, whose seven keys switch dummy entries for seven basic data
        /// types on or off.
        /// </summary>
        private class DummyUsageReader
        {
            private enum Key
            {
                Dummy0001, Dummy0002, Dummy0003, Dummy0004, Dummy0005, Dummy0006, Dummy0007, Count
            }

            private Command.ICommandProcessor cp;
            private KeyValue[] keyValues = new KeyValue[]{new KeyValue("Dummy0001", "0", KeyValue.Need.Optional), ///0
															new KeyValue("Dummy0002", "0", KeyValue.Need.Optional), ///1
															new KeyValue("Dummy0003", "0", KeyValue.Need.Optional), ///2
															new KeyValue("Dummy0004", "0", KeyValue.Need.Optional), ///3
															new KeyValue("Dummy0005", "0", KeyValue.Need.Optional), ///4
															new KeyValue("Dummy0006", "0", KeyValue.Need.Optional), ///5
															new KeyValue("Dummy0007", "0", KeyValue.Need.Optional)} ///6
            ;

            private LineReader lr = null;
            public DummyUsageReader(Command.ICommandProcessor cp, LineReader lr)
            {
                this.cp = cp;
                this.lr = lr;
                CheckStart();
            }

            public DummyUsageInfo Read()
            {
                CheckStart();
                DummyUsageInfo ret = new DummyUsageInfo(cp);
                ret.Comment = lr.Comment;
                int line = lr.Line;
                EdsReader.ReadKeys(lr, keyValues, out KeyValue[] unknownKeyValues);
                ret.UnknownKeyValues = unknownKeyValues;
                ApplyDefaultValues(line, keyValues);
                ToValue keyValue = new ToValue(keyValues);

                // Dummy0001 to Dummy0007 map in order to Boolean, Integer8, Integer16, Integer32,
                // Unsigned8, Unsigned16 and Unsigned32.
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Boolean, keyValue.ToBool((int)Key.Dummy0001));
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Integer8, keyValue.ToBool((int)Key.Dummy0002));
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Integer16, keyValue.ToBool((int)Key.Dummy0003));
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Integer32, keyValue.ToBool((int)Key.Dummy0004));
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Unsigned8, keyValue.ToBool((int)Key.Dummy0005));
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Unsigned16, keyValue.ToBool((int)Key.Dummy0006));
                ret.SetDummyUsage(DummyUsageInfo.Dummy.Unsigned32, keyValue.ToBool((int)Key.Dummy0007));

                return ret;
            }

            private void CheckStart()
            {
            }
        }

        /// <summary>
        /// Converts entries of a KeyValue array by position, falling back to each entry's
        /// DefaultValue when the read value does not convert.
        /// </summary>
        protected class ToValue
        {
            /// <summary>
            /// Holds the array passed in rather than a copy, so changes made to its entries later
            /// are seen by conversions.
            /// </summary>
            private KeyValue[] keyValues;
            public ToValue(KeyValue[] keyValues)
            {
                this.keyValues = keyValues;
            }

            /// <summary>
            /// Reads ValueString.Length, so the entry must have had its defaults applied, or been
            /// checked for null, as ObjectInfoReaderHelper.Read does.
            /// </summary>
            public bool ToBool(int index)
            {
                if (keyValues[index].ValueString.Length > 0)
                {
                    try
                    {
                        // ToUInt32 reports its own parse failures; 0 gives false and 1 gives true,
                        // in any base that Base picks, so "0x1" is also true.
                        uint num = ToUInt32(index);
                        if (num == 0)
                            return false;
                        if (num == 1)
                            return true;
                        return Convert.ToBoolean(keyValues[index].ValueString);
                    }
                    catch (Exception)
                    {
                        Print(keyValues[index].Line, string.Format(RM.GetString("msg.invalidValueInKey"), keyValues[index].ValueString, keyValues[index].KeyName));
                    }
                }
                // The default is tried with Convert.ToBoolean and gives false if it doesn't
                // convert; no message is printed at this step.
                if (keyValues[index].DefaultValue.Length > 0)
                {
                    try
                    {
                        return Convert.ToBoolean(keyValues[index].DefaultValue);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                return false;
            }

            /// <summary>
            /// A bad value is reported and the default is tried; a bad or empty default gives 0
            /// with no message, and values above 255 also count as bad.
            /// </summary>
            public byte ToUInt8(int index)
            {
                if (keyValues[index].ValueString.Length > 0)
                {
                    try
                    {
                        return Convert.ToByte(keyValues[index].ValueString, Base(keyValues[index].ValueString));
                    }
                    catch (Exception)
                    {
                        Print(keyValues[index].Line, string.Format(RM.GetString("msg.invalidValueInKey"), keyValues[index].ValueString, keyValues[index].KeyName));
                    }
                }
                if (keyValues[index].DefaultValue.Length > 0)
                {
                    try
                    {
                        return Convert.ToByte(keyValues[index].DefaultValue, Base(keyValues[index].DefaultValue));
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Same steps as ToUInt8 with a 16-bit range; for example, "0x1A" gives 26 and "070"
            /// gives 56.
            /// </summary>
            public ushort ToUInt16(int index)
            {
                if (keyValues[index].ValueString.Length > 0)
                {
                    try
                    {
                        return Convert.ToUInt16(keyValues[index].ValueString, Base(keyValues[index].ValueString));
                    }
                    catch (Exception)
                    {
                        Print(keyValues[index].Line, string.Format(RM.GetString("msg.invalidValueInKey"), keyValues[index].ValueString, keyValues[index].KeyName));
                    }
                }
                if (keyValues[index].DefaultValue.Length > 0)
                {
                    try
                    {
                        return Convert.ToUInt16(keyValues[index].DefaultValue, Base(keyValues[index].DefaultValue));
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Same steps as ToUInt8 with a 32-bit range.
            /// </summary>
            public uint ToUInt32(int index)
            {
                if (keyValues[index].ValueString.Length > 0)
                {
                    try
                    {
                        return Convert.ToUInt32(keyValues[index].ValueString, Base(keyValues[index].ValueString));
                    }
                    catch (Exception)
                    {
                        Print(keyValues[index].Line, string.Format(RM.GetString("msg.invalidValueInKey"), keyValues[index].ValueString, keyValues[index].KeyName));
                    }
                }
                if (keyValues[index].DefaultValue.Length > 0)
                {
                    try
                    {
                        return Convert.ToUInt32(keyValues[index].DefaultValue, Base(keyValues[index].DefaultValue));
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Compares in lower case, so "RO" and "ro" both give RO; any other text, including an
            /// empty value, is reported and gives RW.
            /// </summary>
            public ObjectInfoBase.Access ToAccess(int index)
            {
                switch (keyValues[index].ValueString.ToLower())
                {
                    case "ro": return ObjectInfoBase.Access.RO;
                    case "wo": return ObjectInfoBase.Access.WO;
                    case "rw": return ObjectInfoBase.Access.RW;
                    case "rwr": return ObjectInfoBase.Access.RWR;
                    case "rww": return ObjectInfoBase.Access.RWW;
                    case "const": return ObjectInfoBase.Access.CONST;
                }
                Print(keyValues[index].Line, string.Format(RM.GetString("msg.invalidAccessType"), keyValues[index].ValueString));
                return ObjectInfoBase.Access.RW;
            }

            /// <summary>
            /// The value is parsed through ToUInt16, so "0x9" and "9" both give RECORD; an unlisted
            /// number is reported and gives VAR.
            /// </summary>
            public ObjectInfoBase.Type ToObjectType(int index)
            {
                var num = ToUInt16(index);
                switch (num)
                {
                    case 0x0: return ObjectInfoBase.Type.NULL;
                    case 0x2: return ObjectInfoBase.Type.DOMAIN;
                    case 0x5: return ObjectInfoBase.Type.DEFTYPE;
                    case 0x6: return ObjectInfoBase.Type.DEFSTRUCT;
                    case 0x7: return ObjectInfoBase.Type.VAR;
                    case 0x8: return ObjectInfoBase.Type.ARRAY;
                    case 0x9: return ObjectInfoBase.Type.RECORD;
                }
                Print(keyValues[index].Line, string.Format(RM.GetString("msg.invalidObjectType"), keyValues[index].ValueString));
                return ObjectInfoBase.Type.VAR;
            }

            /// <summary>
            /// Chooses the base from the prefix: "0x10" is read as hex 16, "010" as octal 8 and
            /// "10" as decimal 10; a lone "0" gives base 8, which still reads as 0.
            /// </summary>
            private int Base(string number)
            {
                if (number.StartsWith("0x") || number.StartsWith("0X")) return 16;
                else if (number.StartsWith("0")) return 8;
                else return 10;
            }
        }

        /// <summary>
        /// Holds the file's lines in memory and hands them out one at a time, skipping blank lines
        /// and collecting comments on the way.
        /// </summary>
        public class LineReader : IDisposable
        {
            public string CurrentLine => currentLine;

            /// <summary>
            /// Null before the first ReadLine and after the last line has been consumed.
            /// </summary>
            private string currentLine = null;

            public int Line => line;

            /// <summary>
            /// Cleared at the start of each ReadLine, so readers copy it before moving on.
            /// </summary>
            public string Comment = string.Empty;
            private int line = 0;
            /// <summary>
            /// Lines not yet handed out; ReadLine removes them from the front.
            /// </summary>
            private List<string> lines = new List<string>();

            /// <summary>
            /// Reads and closes the file at once, then rewrites the list of lines so that comments
            /// come before the heading they describe.
            /// </summary>
            public LineReader(string fileName)
            {
                using (var streamReader = new StreamReader(fileName, EdsReader.GetEDSEncoding()))
                {
                    while (!streamReader.EndOfStream)
                    {
                        string readLine = streamReader.ReadLine();
                        lines.Add(readLine);
                    }
                }
       
                // put multiline comments into a single-line comment
                var lastLine = string.Empty;
                // On each merge the previous entry is removed and i steps back, so lastLine always
                // holds the combined entry that is growing.
                for (var i = 0; i < lines.Count; i++)
                {
                    if (lines[i].StartsWith(";"))
                    {
                        if (!String.IsNullOrEmpty(lastLine))
                        {
                            // Only the first line keeps its ';'; for example, ";a" then ";b"
                            // become one entry ";a\nb", and ReadLine later strips the leading ';'.
                            lines[i] = lastLine + "\n" + lines[i].Substring(1);
                            lines.RemoveAt(i-1);
                            i--;
                        }
                            
                        lastLine = lines[i];
                    }
                    else
                    {
                        lastLine = string.Empty;
                    }
                }
        
                // ggf comments umordnen
                var objIdx = 0;
                // objIdx tracks the most recent heading line, which is where a moved comment is
                // inserted.
                for (var i = 0; i < lines.Count; i++)
                {
                    // A line counts as a heading when it starts with '[' and contains ']'
                    // anywhere.
                    if (lines[i].StartsWith("[") && lines[i].Contains(']'))
                    {
                        objIdx = i;
                    }
        
                    if (lines[i].StartsWith(";"))
                    {
                        // Comments in the first two lines are never moved.
                        if (i > 1)
                        {
                            // Only a comment that directly follows a non-empty line, such as a key
                            // line, is a candidate for moving.
                            if (!String.IsNullOrEmpty(lines[i - 1]))
                            {
                                // A comment at the end of the file, or followed by an empty line,
                                // is moved to just before the current heading; for example,
                                // heading at 10, key at 11, ";note" at 12 and a blank at 13 puts
                                // ";note" at 10, so it becomes that section's Comment.
                                if (i + 1 == lines.Count || string.IsNullOrEmpty(lines[i + 1]))
                                {
                                    // fließtext array
                                    string tmp = lines[i];
                                    lines.RemoveAt(i);
                                    lines.Insert(objIdx, tmp);
                                }
                                else
                                {
                                    // A comment followed by more content is moved only when the
                                    // application setting asks for it; otherwise it stays and
                                    // attaches to the line that follows it.
                                    if (ApplicationSettings.Settings.Instance.PostfixEdsComments)
                                    {
                                        // kommentarbezogen
                                        string tmp = lines[i];
                                        lines.RemoveAt(i);
                                        lines.Insert(objIdx, tmp);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The constructor has already closed the file, so neither the finalizer nor Dispose
            /// has a handle to release.
            /// </summary>
            ~LineReader() { Dispose(); }

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Moves to the next line that is not empty, not a ';' comment and not part of a
            /// [Comments] section, and returns whether such a line exists.
            /// </summary>
            public bool ReadLine()
            {
                string cont = string.Empty;
                // The comment gathered while skipping lines belongs to the line this call returns,
                // typically a section heading.
                Comment = string.Empty;
                if (lines.Any())
                {
                    currentLine = lines.FirstOrDefault();
                    lines.RemoveAt(0);
                }
                else
                {
                    currentLine = null;
                }

                // Each pass either skips a blank line, adds a ';' line to Comment, consumes a
                // [Comments] section, or stops on a line the callers must handle.
                while (currentLine != null)
                {
                    // Blank lines only advance the line counter.
                    if (IsEmpty())
                    {
                        line++;
                        if (lines.Any())
                        {
                            currentLine = lines.FirstOrDefault();
                            lines.RemoveAt(0);
                        }
                        else
                        {
                            currentLine = null;
                        }

                    }
                    else if (currentLine.StartsWith(";"))
                    {
                        // Everything after the ';' is kept, including any "\n" from lines merged
                        // in the constructor.
                        try
                        {
                            cont += currentLine.Substring(1);
                        }
                        catch (Exception)
                        {
                            cont = string.Empty;
                        }
                        if (cont.Length > 0)
                        {
                            if (Comment.Length > 0)
                                Comment += "\n";
                            Comment += cont;
                        }
                        cont = string.Empty;
                        line++;

                        if (lines.Any())
                        {
                            currentLine = lines.FirstOrDefault();
                            lines.RemoveAt(0);
                        }
                        else
                        {
                            currentLine = null;
                        }

                    }
                    else if (IsComment(this, out cont))
                    {    ///Comment ist optional und steht normalerwesie am Ende jedes Bereichs obwohl auch davor/irgendwo moeglich
                         ///Prinzip dieses LineReader ist aber nur bestimmte Typen zu lesen und den Rest zu ignorieren
                         ///mit Minimum an Verarbeitung im Bereichsleser. Der cur wird dann also automatisch auf den
                         ///Folgebereich gestellt                                                                    
                        if (cont.Length > 0)
                        {
                            // Text from a [Comments] section is added after earlier comment text,
                            // separated by a newline.
                            if (Comment.Length > 0) Comment += "\n";
                            Comment += cont;
                        }
                        cont = string.Empty;
                    }
                    else
                        break;
                }
                // Counts the line being returned; this also runs when the end of the file is
                // reached.
                line++;
                return currentLine != null;
            }

            private bool IsEmpty()
            {
                return currentLine.Trim().Length == 0;
            }

            /// <summary>
            /// Returns true when the current line is a [Comments] heading and consumes that
            /// section, returning the text of its Line entries in comment.
            /// </summary>
            private static bool IsComment(LineReader lr, out string comment)
            {
                comment = string.Empty;
                bool ret = false;
                if (EdsReader.IsSection(lr, out Section section) && (section == Section.Comments))
                {
                    ret = true;
                    int line = lr.Line;
                    // ReadKeys moves lr past the section's keys, so when this returns, the current
                    // line is the one after them and ReadLine's loop checks it next.
                    EdsReader.ReadKeys(lr, new KeyValue[] { }, out KeyValue[] keyValue);
                    if (keyValue.Length < 1)
                    {
                        EdsReader.Print(line, "[Comments] without content found");
                        return true;
                    }
                    // The first key must be exactly "Lines"; if it isn't, the section is still
                    // consumed but yields no text.
                    if (keyValue[0].KeyName != "Lines")
                    {
                        EdsReader.Print(keyValue[0].Line, RM.GetString("msg.linesExpected"));
                        return true;
                    }

                    // Values are joined with newlines in file order; for example, Line1=abc and
                    // Line2=def give "abc\ndef", and a key not starting with "Line" is reported
                    // but its value is still used.
                    for (int i = 1; i < keyValue.Length; ++i)
                    {
                        if (!keyValue[i].KeyName.StartsWith("Line"))
                            EdsReader.Print(keyValue[i].Line, string.Format(RM.GetString("msg.lineExpected"), Convert.ToString(i)));
                        if (comment.Length > 0) comment = comment + "\n";
                        comment += keyValue[i].ValueString;
                    }
                }
                return ret;
            }
        }
    }
}
