/*
 * Holds the file-level data of a device description in its own Ast nodes and writes them out in
 * Save: a description, creation and modification stamps, a revision and an optional home page.
 * InitNow stamps all four date and time nodes from one clock reading. Unlike the device section,
 * no event is raised when a value changes. Keys added through AddUnknownKey are written after the
 * known ones.
 */
using System;
using antlr.collections;
using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
    /// <summary>
    /// The [File] section: description, creation and modification date and time, revision and
    /// home page. Dates are written mm-dd-yyyy and times hh:mm:ss, both without quotes.
    /// </summary>
    public class FileSection : AstHandle, IHaveUnknownKeys
    {
        /// <summary>
        /// A DATE value, kept as its text (mm-dd-yyyy).
        /// </summary>
        internal class Date : AstString
        {
            /// <summary>
            /// Passing true to the AstString base is what makes the value go out bare. Revision is
            /// built the same way, while DescText uses the default constructor and is quoted.
            /// </summary>
            public Date() : base(true)
            {
            }

            public Date(AST value) : base(value, true)
            {
            }

            public Date(DateTime date) : base(true)
            {
                // Sets the stored text directly rather than through SetProp. The format gives a
                // two-digit month and day and a four-digit year, separated by hyphens.
                astValue = date.ToString("MM-dd-yyyy");
            }
        }

        /// <summary>
        /// A TIME value, kept as its text (hh:mm:ss).
        /// </summary>
        internal class Time : AstString
        {
            public Time() : base(true)
            {
            }

            public Time(AST value) : base(value, true)
            {
            }

            public Time(DateTime time) : base(true)
            {
                // HH gives a two-digit hour on the 24-hour clock, so no AM/PM marker is ever
                // written.
                astValue = time.ToString("HH:mm:ss");
            }
        }

        #region Data
        internal AstString descText = new AstString();
        internal Date createDate = new Date();
        internal Time createTime = new Time();
        internal Date lastModDate = new Date();
        internal Time lastModTime = new Time();
        internal AstString revision = new AstString(true);
        internal OptString homeUrl = new OptString();
        private UnknownKey[] unknownKeys = new UnknownKey[0];
        #endregion

        public FileSection()
        {
        }

        /// <summary>
        /// Stamps a new file: creation and modification are set to now, and an empty revision
        /// becomes 1.0.
        /// </summary>
        public void InitNow()
        {
            // One clock reading feeds all four stamps, so creation and modification agree exactly.
            // It also keeps a date from belonging to a different day than its time if midnight
            // passes between calls.
            DateTime now = DateTime.Now;
            // Fresh nodes replace the old ones, so any comment set on the previous date or time
            // nodes is not kept.
            createDate = new Date(now);
            createTime = new Time(now);
            lastModDate = new Date(now);
            lastModTime = new Time(now);
            // A revision that was already set, whether by reading or by the setter, is left as it
            // is.
            if (revision.Value.Length == 0)
                revision.Value = "1.0";
        }

        #region Props
        public string DescText
        {
            get { return descText.Value; }
            // The setters call SetProp but ignore its result, since this section has no Modified
            // event to raise.
            set { descText.SetProp(value); }
        }
        public string CreateDate
        {
            get { return createDate.Value; }
            set { createDate.SetProp(value); }
        }
        public string CreateTime
        {
            get { return createTime.Value; }
            set { createTime.SetProp(value); }
        }
        public string LastModDate
        {
            // The modification stamp has no public setter, so outside this assembly it changes
            // only through InitNow.
            get { return lastModDate.Value; }
        }
        public string LastModTime
        {
            get { return lastModTime.Value; }
        }
        public string Revision
        {
            get { return revision.Value; }
            set { revision.SetProp(value); }
        }
        public string HomeUrl
        {
            get { return homeUrl.GetProp(); }
            set { homeUrl.SetProp(value); }
        }

        public string DescTextComment { get { return descText.Comment; } set { descText.Comment = value; } }
        public string CreateDateComment { get { return createDate.Comment; } set { createDate.Comment = value; } }
        public string CreateTimeComment { get { return createTime.Comment; } set { createTime.Comment = value; } }
        public string LastModDateComment { get { return lastModDate.Comment; } set { lastModDate.Comment = value; } }
        public string LastModTimeComment { get { return lastModTime.Comment; } set { lastModTime.Comment = value; } }
        public string RevisionComment { get { return revision.Comment; } set { revision.Comment = value; } }
        public string HomeUrlComment { get { return homeUrl.Comment; } set { homeUrl.Comment = value; } }
        #endregion

        #region IHaveUnknownKeys
        public void AddUnknownKey(UnknownKey key)
        {
            UnknownKey[] tmp = new UnknownKey[unknownKeys.Length + 1];
            unknownKeys.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = key;
            unknownKeys = tmp;
        }

        public UnknownKey[] GetUnknownKeys()
        {
            return unknownKeys;
        }
        #endregion

        #region Save
        internal void Save(EdsFormatter formatter)
        {
            formatter.Section("File", Comment);
            // The description may hold line breaks or quotes; they are written escaped.
            AstString desc = (AstString)descText.Clone();
            // Escaping works on a clone, so the stored description keeps its raw text. Escaping
            // the field itself would escape it again on every save.
            desc.Value = EdsFormatter.EscapeString(desc.Value);
            formatter.KeywordC("DescText", desc).EntryC(desc);
            // The creation date and time are passed on even when empty, unlike the modification
            // stamp below.
            formatter.KeywordC("CreateDate", createDate).EntryC(createDate);
            formatter.KeywordC("CreateTime", createTime).EntryC(createTime);
            // The modification stamp is optional; it is written once it is known.
            if (lastModDate.Value.Length > 0)
                formatter.KeywordC("ModDate", lastModDate).EntryC(lastModDate);
            // Date and time are checked separately, so one can be written without the other.
            if (lastModTime.Value.Length > 0)
                formatter.KeywordC("ModTime", lastModTime).EntryC(lastModTime);
            // Revision goes out bare, because its node was built with true, like the Date and Time
            // nodes.
            formatter.KeywordC("Revision", revision).EntryC(revision);
            formatter.KeywordOptS("HomeURL", homeUrl);
            foreach (UnknownKey uk in unknownKeys)
                uk.Save(formatter);
        }
        #endregion
    }
}
