/*
 * Models the IO_Info section of a DeviceNet EDS and writes it out as EDS text. IoInfo holds a
 * Default value and five connection records: poll, strobe, multicast poll, COS and cyclic. A
 * record built empty becomes valid once any of its values is assigned, and it is written only
 * while it is valid. EdsFormatter is a stateful text builder. Section or a keyword call opens a
 * line, EntryC, Entry and Empty append comma-separated fields, and the next keyword, section or
 * ToString ends the line with ';'. It tracks the current column so it can pad keywords, wrap long
 * values and place '$' comments, and it holds inline and after-key comments back until their field
 * or line is finished.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Eds.DeviceNet.Collections;

namespace Eds.DeviceNet
{
    /// <summary>
    /// Holds the IO_Info values and raises Modified only when Default changes. Each InfoEntry
    /// raises its own Modified event, and IoInfo does not forward it.
    /// </summary>
    public class IoInfo : AstHandle, IHaveUnknownKeys {
        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
        public event ModifiedDelegate Modified;
        private void RaiseModified(ModifiedArgs.ModifiedEle modified) {
            if (null == Modified) return;
            Modified(this, new ModifiedArgs(this, modified));
        }

        public class ModifiedArgs {
            public enum ModifiedEle { Default, Poll, Strobe, MultiCast, COS, Cyclic };
            public ModifiedArgs(IoInfo info, ModifiedArgs.ModifiedEle modified) { this.info = info; this.modified = modified; }
            private IoInfo info;
            private ModifiedArgs.ModifiedEle modified;
            public ModifiedArgs.ModifiedEle Modified { get { return modified; } }
        }

        internal AstUShort _Default = new AstUShort();
        internal InfoEntry _PollInfo = new InfoEntry() ;
        internal InfoEntry _StrobeInfo = new InfoEntry();
        internal InfoEntry _MultiCast = new InfoEntry();
        internal InfoEntry _CosInfo = new InfoEntry();
        internal InfoEntry _CyclicInfo = new InfoEntry();
        public ConnectionEntryCollection Input = new ConnectionEntryCollection();
        public ConnectionEntryCollection Output = new ConnectionEntryCollection();
        /// <summary>
        /// Starts empty and is replaced by a one-longer copy on each AddUnknownKey call.
        /// </summary>
        private Eds.DeviceNet.UnknownKey[] unknownKeys = new Eds.DeviceNet.UnknownKey[0];

        public IoInfo() { }
        /// <summary>
        /// Written in a fixed order: Default, the five connection records, then Input and Output.
        /// InfoEntry.Save skips records that are not valid, so their keywords never appear.
        /// </summary>
        internal void Save(EdsFormatter formatter) {
            formatter.Section("IO_Info", this.Comment);
            formatter.KeywordC("Default", _Default).EntryC(_Default);
            _PollInfo.Save(formatter, "PollInfo");
            _StrobeInfo.Save(formatter, "StrobeInfo");
            _MultiCast.Save(formatter, "MulticastPollInfo");
            _CosInfo.Save(formatter, "COSInfo");
            _CyclicInfo.Save(formatter, "CyclicInfo");
            Input.Save(formatter, "Input");
            Output.Save(formatter, "Output");
        }
        public ushort Default {
            get { return _Default.Value; }
            set { if (_Default.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Default); }
        }

        /// <summary>
        /// Maps a connection kind to its record. Default and any other value give null, so every
        /// caller treats Default as having no connection data.
        /// </summary>
        private InfoEntry GetConnectionInfo(ModifiedArgs.ModifiedEle which) {
            switch (which) {
            case ModifiedArgs.ModifiedEle.Poll:
                return _PollInfo;
            case ModifiedArgs.ModifiedEle.Strobe:
                return _StrobeInfo;
            case ModifiedArgs.ModifiedEle.MultiCast:
                return _MultiCast;
            case ModifiedArgs.ModifiedEle.Cyclic:
                return _CyclicInfo;
            case ModifiedArgs.ModifiedEle.COS:
                return _CosInfo;
            default:
                return null;
            }
        }

        public enum Component {Type, Producing, Consuming}

        /// <summary>
        /// Returns 0 for Default and for invalid records. For example, GetData(Strobe, Type) after
        /// Remove(Strobe) returns 0, even though the stored mask is kept.
        /// </summary>
        public ushort GetData(ModifiedArgs.ModifiedEle which, Component what) {
            InfoEntry info = GetConnectionInfo(which);
            if (null == info || ! info.valid) return 0;
            switch (what) {
            case Component.Type:
                return info.IoTypeMask;
            case Component.Producing:
                return info.DefProduct;
            case Component.Consuming:
                return info.DefConsume;
            }
            return 0;
        }

        /// <summary>
        /// Any assignment here revives a removed or empty record, because the InfoEntry setter
        /// raises its event while valid is false and that sets valid. Setting Default this way does
        /// nothing.
        /// </summary>
        public void SetData(ModifiedArgs.ModifiedEle which, Component what, ushort value) {
            InfoEntry rec = GetConnectionInfo(which);
            if (null == rec) return;

            switch (what) {
            case Component.Type:
                rec.IoTypeMask = value;
                break;
            case Component.Producing:
                rec.DefProduct = value;
                break;
            case Component.Consuming:
                rec.DefConsume = value;
                break;
            }

        }

        /// <summary>
        /// Only clears the flag and keeps the values. Save then omits the record, and GetData
        /// reports 0 for it.
        /// </summary>
        public void Remove(ModifiedArgs.ModifiedEle which) {
            InfoEntry rec = GetConnectionInfo(which);
            if (null != rec) rec.valid = false;
        }

        public bool Valid (ModifiedArgs.ModifiedEle which)
        {
            InfoEntry rec = GetConnectionInfo(which);
            return null != rec && rec.valid;
        }

        /// <summary>
        /// One connection line: the I/O type mask, then the default producing connection, then the
        /// default consuming connection, each kept as an AST-backed ushort.
        /// </summary>
        public class InfoEntry : AstHandle {
            public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
            public event ModifiedDelegate Modified;
            /// <summary>
            /// Setting valid here makes any property assignment mark the record as present, even
            /// before anyone subscribes to the event.
            /// </summary>
            private void RaiseModified(ModifiedArgs.ModifiedEle modified) {
                valid = true;
                if (null == Modified) return;
                Modified(this, new ModifiedArgs(this, modified));
            }

            public class ModifiedArgs {
                public enum ModifiedEle { IoTypeMask, DefProduct, DefConsume };
                public ModifiedArgs(InfoEntry info, ModifiedArgs.ModifiedEle modified) { this.info = info; this.modified = modified; }
                private InfoEntry info;
                private ModifiedArgs.ModifiedEle modified;
                public ModifiedArgs.ModifiedEle Modified { get { return modified; } }
            }

            /// <summary>
            /// False for records built with the parameterless constructor until a setter runs.
            /// Remove clears it again.
            /// </summary>
            internal bool valid;
            internal AstUShort IoType;
            internal AstUShort DefProductCon;
            internal AstUShort DefConsumeCon;

            public ushort IoTypeMask {
                get { return IoType.Value; }
                // The '|| !valid' makes an assignment revive an invalid record even when SetProp
                // reports no change, for example writing the value the record already holds.
                set { if (IoType.SetProp(value) || !valid) RaiseModified(ModifiedArgs.ModifiedEle.IoTypeMask ); }
            }
            public ushort DefProduct {
                get { return DefProductCon.Value;}
                set { if (DefProductCon.SetProp(value) || !valid) RaiseModified(ModifiedArgs.ModifiedEle.DefProduct); }
            }
            public ushort DefConsume {
                get { return DefConsumeCon.Value; }
                set { if (DefConsumeCon.SetProp(value) || !valid) RaiseModified(ModifiedArgs.ModifiedEle.DefConsume); }
            }

            internal InfoEntry()
            {
                IoType = new AstUShort();
                DefConsumeCon = new AstUShort();
                DefProductCon = new AstUShort();
                valid = false;
            }
            /// <summary>
            /// inCon feeds the consuming value and outCon the producing value, while Save writes
            /// producing before consuming.
            /// </summary>
            internal InfoEntry(antlr.collections.AST io, antlr.collections.AST inCon, antlr.collections.AST outCon)
            {
                IoType = new AstUShort(io);
                DefConsumeCon = new AstUShort(inCon);
                DefProductCon = new AstUShort(outCon);
                valid = true;
            }
            
            /// <summary>
            /// Emits 'keyword = type, produce, consume' through the formatter. An invalid record
            /// writes nothing at all, not even an empty keyword.
            /// </summary>
            internal void Save(EdsFormatter formatter, string keyword) {
                if ( ! valid ) return;
                formatter.KeywordC(keyword, IoType);
                formatter.EntryC(IoType).EntryC(DefProductCon).EntryC(DefConsumeCon);
            }
        }

        /// <summary>
        /// Grows the array by one and copies it on every call. An array returned earlier by
        /// GetUnknownKeys therefore does not include keys added later.
        /// </summary>
        public void AddUnknownKey(UnknownKey key) {
            UnknownKey[] tmp = new UnknownKey[unknownKeys.Length + 1];
            unknownKeys.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = key;
            unknownKeys = tmp;
        }

        public UnknownKey[] GetUnknownKeys() {
            return unknownKeys;
        }
    }

    /// <summary>
    /// Builds EDS text in memory. column mirrors the output position so that padding, wrapping at
    /// 72 characters and comment alignment can be computed. Tabs count as advancing to the next
    /// multiple of 4.
    /// </summary>
    public class EdsFormatter {
        private const int tabWidth = 4;
        private const int MaxLineLength = 72;

        private StringBuilder builder = new StringBuilder();
 
        private int line = 0;
        private int column = 0;
        private readonly string newline = "\r\n";
        private bool keepTabs = true;
        /// <summary>
        /// Builder offset of the start of the current keyword line, taken in Keyword.
        /// CommentAfterKey inserts multi-line comments there, above the keyword.
        /// </summary>
        private int commentAfterKeyPosition = 0;
        private string commentAfterKey = null;
        private string inlComment = null;
        /// <summary>
        /// Separators owed before the next field. EntryUnquot sets it to 1 and each Empty adds one,
        /// so an entry followed by two Empty calls writes 'a,,,' before the next value.
        /// </summary>
        private int commaPending = 0;
        /// <summary>
        /// True once a field has been written after a keyword. CloseKeyword appends ';' only while
        /// this is set.
        /// </summary>
        private bool keywordOpen = false;

        /// <summary>
        /// Only CR, LF, tab and double quote are replaced, with backslash escape sequences.
        /// </summary>
        public static string EscapeString(string str) {
            return str.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t").Replace("\"", "\\\"") ;
        }
        /// <summary>
        /// Closes any open keyword first so the previous line gets its ';'. An optional comment
        /// goes on its own lines, then '[section]' follows on a fresh line.
        /// </summary>
        public EdsFormatter Section(string section, string comment) {
            CloseKeyword();
            Newline();
            Comment(comment, false, 0);
            Newline();
            builder.Append('[').Append(section).Append(']');
            column += section.Length + 2;
            return this;
        }
 
        public EdsFormatter KeywordC(string keyword, IHaveAst element)
        {
            Keyword(keyword, element);
            return this;
        }
        /// <summary>
        /// An invalid optional element writes neither keyword nor value. A valid one writes the
        /// keyword and exactly one field.
        /// </summary>
        public void KeywordOptS(string keyword, Eds.DeviceNet.OptionalTypes.IAmOptional  optElement)
        {
            if (!optElement.Valid)
                return;
            IHaveAst ast = (IHaveAst)optElement;
            Keyword(keyword, ast);
            EntryC(ast);
        }
        /// <summary>
        /// Writes a tab, the keyword, padding to column 16 (or one space if it is already past
        /// that), then '= '. Any after-key comment is stored until CloseKeyword.
        /// </summary>
        private void Keyword(string keyword, IHaveAst element)
        {
            CloseKeyword();
            Comment(element.CommentBeforeKey, false, 1);
            Newline();
            // Reading Length also clears bNewLines. This lets CommentAfterKey tell whether the
            // value later spilled onto further lines.
            int tmpCPossesition = this.Length;
            Tab();
            builder.Append(keyword);
            column += keyword.Length;
            TabTo(4, " ");
            AppendChar('=');
            AppendChar(' ');
            this.commentAfterKey = element.CommentAfterKey;
            this.commentAfterKeyPosition = tmpCPossesition;
        }

        /// <summary>
        /// Appends ';' and then any pending inline comment, so the comment follows the semicolon.
        /// The after-key comment is handled last so it can see whether that flush started a new
        /// line.
        /// </summary>
        private void CloseKeyword() {
            if (!keywordOpen)
                return;
            AppendChar(';');
            FlushCommentInline();
            this.commaPending = 0;
            this.keywordOpen = false;
            if (null != this.commentAfterKey)
            {
                CommentAfterKey(this.commentAfterKey, this.commentAfterKeyPosition);
                this.commentAfterKey = null;
                this.commentAfterKeyPosition = 0;
            }
        }

        /// <summary>
        /// null becomes an empty field. A module-flagged element writes the module token. An
        /// invalid optional writes nothing, or an empty field carrying its comment so the comment
        /// is kept.
        /// </summary>
        public EdsFormatter EntryC(IHaveAst entry)
        {
            if (null == entry)
                return Empty();
            if (entry is Eds.DeviceNet.OptionalTypes.IAmModule && ((Eds.DeviceNet.OptionalTypes.IAmModule)entry).Module )
                return EntryUnquot(Eds.DeviceNet.OptionalTypes.ModuleOptTypes.Module, entry.Comment);
            if (entry is Eds.DeviceNet.OptionalTypes.IAmOptional && !((Eds.DeviceNet.OptionalTypes.IAmOptional)entry).Valid)
                return entry.Comment.Length > 0 ? EntryUnquot(string.Empty, entry.Comment) : Empty();
            return EntryUnquot(entry.Text, entry.Comment);
        }
        /// <summary>
        /// Forces the field onto a new line, unless FlushCommas has already broken the line after
        /// an inline comment.
        /// </summary>
        public EdsFormatter EntryC(IHaveAst entry, bool newline)
        {
            if (newline)
            {
                if (!FlushCommas())
                    NewLineTabEle();
            }
            return EntryC(entry);
        }
        public EdsFormatter Entry(int entry, string comment) {
            return EntryUnquot(entry.ToString(),comment);
        }
        /// <summary>
        /// The comment is only stored here. It is written when the next separator or the closing
        /// ';' is flushed, so it appears after that punctuation.
        /// </summary>
        private EdsFormatter EntryUnquot(string entry, string comment) {

            FlushCommas();
            // Wraps before the value when it would pass column 72. For example, a 10-character
            // value at column 65 moves to a new line indented to column 18.
            if (column + entry.Length > MaxLineLength)
                NewLineTabEle();
            builder.Append(entry);
            column += entry.Length;
            if (comment.TrimEnd().Length > 0)
                CommentInline(comment);
            commaPending = 1;
            keywordOpen = true;
            return this;
        }
        /// <summary>
        /// When an inline comment is waiting, the owed comma and the comment are written now.
        /// Otherwise the comment would drift past this empty field.
        /// </summary>
        public EdsFormatter Empty() {
            if (null != inlComment)
                FlushCommas();
            commaPending += 1;
            keywordOpen = true;
            return this;
        }
        /// <summary>
        /// Writes any owed commas, then '{ '. Fields inside the braces start with nothing owed.
        /// </summary>
        public EdsFormatter OpenCurly()
        {
            if (commaPending > 0)
            {
                AppendChar(',', commaPending);
                AppendChar(' ');
            }
            commaPending = 0;
            AppendChar('{');
            AppendChar(' ');
            return this;
        }
        /// <summary>
        /// Writes one comma fewer than owed, so trailing empty fields show as 'a,}' and not 'a,,}'.
        /// Setting commaPending to 1 puts a comma before the next field after the brace.
        /// </summary>
        public EdsFormatter CloseCurly()
        {
            if (commaPending > 1)
                AppendChar(',', commaPending - 1);
            AppendChar('}');
            commaPending = 1;
            return this;
        }
        private void NewLineTabEle() {
            Newline();
            TabTo(4, string.Empty);
            AppendChar(' ');
            AppendChar(' ');
        }

        /// <summary>
        /// Overwrites any comment not yet flushed, so only the last one set before a flush is
        /// written.
        /// </summary>
        public void CommentInline(string comment) {
            this.inlComment = comment;
        }
        /// <summary>
        /// When an inline comment was just flushed, a newline is added, and bNewLines then sends
        /// the comment down the insert path.
        /// </summary>
        private void CommentAfterKey(string comment, int position)
        {
            if (FlushCommentInline())
                Newline();
            if (null == comment)
                return;
            // A single-line comment on a keyword whose value stayed on one line is appended after
            // the ';'. Otherwise it is formatted by a separate formatter as '\t$' lines and
            // inserted above the keyword.
            if (!this.bNewLines && comment.IndexOf('\n') == -1)
            {
                Comment(comment, true , 0);
            }
            else
            {
                EdsFormatter formatter = new EdsFormatter();
                formatter.Comment(comment, false, 1);
                formatter.Newline();
                string outString = formatter.builder.ToString();
                // That Comment call begins with CRLF, which is dropped so the inserted text starts
                // exactly at the keyword line's start.
                if (outString.Length > 2 && outString[0] == '\r' && outString[1] == '\n')
                    outString = outString.Substring(2);
                builder.Insert(position, outString);
            }
 

        }
        /// <summary>
        /// Set by every Newline and cleared when Length is read, so it means 'a line break has
        /// happened since the keyword started'.
        /// </summary>
        private bool bNewLines = false;
        private int Length
        {
            get
            {
                bNewLines = false;
                return this.builder.Length;
            }
        }

        /// <summary>
        /// Writes the owed commas and returns true when an inline comment forced a line break. The
        /// first comma goes before the comment and the rest go after it, on the new line.
        /// </summary>
        private bool FlushCommas() {
            int tmpCommaPending = commaPending;
            if (commaPending > 0)
            {
                AppendChar(',');
                commaPending--;
            }
            bool bRetVal = false;
            if (FlushCommentInline())
            {
                NewLineTabEle();
                bRetVal = true;
            }
            // A single owed comma is followed by a space, giving 'a, b'. Several owed commas are
            // written together and then followed by a space.
            if (!bRetVal && tmpCommaPending == 1 && commaPending == 0)
                AppendChar(' ');
            else if (commaPending > 0)
            {
                builder.Append(',', commaPending);
                column += commaPending;
                commaPending = 0;
                AppendChar(' ');
            }
            
            return bRetVal;
        }

        /// <summary>
        /// Returns whether a comment was written, which tells callers that the line now ends in a
        /// comment and needs a break.
        /// </summary>
        private bool FlushCommentInline()
        {
            if (null == inlComment)
                return false;
            Comment(inlComment, true, 0);
            inlComment = null;
            return true;
        }

        /// <summary>
        /// Trims the text and skips it if it is empty. CRLF is reduced to LF so each line break is
        /// handled once. Every continuation line gets a '$' at column 0.
        /// </summary>
        private void Comment(string comment, bool inline, int tabs) {
            comment = comment.Trim();
            if (comment.Length == 0)
                return;

            comment = comment.Replace("\r\n", "\n");
            if (!inline) {
                Newline();
                if (tabs > 0) {
                    TabTo(tabs, string.Empty);
                    builder.Append("$");
                }
            } else {
                // Inline comments are aligned at column 60, or follow after two spaces when the
                // line is already longer.
                TabTo(15, "  ");
                builder.Append("$");
            }
            for (int i = 0; i < comment.Length; i++) {
                // For a block comment with tabs 0, this writes the first '$' too, because Newline
                // has just reset column to 0.
                if (column == 0) {
                    builder.Append("$");
                    column += "$".Length;
                }
                if (comment[i] == '\n')
                    Newline();
                else
                    AppendChar(comment[i]);
            }
        }

        private void AppendChar(char c, int count)
        {
            for (int i = 0; i < count; i++)
                AppendChar(c);
        }
        private void AppendChar(char c) {
            if (c == '\t') {
                Tab();
            } else {
                builder.Append(c);
                column += 1;
            }
        }

        private void Newline() {
            builder.Append(newline);
            line += 1;
            column = 0;
            bNewLines = true;
        }

        /// <summary>
        /// With keepTabs set, a literal tab is written, and column moves to the next multiple of 4,
        /// for example from 6 to 8.
        /// </summary>
        private void Tab() {
            builder.Append(keepTabs ? "\t" : new string(' ', column % tabWidth));
            column += tabWidth - (column % tabWidth);
        }

        /// <summary>
        /// Pads to tabPos times 4, or appends atLeast when already there. For example, column 10
        /// with tabPos 4 tabs to 12 and then to 16.
        /// </summary>
        private void TabTo(int tabPos, string atLeast) {
            int limit = tabPos * tabWidth;
            if (column >= limit) {
                builder.Append(atLeast);
                column += atLeast.Length;
                return;
            }
            while (column < limit) Tab();
        }

        /// <summary>
        /// Closes any open keyword line before returning the text. A second call adds no extra ';'
        /// because keywordOpen is cleared.
        /// </summary>
        public override string ToString() {
            CloseKeyword();
            return builder.ToString();
        }

    }


    /// <summary>
    /// Holds the file and device sections, which are created once and never replaced. It also holds
    /// the Params and ProxyAssems collections, and ParamClass stays null until it is assigned.
    /// </summary>
    public class LinearEds {
        private FileSection fileSection = new FileSection();
        private DeviceSection deviceSection = new DeviceSection();

        public FileSection FileSection { get { return fileSection; } }
        public DeviceSection DeviceSection { get { return deviceSection; } }

        private ParamClass paramClass = null;
        public ParamClass ParamClass {
            get { return paramClass; }
            set { paramClass = value; }
        }

        public ParamNodeCollection Params = new ParamNodeCollection();
        public ProxyAssemNodeCollection ProxyAssems = new ProxyAssemNodeCollection();
    }
}
