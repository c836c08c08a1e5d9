/*
 * Walks an ANTLR tree of SECTION and ENTRY_KEYWORD nodes and fills a DnEds object with the
 * sections, entries and values it finds. Problems are reported through MessageWindow, and the walk
 * continues after them. eds_file is the entry point. It stores the target object and dispatches
 * each SECTION node by its text to a section handler. Each handler dispatches its ENTRY_KEYWORD
 * children by keyword to field readers, which consume the value nodes in order. Every rule follows
 * the antlr.TreeParser convention of taking the current node and leaving the node after what it
 * consumed in retTree_, and the helpers ReadRule and ReadToken turn that into a ref cursor. Most
 * rules catch RecognitionException locally, report it and skip one sibling, so a bad value ends
 * only the rule that met it, while the match overrides remember the last matched node so errors
 * still carry a line and column.
 */
#pragma warning disable 168

namespace Eds.DeviceNet.Reader
{
    using System;
    using ControlsBase;
    using Eds.DeviceNet.OptionalTypes;

    /// <summary>
    /// Rules share eds, lastMatchAst and retTree_ through instance fields, so one instance can walk
    /// only one tree at a time.
    /// </summary>
    public class AstToEds : antlr.TreeParser       
    {
        /// <summary>
        /// Node type numbers, each equal to its index in tokenNames_ (INT = 19 names "INT" at index
        /// 19). NULL_TREE_LOOKAHEAD is the type the loops below test after putting ASTNULL in place
        /// of a null sibling; to them it means no more siblings.
        /// </summary>
        public const int EOF = 1;
        public const int NULL_TREE_LOOKAHEAD = 3;
        public const int FLOAT = 4;
        public const int TIME = 5;
        public const int DATE = 6;
        public const int InputSlotMask0 = 7;
        public const int InputSlotMask1 = 8;
        public const int OutputSlotMask0 = 9;
        public const int OutputSlotMask1 = 10;
        public const int ConfigSlotMask0 = 11;
        public const int ConfigSlotMask1 = 12;
        public const int VendorSpecificField = 13;
        public const int COMMA = 14;
        public const int SEMI = 15;
        public const int O_CURLY = 16;
        public const int C_CURLY = 17;
        public const int Ziffer = 18;
        public const int INT = 19;
        public const int Identifier = 20;
        public const int FLOAT_TAIL = 21;
        public const int EXPONENT = 22;
        public const int HEX_DIGIT = 23;
        public const int XINT = 24;
        public const int BINT = 25;
        public const int FLOAT_NAN = 26;
        public const int ESC = 27;
        public const int LSTRING = 28;
        public const int STRING = 29;
        public const int ASSEM_N = 30;
        public const int PROXYASSEM_N = 31;
        public const int PARAM_N = 32;
        public const int MODULE = 33;
        public const int MODULE_MEMBER_LIST = 34;
        public const int ExternalID = 35;
        public const int InputSlotMask = 36;
        public const int OutputSlotMask = 37;
        public const int ConfigSlotMask = 38;
        public const int YES = 39;
        public const int NO = 40;
        public const int ControlNet = 41;
        public const int DeviceNet = 42;
        public const int EtherNetIP = 43;
        public const int SL_COMMENT = 44;
        public const int WS = 45;
        public const int NEWLINE = 46;
        public const int EMPTY = 47;
        public const int SECTION = 48;
        public const int ENTRY_KEYWORD = 49;
        public const int EQUALS = 50;
        public const int PROXYPARAM_N = 51;
        
        /// <summary>
        /// Must be assigned before a walk: every error path prints here, and a null window would
        /// throw at the first reported error.
        /// </summary>
        public IMessageWindow MessageWindow;         // dest for error messages
        /// <summary>
        /// Printed with each error message; stays empty unless the caller sets it.
        /// </summary>
        public string fileName = string.Empty;      // filename of AST for error reporting
        /// <summary>
        /// Target of the walk, set by eds_file. Every section handler reads or replaces parts of
        /// it, so eds_file must run first.
        /// </summary>
        private DnEds eds;
        /// <summary>
        /// Last node consumed by a successful match. It is used as the error position when an
        /// exception carries no node, and it becomes null when the matched node is not a MyAST.
        /// </summary>
        private MyAST lastMatchAst = null;

        /// <summary>
        /// Lookahead sets for IsOneOf and FieldFollows, each listing the node types that may start
        /// a field. The Mod sets add MODULE to the plain ones, and the OrEmpty sets add EMPTY for a
        /// blank field. ItemTokens lists the single values an unknown key's field list may hold.
        /// </summary>
        private static readonly int[] NumberTokens = { INT, XINT, BINT };
        private static readonly int[] NumberOrEmpty = { INT, XINT, BINT, EMPTY };
        private static readonly int[] EmptyOnly = { EMPTY };
        private static readonly int[] ModuleMemberListOnly = { MODULE_MEMBER_LIST };
        private static readonly int[] StringOrEmpty = { STRING, EMPTY };
        private static readonly int[] StringIntTokens = { INT, XINT, BINT, STRING };
        private static readonly int[] StringIntOrEmpty = { INT, XINT, BINT, STRING, EMPTY };
        private static readonly int[] ParamValueTokens = { FLOAT, INT, XINT, BINT, STRING };
        private static readonly int[] ParamValueOrEmpty = { FLOAT, INT, XINT, BINT, STRING, EMPTY };
        private static readonly int[] ModNumber = { INT, XINT, BINT, MODULE, EMPTY };
        private static readonly int[] ModString = { STRING, MODULE, EMPTY };
        private static readonly int[] ModStringInt = { INT, XINT, BINT, STRING, MODULE, EMPTY };
        private static readonly int[] ModParamValue = { FLOAT, INT, XINT, BINT, STRING, MODULE, EMPTY };
        /// <summary>
        /// Types path_item accepts besides a number. MemberTargetTokens adds the six slot-mask
        /// types that a member target may also be.
        /// </summary>
        private static readonly int[] PathTokens = { ASSEM_N, PROXYASSEM_N, PARAM_N, PROXYPARAM_N, STRING, ExternalID };
        private static readonly int[] MemberTargetTokens = { ASSEM_N, PROXYASSEM_N, PARAM_N, PROXYPARAM_N, STRING, ExternalID, InputSlotMask0, InputSlotMask1, OutputSlotMask0, OutputSlotMask1, ConfigSlotMask0, ConfigSlotMask1 };
        private static readonly int[] ItemTokens = { FLOAT, TIME, DATE, VendorSpecificField, INT, XINT, BINT, FLOAT_NAN, STRING, ASSEM_N, PROXYASSEM_N, PARAM_N, MODULE, ControlNet, DeviceNet, EtherNetIP };

        /// <summary>
        /// Gives antlr the names to print for token types in its own messages.
        /// </summary>
        public AstToEds()
        {
            tokenNames = tokenNames_;
        }

#region ParseError
        // please note that these next 3 overrides need to exist in all parsers and walkers

        // Track the latest AST in a match statement for use during error reporting
        // so that user sees the line number of the error, not just the last one in the file.

        protected override void match(antlr.collections.AST t, int ttype)
        {
            // base.match throws on a mismatch, so lastMatchAst only records a node that actually
            // matched.
            base.match(t, ttype);
            lastMatchAst = t as MyAST;
        }

        public override void match(antlr.collections.AST t, antlr.collections.impl.BitSet b)
        {
            base.match(t, b);
            lastMatchAst = t as MyAST;
        }

        protected override void matchNot(antlr.collections.AST t, int ttype)
        {
            // matchNot succeeds when the type differs, and the node is then recorded the same way.
            base.matchNot(t, ttype);
            lastMatchAst = t as MyAST;
        }

        /// <summary>
        /// Picks the best position for the message. It uses the node inside a NoViableAltException
        /// or MismatchedTokenException if that node is a MyAST, otherwise the last matched node.
        /// For example, an unexpected FLOAT node reached through NoViableAltException prints
        /// Unexpected "&lt;its text&gt;" at that node's line and column.
        /// </summary>
        public override void reportError(antlr.RecognitionException ex)
        {
            MyAST a = null;

            if (ex is antlr.NoViableAltException && ((antlr.NoViableAltException)ex).node is MyAST)
                a = (MyAST)((antlr.NoViableAltException)ex).node;
            else if (ex is antlr.MismatchedTokenException && ((antlr.MismatchedTokenException)ex).node is MyAST)
                a = (MyAST)((antlr.MismatchedTokenException)ex).node;
            else if (lastMatchAst != null)
                a = lastMatchAst;

            if (a != null)
            {
                if (ex is antlr.NoViableAltException)
                    reportError(a, "Unexpected \"" + a.getText() + "\"");
                else
                    reportError(a, ex.Message);
            }
            else
            {
                // just a normal parse error - not a structural node problem
                MessageWindow.Print(MessageFileType.Error, fileName, -1, -1, ex.Message);
            }
        }

        /// <summary>
        /// Prints at the line and column carried by the MyAST node.
        /// </summary>
        public void reportError(MyAST ast, string s)
        {
            MessageWindow.Print(MessageFileType.Error, fileName, ast.Line, ast.Column, s);
        }

        /// <summary>
        /// Called by antlr with only a message. It falls back to the last matched node, or to -1,
        /// -1 before any node has matched.
        /// </summary>
        public override void reportError(string s)
        {
            if (lastMatchAst != null)
                reportError(lastMatchAst, s);
            else                
                MessageWindow.Print(MessageFileType.Error, fileName, -1, -1, s);
        }

#endregion
        /// <summary>
        /// Returns true and the value when int.Parse accepts the text. Any exception from
        /// int.Parse, for example on an empty, non-numeric or out-of-range string, gives false with
        /// num left at 0.
        /// </summary>
        private bool IsInt(string text, out int num)
        {
            num = 0;
            try { num = int.Parse(text); }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits keys such as Param12 into a prefix test and a numeric suffix.
        /// IsNumbered("Param12", "Param") gives true and 12, while "ParamClass" fails because
        /// "Class" does not parse, and a bare "Param" fails on its empty suffix.
        /// </summary>
        private bool IsNumbered(string key, string prefix, out int num)
        {
            num = 0;
            return key.StartsWith(prefix) && IsInt(key.Substring(prefix.Length), out num);
        }

        /// <summary>
        /// Linear search over a short array of type numbers.
        /// </summary>
        private static bool IsOneOf(int type, int[] tokens)
        {
            return Array.IndexOf(tokens, type) >= 0;
        }

        // true if the next optional field is present, false at the end of the entry
        private bool FieldFollows(ref antlr.collections.AST _t, int[] first)
        {
            // A missing sibling becomes ASTNULL so the type tests have a node. Once the cursor
            // sits at ASTNULL, every later FieldFollows call also returns false, so all remaining
            // optional fields of the entry are skipped.
            if (_t == null) _t = ASTNULL;
            if (IsOneOf(_t.Type, first)) return true;
            if (_t.Type == NULL_TREE_LOOKAHEAD) return false;
            // A node that neither starts the expected field nor ends the entry is an error, which
            // the calling rule's catch reports.
            throw new antlr.NoViableAltException(_t);
        }

        /// <summary>
        /// Runs a sub-rule from the cursor, moves the cursor to the node the rule left in retTree_,
        /// and returns the first node read, or null if the cursor was ASTNULL. For single-node
        /// rules this is the value itself; for fields it is only the first of possibly many
        /// siblings.
        /// </summary>
        private antlr.collections.AST ReadRule(ref antlr.collections.AST _t, Action<antlr.collections.AST> rule)
        {
            antlr.collections.AST node = _t == ASTNULL ? null : _t;
            rule(_t);
            _t = retTree_;
            return node;
        }

        /// <summary>
        /// Matches one node of the given type, advances past it and returns it. A wrong type throws
        /// MismatchedTokenException before the cursor moves.
        /// </summary>
        private antlr.collections.AST ReadToken(ref antlr.collections.AST _t, int tokenType)
        {
            antlr.collections.AST node = _t;
            match(_t, tokenType);
            _t = _t.getNextSibling();
            return node;
        }

        /// <summary>
        /// Checks the entry node and returns its first child, the first value. Callers then jump to
        /// the entry's next sibling, so values left unread inside one entry never affect the next.
        /// </summary>
        private antlr.collections.AST EnterEntry(antlr.collections.AST entry)
        {
            match(entry, ENTRY_KEYWORD);
            return entry.getFirstChild();
        }

        /// <summary>
        /// Reads members one at a time while the current node's type is in tokenSet_0_, stopping at
        /// the first node that is not; each member rule advances the cursor through retTree_.
        /// </summary>
        private void ReadMembers(ref antlr.collections.AST _t, IContainMembers members)
        {
            for (;;)
            {
                if (_t == null) _t = ASTNULL;
                if (!tokenSet_0_.member(_t.Type)) break;
                // assem_member_item catches its own errors and skips one node, so a bad member
                // does not end this loop by itself.
                assem_member_item(_t, members);
                _t = retTree_;
            }
        }

        /// <summary>
        /// Reports the error and returns the node after the current one, so the caller resumes one
        /// sibling further on. A null cursor stays null.
        /// </summary>
        private antlr.collections.AST Recover(antlr.RecognitionException ex, antlr.collections.AST _t)
        {
            reportError(ex);
            return _t == null ? null : _t.getNextSibling();
        }

        /// <summary>
        /// Entry point of the walk, which needs at least one SECTION node. Each section's children
        /// go to the handler chosen by the section name, and the section node is then attached to
        /// the matching DnEds part with AssignAst.
        /// </summary>
        public void eds_file(antlr.collections.AST _t, DnEds eds)
        {
            // Stored for every handler below, so it must be set before any of them runs.
            this.eds = eds;
            try
            {
                int count = 0;
                for (;;)
                {
                    // Each loop in this class replaces a null cursor with ASTNULL so the type test
                    // works at the end of a sibling list.
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != SECTION)
                    {
                        // The first non-SECTION node ends the list once one section has been read;
                        // before that it is an error, which is how an empty tree is reported.
                        if (count >= 1) break;
                        throw new antlr.NoViableAltException(_t);
                    }
                    antlr.collections.AST section = _t;
                    match(_t, SECTION);
                    // Handlers start at the section's first child, its first entry.
                    _t = _t.getFirstChild();
                    // Section names are compared exactly and case-sensitively; any other spelling
                    // falls to the default case.
                    switch (section.getText())
                    {
                        case "Device":
                            device_section(_t);
                            eds.DeviceSection.AssignAst(section);
                            break;
                        case "Assembly":
                            assembly_section(_t);
                            eds.AssemblySection.AssignAst(section);
                            break;
                        case "File":
                            file_section(_t);
                            eds.FileSection.AssignAst(section);
                            break;
                        case "Modular":
                            modular_section(_t);
                            eds.ModularSection.AssignAst(section);
                            break;
                        case "Params":
                            params_section(_t);
                            eds.ParamsSection.AssignAst(section);
                            break;
                        case "ParamClass":
                            paramclass_section(_t);
                            eds.ParamClass.AssignAst(section);
                            break;
                        case "Groups":
                            groups_section(_t);
                            eds.GroupsSection.AssignAst(section);
                            break;
                        case "IO_Info":
                            io_info_section(_t);
                            eds.IoInfoSection.AssignAst(section);
                            break;
                        // EnumPar has no section object here. Its entries go into the linear enum
                        // lists of ParamsSection, and no section node is attached.
                        case "EnumPar":
                            enumpar_section(_t);
                            break;
                        default:
                        {
                            // Other sections keep each ENTRY_KEYWORD child as an unknown key under
                            // the section's own name. The first child of any other type ends the
                            // collection.
                            UnknownSection unknownSection = new UnknownSection(section.getText());
                            for (;;)
                            {
                                if (_t == null) _t = ASTNULL;
                                if (_t.Type != ENTRY_KEYWORD) break;
                                unknown_key(_t, unknownSection);
                                _t = retTree_;
                            }
                            eds.UnknownSections.Add(unknownSection);
                            break;
                        }
                    }
                    // Resuming from the saved section node's sibling makes the next section
                    // independent of where the handler stopped, including after the handler
                    // recovered from an error.
                    _t = section.getNextSibling();
                    count++;
                }
            }
            catch (antlr.RecognitionException ex)
            {
                // Handlers catch their own RecognitionExceptions, so this mainly catches a tree
                // that does not begin with a SECTION node; reporting it ends the walk.
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Fills eds.DeviceSection from its entries by keyword and needs at least one entry. A
        /// repeated keyword overwrites the earlier value, and unrecognised keywords are kept on the
        /// section through unknown_key. The first RecognitionException ends the section and skips
        /// its remaining entries, but eds_file still moves on to the next section.
        /// </summary>
        public void device_section(antlr.collections.AST _t)
        {
            DeviceSection section = eds.DeviceSection;
            try
            {
                int count = 0;
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD)
                    {
                        if (count >= 1) break;
                        throw new antlr.NoViableAltException(_t);
                    }
                    antlr.collections.AST entry = _t;
                    switch (entry.getText())
                    {
                        case "VendCode":
                            _t = EnterEntry(entry);
                            // number accepts decimal, hex or binary integer nodes. The node, not a
                            // parsed value, is what the AstUShort wrapper receives.
                            section.vendCode = new AstUShort(ReadRule(ref _t, number));
                            _t = entry.getNextSibling();
                            break;
                        case "VendName":
                            _t = EnterEntry(entry);
                            section.vendName = new AstString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        case "ProdType":
                            _t = EnterEntry(entry);
                            section.prodType = new AstUShort(ReadRule(ref _t, number));
                            _t = entry.getNextSibling();
                            break;
                        case "ProdTypeStr":
                            _t = EnterEntry(entry);
                            section.prodTypeStr = new AstString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        case "ProdCode":
                            _t = EnterEntry(entry);
                            section.prodCode = new AstUShort(ReadRule(ref _t, number));
                            _t = entry.getNextSibling();
                            break;
                        case "MajRev":
                            _t = EnterEntry(entry);
                            section.majRev = new AstByte(ReadRule(ref _t, number));
                            _t = entry.getNextSibling();
                            break;
                        case "MinRev":
                            _t = EnterEntry(entry);
                            section.minRev = new AstByte(ReadRule(ref _t, number));
                            _t = entry.getNextSibling();
                            break;
                        case "ProdName":
                            _t = EnterEntry(entry);
                            section.prodName = new AstString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        case "Catalog":
                            _t = EnterEntry(entry);
                            section.catalog = new OptString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        case "ExcludeFromAdapterRackConnection":
                            _t = EnterEntry(entry);
                            // YES or NO through yes_no. The wrapper type is shared with
                            // ExternalIDExactMatch of ModularSection.
                            section.excludeFromAdapterRackConnection = new ModularSection.ExactMatch(ReadRule(ref _t, yes_no));
                            _t = entry.getNextSibling();
                            break;
                        case "Icon":
                            _t = EnterEntry(entry);
                            section.icon = new OptString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        // unknown_key consumes the whole entry and leaves the next entry in
                        // retTree_.
                        default:
                            unknown_key(_t, section);
                            _t = retTree_;
                            break;
                    }
                    count++;
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Revision is recognised only as the first entry. Every other entry, including a later
        /// Revision, goes to assembly_keywords, which keeps unknown keys on AssemblySection. An
        /// empty section reaches assembly_keywords through the ASTNULL test and ends at once; any
        /// other first node that is not an entry is an error.
        /// </summary>
        public void assembly_section(antlr.collections.AST _t)
        {
            try
            {
                if (_t == null) _t = ASTNULL;
                if (_t.Type == ENTRY_KEYWORD && _t.getText() == "Revision")
                {
                    antlr.collections.AST entry = _t;
                    _t = EnterEntry(entry);
                    eds.AssemblySection.revision = new OptInt(ReadRule(ref _t, number));
                    _t = entry.getNextSibling();
                    assembly_keywords(_t);
                    _t = retTree_;
                }
                else if (_t.Type == NULL_TREE_LOOKAHEAD || _t.Type == ENTRY_KEYWORD)
                {
                    assembly_keywords(_t);
                    _t = retTree_;
                }
                else
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Uses the same loop shape as device_section: at least one entry, a repeated key
        /// overwrites, and the first error ends the section. Dates and times must be DATE and TIME
        /// nodes, so a STRING there raises MismatchedTokenException.
        /// </summary>
        public void file_section(antlr.collections.AST _t)
        {
            FileSection section = eds.FileSection;
            try
            {
                int count = 0;
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD)
                    {
                        if (count >= 1) break;
                        throw new antlr.NoViableAltException(_t);
                    }
                    antlr.collections.AST entry = _t;
                    switch (entry.getText())
                    {
                        case "DescText":
                            _t = EnterEntry(entry);
                            section.descText = new AstString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        case "CreateDate":
                            _t = EnterEntry(entry);
                            section.createDate = new FileSection.Date(ReadToken(ref _t, DATE));
                            _t = entry.getNextSibling();
                            break;
                        case "CreateTime":
                            _t = EnterEntry(entry);
                            section.createTime = new FileSection.Time(ReadToken(ref _t, TIME));
                            _t = entry.getNextSibling();
                            break;
                        case "ModDate":
                            _t = EnterEntry(entry);
                            section.lastModDate = new FileSection.Date(ReadToken(ref _t, DATE));
                            _t = entry.getNextSibling();
                            break;
                        case "ModTime":
                            _t = EnterEntry(entry);
                            section.lastModTime = new FileSection.Time(ReadToken(ref _t, TIME));
                            _t = entry.getNextSibling();
                            break;
                        case "Revision":
                            _t = EnterEntry(entry);
                            // This Revision is a FLOAT node kept in an AstString, unlike the
                            // assembly Revision, which is read as a number.
                            section.revision = new AstString(ReadToken(ref _t, FLOAT), true);
                            _t = entry.getNextSibling();
                            break;
                        case "HomeURL":
                            _t = EnterEntry(entry);
                            section.homeUrl = new OptString(ReadToken(ref _t, STRING));
                            _t = entry.getNextSibling();
                            break;
                        default:
                            unknown_key(_t, section);
                            _t = retTree_;
                            break;
                    }
                    count++;
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Creates a new ModularSection, stores it in eds.modularSection and fills it from the
        /// entries. At least one entry is required, and unknown keys stay on it through
        /// unknown_key. Fixed key names are tested before the numbered Rack test.
        /// </summary>
        public void modular_section(antlr.collections.AST _t)
        {
            ModularSection section = eds.modularSection = new ModularSection();
            int num;
            try
            {
                int count = 0;
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD)
                    {
                        if (count >= 1) break;
                        throw new antlr.NoViableAltException(_t);
                    }
                    antlr.collections.AST entry = _t;
                    string key = entry.getText();
                    if (key == "DefineSlotsInRack")
                    {
                        _t = EnterEntry(entry);
                        section.slots = new OptUShort(ReadRule(ref _t, number));
                        _t = entry.getNextSibling();
                    }
                    else if (key == "SlotDisplayRule")
                    {
                        _t = EnterEntry(entry);
                        // SlotDisplayRule must be a PARAM_N node; a STRING here raises
                        // MismatchedTokenException.
                        section.rule = new OptString(ReadToken(ref _t, PARAM_N));
                        _t = entry.getNextSibling();
                    }
                    else if (key == "Width")
                    {
                        _t = EnterEntry(entry);
                        section.width = new OptUShort(ReadRule(ref _t, number));
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "Rack", out num))
                    {
                        _t = EnterEntry(entry);
                        RackFields rack = new RackFields();
                        rack_fields(_t, rack);
                        eds.ModularSection.Racks.Add(rack);
                        _t = entry.getNextSibling();
                    }
                    else if (key == "1_QuerySingle" || key == "Query")
                    {
                        _t = EnterEntry(entry);
                        query_fields(_t, eds.ModularSection.Query = new QueryFields());
                        _t = entry.getNextSibling();
                    }
                    else if (key == "ExternalID")
                    {
                        _t = EnterEntry(entry);
                        section.externalID = new OptString(ReadToken(ref _t, STRING));
                        _t = entry.getNextSibling();
                    }
                    else if (key == "GenericID")
                    {
                        _t = EnterEntry(entry);
                        section.genericID = new OptString(ReadToken(ref _t, STRING));
                        _t = entry.getNextSibling();
                    }
                    else if (key == "ExternalIDExactMatch")
                    {
                        _t = EnterEntry(entry);
                        section.externalIDExactMatch = new ModularSection.ExactMatch(ReadRule(ref _t, yes_no));
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        unknown_key(_t, section);
                        _t = retTree_;
                    }
                    count++;
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Reads numbered Param, ProxyParam, ProxiedParam, Enum, ProxyEnum, ProxiedEnum and
        /// ProxyParamSizeAdder entries into the matching ParamsSection lists. Each is keyed by the
        /// number after its prefix. Zero entries are accepted, and the first non-entry node ends
        /// the loop. Entries are appended in file order, so a repeated number adds a second node
        /// rather than replacing the first.
        /// </summary>
        public void params_section(antlr.collections.AST _t)
        {
            try
            {
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD) break;
                    antlr.collections.AST entry = _t;
                    string key = entry.getText();
                    int num;
                    // Param12 gives ParamNode 12. Because the suffix must be an integer,
                    // ProxyParamSizeAdder5 fails the ProxyParam test on "SizeAdder5" and reaches
                    // its own test further down.
                    if (IsNumbered(key, "Param", out num))
                    {
                        _t = EnterEntry(entry);
                        ParamNode param = new ParamNode(num);
                        param_fields(_t, param);
                        eds.ParamsSection.ParamNodes.Add(param);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxyParam", out num))
                    {
                        _t = EnterEntry(entry);
                        ProxyParamNode param = new ProxyParamNode(num);
                        proxy_param_fields(_t, param);
                        eds.ParamsSection.ProxyParamNodes.Add(param);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxiedParam", out num))
                    {
                        _t = EnterEntry(entry);
                        ProxiedParamNode param = new ProxiedParamNode(num);
                        proxied_param_fields(_t, param);
                        eds.ParamsSection.ProxiedParamNodes.Add(param);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "Enum", out num))
                    {
                        _t = EnterEntry(entry);
                        // The three enum kinds share modular_enum_fields and differ only in the
                        // list they go to; EnumEntry also receives the entry node.
                        EnumEntry enumEntry = new EnumEntry(entry, num);
                        modular_enum_fields(_t, enumEntry);
                        eds.ParamsSection.Enums.Add(enumEntry);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxyEnum", out num))
                    {
                        _t = EnterEntry(entry);
                        EnumEntry enumEntry = new EnumEntry(entry, num);
                        modular_enum_fields(_t, enumEntry);
                        eds.ParamsSection.ProxyEnums.Add(enumEntry);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxiedEnum", out num))
                    {
                        _t = EnterEntry(entry);
                        EnumEntry enumEntry = new EnumEntry(entry, num);
                        modular_enum_fields(_t, enumEntry);
                        eds.ParamsSection.ProxiedEnums.Add(enumEntry);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxyParamSizeAdder", out num))
                    {
                        _t = EnterEntry(entry);
                        // A size adder is three string or integer values, kept as their node text.
                        // A hex value such as 0x10 stays as the text 0x10 rather than 16.
                        antlr.collections.AST first = ReadRule(ref _t, string_int);
                        antlr.collections.AST second = ReadRule(ref _t, string_int);
                        antlr.collections.AST third = ReadRule(ref _t, string_int);
                        eds.ParamsSection.ProxyParamSizeAdders.Add(new SizeAdder(first.getText(), second.getText(), third.getText()));
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        // Other keys are kept on ParamsSection.
                        unknown_key(_t, eds.ParamsSection);
                        _t = retTree_;
                    }
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Builds a fresh ParamClass from MaxInst, Descriptor and CfgAssembly entries and stores it
        /// in eds.ParamClass only after the loop ends normally. The first entry with any other
        /// keyword, or any other node, ends the loop, so later entries are not read. If that
        /// happens before any entry was read, it is an error. A repeated keyword overwrites the
        /// earlier value.
        /// </summary>
        public void paramclass_section(antlr.collections.AST _t)
        {
            ParamClass paramClass = new ParamClass();
            try
            {
                int count = 0;
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    antlr.collections.AST entry = _t;
                    // Only ENTRY_KEYWORD nodes with one of the three names are read; an entry with
                    // another name takes the else branch like any non-entry node.
                    if (_t.Type == ENTRY_KEYWORD && _t.getText() == "MaxInst")
                    {
                        _t = EnterEntry(entry);
                        paramClass.maxInst = new AstUShort(ReadRule(ref _t, number));
                        _t = entry.getNextSibling();
                    }
                    else if (_t.Type == ENTRY_KEYWORD && _t.getText() == "Descriptor")
                    {
                        _t = EnterEntry(entry);
                        paramClass.descriptor = new AstUShort(ReadRule(ref _t, number));
                        _t = entry.getNextSibling();
                    }
                    else if (_t.Type == ENTRY_KEYWORD && _t.getText() == "CfgAssembly")
                    {
                        _t = EnterEntry(entry);
                        paramClass.cfgAssembly = new AstUShort(ReadRule(ref _t, number));
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        if (count >= 1) break;
                        throw new antlr.NoViableAltException(_t);
                    }
                    count++;
                }
                eds.ParamClass = paramClass;
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Reads GroupN entries in order and stops at the first node that is not one. An empty
        /// section is accepted, and a non-group entry is neither stored nor reported.
        /// </summary>
        public void groups_section(antlr.collections.AST _t)
        {
            try
            {
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    int num;
                    if (_t.Type == ENTRY_KEYWORD && IsNumbered(_t.getText(), "Group", out num))
                    {
                        antlr.collections.AST entry = _t;
                        _t = EnterEntry(entry);
                        GroupEntry group = new GroupEntry(num);
                        group_entry(_t, group);
                        eds.GroupsSection.Add(group);
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Stores a new IoInfo in eds.IoInfoSection and fills it, needing at least one entry. Each
        /// of the five info keys reads three numbers and replaces its field only when info_field
        /// returned an entry, so a malformed one leaves that field as it was. InputN and OutputN
        /// entries are appended in file order.
        /// </summary>
        public void io_info_section(antlr.collections.AST _t)
        {
            IoInfo.InfoEntry info;
            IoInfo ioInfo = eds.IoInfoSection = new IoInfo();
            int num;
            try
            {
                int count = 0;
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD)
                    {
                        if (count >= 1) break;
                        throw new antlr.NoViableAltException(_t);
                    }
                    antlr.collections.AST entry = _t;
                    string key = entry.getText();
                    if (key == "Default")
                    {
                        _t = EnterEntry(entry);
                        ioInfo._Default = new AstUShort(ReadRule(ref _t, number));
                        _t = entry.getNextSibling();
                    }
                    else if (key == "PollInfo")
                    {
                        _t = EnterEntry(entry);
                        info = info_field(_t);
                        // info is null when info_field reported an error.
                        if (info != null) ioInfo._PollInfo = info;
                        _t = entry.getNextSibling();
                    }
                    else if (key == "StrobeInfo")
                    {
                        _t = EnterEntry(entry);
                        info = info_field(_t);
                        if (info != null) ioInfo._StrobeInfo = info;
                        _t = entry.getNextSibling();
                    }
                    else if (key == "MulticastPollInfo")
                    {
                        _t = EnterEntry(entry);
                        info = info_field(_t);
                        if (info != null) ioInfo._MultiCast = info;
                        _t = entry.getNextSibling();
                    }
                    else if (key == "COSInfo")
                    {
                        _t = EnterEntry(entry);
                        info = info_field(_t);
                        if (info != null) ioInfo._CosInfo = info;
                        _t = entry.getNextSibling();
                    }
                    else if (key == "CyclicInfo")
                    {
                        _t = EnterEntry(entry);
                        info = info_field(_t);
                        if (info != null) ioInfo._CyclicInfo = info;
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "Input", out num))
                    {
                        _t = EnterEntry(entry);
                        ioInfo.Input.Add(connect_field(_t, num));
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "Output", out num))
                    {
                        _t = EnterEntry(entry);
                        ioInfo.Output.Add(connect_field(_t, num));
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        unknown_key(_t, ioInfo);
                        _t = retTree_;
                    }
                    count++;
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Reads Param, ProxyParam and ProxiedParam entries as lists of strings into the linear
        /// enum lists of ParamsSection. The loop ends at the first node that is not one of these
        /// entries, without storing or reporting it, and zero entries are accepted.
        /// </summary>
        public void enumpar_section(antlr.collections.AST _t)
        {
            try
            {
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD) break;
                    antlr.collections.AST entry = _t;
                    string key = entry.getText();
                    int num;
                    if (IsNumbered(key, "Param", out num))
                    {
                        _t = EnterEntry(entry);
                        EnumEntry enumEntry = new EnumEntry(entry, num);
                        linear_enum_fields(_t, enumEntry);
                        eds.ParamsSection.LinearEnums.Add(enumEntry);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxyParam", out num))
                    {
                        _t = EnterEntry(entry);
                        EnumEntry enumEntry = new EnumEntry(entry, num);
                        linear_enum_fields(_t, enumEntry);
                        eds.ParamsSection.LinearProxyEnums.Add(enumEntry);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxiedParam", out num))
                    {
                        _t = EnterEntry(entry);
                        EnumEntry enumEntry = new EnumEntry(entry, num);
                        linear_enum_fields(_t, enumEntry);
                        eds.ParamsSection.LinearProxiedEnums.Add(enumEntry);
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Stores any entry as an UnknownKey: the keyword node plus its value list read by fields.
        /// AddValue receives the first value node, or null when the entry has no children; the
        /// other values remain its siblings in the tree. The cursor then moves to the entry's
        /// sibling, so the section loop carries on with the next entry.
        /// </summary>
        public void unknown_key(antlr.collections.AST _t, IHaveUnknownKeys section)
        {
            try
            {
                antlr.collections.AST entry = _t;
                antlr.collections.AST keyNode = _t == ASTNULL ? null : _t;
                match(_t, ENTRY_KEYWORD);
                _t = _t.getFirstChild();
                UnknownKey unknownKey = new UnknownKey(keyNode);
                unknownKey.AddValue(ReadRule(ref _t, fields));
                section.AddUnknownKey(unknownKey);
                _t = entry.getNextSibling();
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Accepts one INT, XINT or BINT node. The value int_number returns is not used here;
        /// callers keep the node instead.
        /// </summary>
        public void number(antlr.collections.AST _t)
        {
            int_number(_t);
        }

        /// <summary>
        /// Accepts a single YES or NO node. Anything else, including the end of the entry, throws
        /// to the caller.
        /// </summary>
        public void yes_no(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type != YES && _t.Type != NO)
                throw new antlr.NoViableAltException(_t);
            match(_t, _t.Type);
            retTree_ = _t.getNextSibling();
        }

        /// <summary>
        /// Reads a rack as five numbers (vendor, product type, product code, major and minor
        /// revision), then up to three positions that may only be EMPTY. After the third EMPTY
        /// comes any run of numbers as legal slots. For example, INT×5, EMPTY, EMPTY, EMPTY, INT 2,
        /// INT 3 gives LegalSlots 2 and 3. A number in the sixth position raises
        /// NoViableAltException, which is reported and ends the rack.
        /// </summary>
        public void rack_fields(antlr.collections.AST _t, RackFields node)
        {
            try
            {
                node.vendorID = new AstUShort(ReadRule(ref _t, number));
                node.prodType = new AstUShort(ReadRule(ref _t, number));
                node.prodCode = new AstUShort(ReadRule(ref _t, number));
                node.majorRev = new AstByte(ReadRule(ref _t, number));
                node.minorRev = new AstByte(ReadRule(ref _t, number));
                if (FieldFollows(ref _t, EmptyOnly)) ReadToken(ref _t, EMPTY);
                if (FieldFollows(ref _t, EmptyOnly)) ReadToken(ref _t, EMPTY);
                if (FieldFollows(ref _t, EmptyOnly))
                {
                    ReadToken(ref _t, EMPTY);
                    for (;;)
                    {
                        if (_t == null) _t = ASTNULL;
                        // The slot list ends at the first non-number node or at the end of the
                        // entry.
                        if (!IsOneOf(_t.Type, NumberTokens)) break;
                        node.LegalSlots.Add(new AstUShort(ReadRule(ref _t, number)));
                    }
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// A query needs exactly STRING, number, number, STRING. A missing or wrong value stops
        /// reading there, and the later fields are not assigned.
        /// </summary>
        public void query_fields(antlr.collections.AST _t, QueryFields node)
        {
            try
            {
                node.path = new AstString(ReadToken(ref _t, STRING));
                node.service = new AstUShort(ReadRule(ref _t, number));
                node.length = new AstUShort(ReadRule(ref _t, number));
                node.def = new AstString(ReadToken(ref _t, STRING));
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Adds each AssemN, ProxyAssemN and ProxiedAssemN entry to eds in file order and keeps
        /// every other keyword on AssemblySection, until a node that is not an entry. ProxiedAssem
        /// entries use the same reader as Assem, because assem_fields accepts a ProxiedAssemNode
        /// where it takes an AssemNode.
        /// </summary>
        protected void assembly_keywords(antlr.collections.AST _t)
        {
            try
            {
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != ENTRY_KEYWORD) break;
                    antlr.collections.AST entry = _t;
                    string key = entry.getText();
                    int num;
                    if (IsNumbered(key, "Assem", out num))
                    {
                        _t = EnterEntry(entry);
                        AssemNode assem = new AssemNode(num);
                        assem_fields(_t, assem);
                        eds.Add(assem);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxyAssem", out num))
                    {
                        _t = EnterEntry(entry);
                        ProxyAssemNode assem = new ProxyAssemNode(num);
                        proxy_assem_fields(_t, assem);
                        eds.Add(assem);
                        _t = entry.getNextSibling();
                    }
                    else if (IsNumbered(key, "ProxiedAssem", out num))
                    {
                        _t = EnterEntry(entry);
                        ProxiedAssemNode assem = new ProxiedAssemNode(num);
                        assem_fields(_t, assem);
                        eds.Add(assem);
                        _t = entry.getNextSibling();
                    }
                    else
                    {
                        unknown_key(_t, eds.AssemblySection);
                        _t = retTree_;
                    }
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Reads name and path (STRING or EMPTY) and size (number or EMPTY), which must all be
        /// present. Optional parts follow: a descriptor, a position that may only be EMPTY, and,
        /// after a further EMPTY, the member list. The entry may end after any optional part, so
        /// members appear only when both EMPTY positions before them are present.
        /// </summary>
        public void assem_fields(antlr.collections.AST _t, AssemNode assem)
        {
            try
            {
                assem.name = new OptString(ReadRule(ref _t, opt_string));
                assem.path = new OptString(ReadRule(ref _t, opt_string), AssemNode.InstanceAttribute3);
                assem.size = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) assem.descriptor = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, EmptyOnly)) ReadToken(ref _t, EMPTY);
                if (FieldFollows(ref _t, EmptyOnly))
                {
                    ReadToken(ref _t, EMPTY);
                    ReadMembers(ref _t, assem);
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Uses the same layout as assem_fields, but each value may also be a MODULE node. After
        /// the member list, a MODULE_MEMBER_LIST node becomes a member of its own, and more
        /// ordinary members may follow it.
        /// </summary>
        public void proxy_assem_fields(antlr.collections.AST _t, ProxyAssemNode assem)
        {
            try
            {
                assem.name = new ModuleOptString(ReadRule(ref _t, mod_string));
                assem.path = new ModuleOptString(ReadRule(ref _t, mod_string), AssemNode.InstanceAttribute3);
                assem.size = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) assem.descriptor = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, EmptyOnly)) ReadToken(ref _t, EMPTY);
                if (FieldFollows(ref _t, EmptyOnly))
                {
                    ReadToken(ref _t, EMPTY);
                    ReadMembers(ref _t, assem);
                    // Members read before and after the MODULE_MEMBER_LIST node end up in one
                    // list, in order.
                    if (FieldFollows(ref _t, ModuleMemberListOnly))
                    {
                        assem.Members.Add(new AssemNode.Member(ReadToken(ref _t, MODULE_MEMBER_LIST)));
                        ReadMembers(ref _t, assem);
                    }
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// A Param entry has twelve required leading fields in fixed order. Reserve, descriptor and
        /// data size are numbers. Link path size is a number or EMPTY, link path is STRING or
        /// EMPTY, and data type is a string or integer. Then come three STRING texts, and minimum,
        /// maximum and default as param_value. Nine trailing numeric fields follow, each optional
        /// and each allowed to be EMPTY; once the entry ends, all later ones are left unassigned.
        /// </summary>
        public void param_fields(antlr.collections.AST _t, ParamNode param)
        {
            try
            {
                param.Reserve = new OptInt(ReadRule(ref _t, number));
                param.linkPathSize = new OptByte(ReadRule(ref _t, opt_number));
                param.linkPath = new OptString(ReadRule(ref _t, opt_string));
                param.descriptor = new OptUShort(ReadRule(ref _t, number));
                param.dataType = new OptString(ReadRule(ref _t, string_int));
                param.dataSize = new OptByte(ReadRule(ref _t, number));
                param.parameterName = new OptString(ReadToken(ref _t, STRING));
                param.unitsString = new OptString(ReadToken(ref _t, STRING));
                param.helpString = new OptString(ReadToken(ref _t, STRING));
                // Minimum, maximum and default accept a number, FLOAT or STRING. Their Quotes flag
                // is cleared after each is created, unlike the three text fields above.
                param.minimumValue = new OptString(ReadRule(ref _t, param_value));
                param.minimumValue.Quotes = false;
                param.maximumValue = new OptString(ReadRule(ref _t, param_value));
                param.maximumValue.Quotes = false;
                param.defaultValue = new OptString(ReadRule(ref _t, param_value));
                param.defaultValue.Quotes = false;
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingMultiplier = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingDivider = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingBase = new OptUShort(ReadRule(ref _t, opt_number));
                // scalingOffset is the one trailing field wrapped in OptShort instead of
                // OptUShort.
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingOffset = new OptShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.multiplierLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.divisorLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.baseLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.offsetLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.decimalPrecision = new OptByte(ReadRule(ref _t, opt_number));
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Uses the same field order as param_fields, but every field is optional and each may be a
        /// MODULE node as well as its usual values. The FieldFollows checks only let the entry end
        /// between fields; a value of the wrong kind in any position throws, is reported, and ends
        /// the entry.
        /// </summary>
        public void proxy_param_fields(antlr.collections.AST _t, ProxyParamNode param)
        {
            try
            {
                if (FieldFollows(ref _t, ModNumber)) param.Reserve = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.linkPathSize = new ModuleOptByte(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModString)) param.linkPath = new ModuleOptString(ReadRule(ref _t, mod_string));
                if (FieldFollows(ref _t, ModNumber)) param.descriptor = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModStringInt)) param.dataType = new ModuleOptString(ReadRule(ref _t, mod_string_int));
                if (FieldFollows(ref _t, ModNumber)) param.dataSize = new ModuleOptByte(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModString)) param.parameterName = new ModuleOptString(ReadRule(ref _t, mod_string));
                if (FieldFollows(ref _t, ModString)) param.unitsString = new ModuleOptString(ReadRule(ref _t, mod_string));
                if (FieldFollows(ref _t, ModString)) param.helpString = new ModuleOptString(ReadRule(ref _t, mod_string));
                // Minimum, maximum and default go through mod_param_value, so MODULE, EMPTY,
                // numbers, FLOAT and STRING are all accepted.
                if (FieldFollows(ref _t, ModParamValue))
                {
                    param.minimumValue = new ModuleOptString(ReadRule(ref _t, mod_param_value));
                    param.minimumValue.Quotes = false;
                }
                if (FieldFollows(ref _t, ModParamValue))
                {
                    param.maximumValue = new ModuleOptString(ReadRule(ref _t, mod_param_value));
                    param.maximumValue.Quotes = false;
                }
                if (FieldFollows(ref _t, ModParamValue))
                {
                    param.defaultValue = new ModuleOptString(ReadRule(ref _t, mod_param_value));
                    param.defaultValue.Quotes = false;
                }
                if (FieldFollows(ref _t, ModNumber)) param.scalingMultiplier = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.scalingDivider = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.scalingBase = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.scalingOffset = new ModuleOptShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.multiplierLink = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.divisorLink = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.baseLink = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.offsetLink = new ModuleOptUShort(ReadRule(ref _t, mod_number));
                if (FieldFollows(ref _t, ModNumber)) param.decimalPrecision = new ModuleOptByte(ReadRule(ref _t, mod_number));
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Uses the same field order as param_fields with plain values (no MODULE). All fields are
        /// optional and each may be EMPTY, so the entry may end after any field.
        /// </summary>
        public void proxied_param_fields(antlr.collections.AST _t, ProxiedParamNode param)
        {
            try
            {
                if (FieldFollows(ref _t, NumberOrEmpty)) ReadRule(ref _t, opt_number);
                if (FieldFollows(ref _t, NumberOrEmpty)) param.linkPathSize = new OptByte(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, StringOrEmpty)) param.linkPath = new OptString(ReadRule(ref _t, opt_string));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.descriptor = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, StringIntOrEmpty)) param.dataType = new OptString(ReadRule(ref _t, opt_string_int));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.dataSize = new OptByte(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, StringOrEmpty)) param.parameterName = new OptString(ReadRule(ref _t, opt_string));
                if (FieldFollows(ref _t, StringOrEmpty)) param.unitsString = new OptString(ReadRule(ref _t, opt_string));
                if (FieldFollows(ref _t, StringOrEmpty)) param.helpString = new OptString(ReadRule(ref _t, opt_string));
                if (FieldFollows(ref _t, ParamValueOrEmpty))
                {
                    param.minimumValue = new OptString(ReadRule(ref _t, opt_param_value));
                    param.minimumValue.Quotes = false;
                }
                if (FieldFollows(ref _t, ParamValueOrEmpty))
                {
                    param.maximumValue = new OptString(ReadRule(ref _t, opt_param_value));
                    param.maximumValue.Quotes = false;
                }
                if (FieldFollows(ref _t, ParamValueOrEmpty))
                {
                    param.defaultValue = new OptString(ReadRule(ref _t, opt_param_value));
                    param.defaultValue.Quotes = false;
                }
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingMultiplier = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingDivider = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingBase = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.scalingOffset = new OptShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.multiplierLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.divisorLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.baseLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.offsetLink = new OptUShort(ReadRule(ref _t, opt_number));
                if (FieldFollows(ref _t, NumberOrEmpty)) param.decimalPrecision = new OptByte(ReadRule(ref _t, opt_number));
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Reads value/text pairs until the next node is not a number: INT 0, STRING, INT 1, STRING
        /// gives two elements. A number followed by anything but a STRING throws
        /// MismatchedTokenException, which ends the list after the elements already added.
        /// </summary>
        public void modular_enum_fields(antlr.collections.AST _t, EnumEntry enumEntry)
        {
            try
            {
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (!IsOneOf(_t.Type, NumberTokens)) break;
                    antlr.collections.AST value = ReadRule(ref _t, number);
                    antlr.collections.AST text = ReadToken(ref _t, STRING);
                    enumEntry.Elements.Add(new EnumEntry.Element(value, text));
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Accepts one number or one STRING node. EMPTY is rejected here and accepted only by
        /// opt_string_int.
        /// </summary>
        public void string_int(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (IsOneOf(_t.Type, NumberTokens))
            {
                number(_t);
            }
            else if (_t.Type == STRING)
            {
                match(_t, STRING);
                retTree_ = _t.getNextSibling();
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// A group is a STRING name, one number that is matched but not stored on group, and then
        /// any run of numbers kept as members. For example, STRING, INT 2, INT 10, INT 11 gives
        /// members 10 and 11.
        /// </summary>
        public void group_entry(antlr.collections.AST _t, GroupEntry group)
        {
            try
            {
                group.name = new AstString(ReadToken(ref _t, STRING));
                number(_t);
                _t = retTree_;
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (!IsOneOf(_t.Type, NumberTokens)) break;
                    group.Members.Add(new AstUShort(ReadRule(ref _t, number)));
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Collects consecutive STRING nodes as elements without values. The first other node ends
        /// the list without error.
        /// </summary>
        public void linear_enum_fields(antlr.collections.AST _t, EnumEntry enumEntry)
        {
            try
            {
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    if (_t.Type != STRING) break;
                    enumEntry.Elements.Add(new EnumEntry.Element(ReadToken(ref _t, STRING)));
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Accepts one STRING or EMPTY node. An EMPTY node becomes the field's node and is what the
        /// Opt wrapper receives.
        /// </summary>
        public void opt_string(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type != EMPTY && _t.Type != STRING)
                throw new antlr.NoViableAltException(_t);
            // Matching a node against its own type cannot fail; it only records the node for error
            // positions.
            match(_t, _t.Type);
            retTree_ = _t.getNextSibling();
        }

        /// <summary>
        /// Accepts one INT, XINT, BINT or EMPTY node.
        /// </summary>
        public void opt_number(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (IsOneOf(_t.Type, NumberTokens))
            {
                number(_t);
            }
            else if (_t.Type == EMPTY)
            {
                match(_t, EMPTY);
                retTree_ = _t.getNextSibling();
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// Reads one member in one of two shapes. EMPTY followed by a path item gives a member with
        /// only a target. A size number followed by EMPTY, a number, or one of MemberTargetTokens
        /// gives a member with a size and a target, where EMPTY leaves the target null. For
        /// example, INT 16, PARAM_N gives size node 16 with that target, and INT 8, EMPTY gives a
        /// size with no target.
        /// </summary>
        public void assem_member_item(antlr.collections.AST _t, IContainMembers memberCollection)
        {
            try
            {
                if (_t == null) _t = ASTNULL;
                if (_t.Type == EMPTY)
                {
                    match(_t, EMPTY);
                    _t = _t.getNextSibling();
                    // At the end of the entry the target is ASTNULL, which makes path_item throw,
                    // so no member is added.
                    if (_t == null) _t = ASTNULL;
                    antlr.collections.AST target = _t;
                    path_item(_t);
                    _t = retTree_;
                    memberCollection.Add(new AssemNode.Member(target));
                }
                else if (IsOneOf(_t.Type, NumberTokens))
                {
                    antlr.collections.AST size = ReadRule(ref _t, number);
                    if (_t == null) _t = ASTNULL;
                    antlr.collections.AST target;
                    if (_t.Type == EMPTY)
                    {
                        match(_t, EMPTY);
                        _t = _t.getNextSibling();
                        target = null;
                    }
                    else if (IsOneOf(_t.Type, NumberTokens))
                    {
                        target = ReadRule(ref _t, number);
                    }
                    else if (IsOneOf(_t.Type, MemberTargetTokens))
                    {
                        // The type was already checked against MemberTargetTokens, so this match
                        // only records the node and advances past it.
                        target = ReadToken(ref _t, _t.Type);
                    }
                    else
                    {
                        throw new antlr.NoViableAltException(_t);
                    }
                    memberCollection.Add(new AssemNode.Member(size, target));
                }
                else
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Each mod_ rule accepts a MODULE node in place of the value and otherwise hands the node
        /// to its opt_ counterpart. MODULE, EMPTY and the usual values are therefore all valid.
        /// </summary>
        public void mod_string(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == MODULE)
            {
                match(_t, MODULE);
                retTree_ = _t.getNextSibling();
            }
            else if (IsOneOf(_t.Type, StringOrEmpty))
            {
                opt_string(_t);
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// MODULE, or through opt_number a number or EMPTY.
        /// </summary>
        public void mod_number(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == MODULE)
            {
                match(_t, MODULE);
                retTree_ = _t.getNextSibling();
            }
            else if (IsOneOf(_t.Type, NumberOrEmpty))
            {
                opt_number(_t);
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// A number, a FLOAT or a STRING. EMPTY is rejected here and handled by opt_param_value.
        /// </summary>
        public void param_value(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (IsOneOf(_t.Type, NumberTokens))
            {
                number(_t);
            }
            else if (_t.Type == STRING || _t.Type == FLOAT)
            {
                match(_t, _t.Type);
                retTree_ = _t.getNextSibling();
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// MODULE, or through opt_string_int EMPTY, a number or a STRING.
        /// </summary>
        public void mod_string_int(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == MODULE)
            {
                match(_t, MODULE);
                retTree_ = _t.getNextSibling();
            }
            else if (IsOneOf(_t.Type, StringIntOrEmpty))
            {
                opt_string_int(_t);
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// MODULE, or through opt_param_value EMPTY, a number, FLOAT or STRING.
        /// </summary>
        public void mod_param_value(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == MODULE)
            {
                match(_t, MODULE);
                retTree_ = _t.getNextSibling();
            }
            else if (IsOneOf(_t.Type, ParamValueOrEmpty))
            {
                opt_param_value(_t);
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// EMPTY, or a number or STRING through string_int.
        /// </summary>
        public void opt_string_int(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == EMPTY)
            {
                match(_t, EMPTY);
                retTree_ = _t.getNextSibling();
            }
            else if (IsOneOf(_t.Type, StringIntTokens))
            {
                string_int(_t);
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// EMPTY, or a number, FLOAT or STRING through param_value.
        /// </summary>
        public void opt_param_value(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == EMPTY)
            {
                match(_t, EMPTY);
                retTree_ = _t.getNextSibling();
            }
            else if (IsOneOf(_t.Type, ParamValueTokens))
            {
                param_value(_t);
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        // a field may be left out before a separator, a closing brace or the end of the entry
        private void OptionalField(ref antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (_t.Type == O_CURLY || IsOneOf(_t.Type, ItemTokens))
            {
                field(_t);
                _t = retTree_;
            }
            else if (_t.Type != NULL_TREE_LOOKAHEAD && _t.Type != C_CURLY && _t.Type != EMPTY)
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// Reads a list of fields separated by EMPTY nodes, and any field may be absent. For
        /// example, ITEM, EMPTY, EMPTY, ITEM reads a field, an absent field, and another field. The
        /// list stops at the first node after a field that is not EMPTY, such as C_CURLY inside
        /// braces or the end of the list.
        /// </summary>
        public void fields(antlr.collections.AST _t)
        {
            try
            {
                OptionalField(ref _t);
                for (;;)
                {
                    if (_t == null) _t = ASTNULL;
                    // Each EMPTY node separates two field positions, so n separators mean n + 1
                    // positions.
                    if (_t.Type != EMPTY) break;
                    match(_t, EMPTY);
                    _t = _t.getNextSibling();
                    OptionalField(ref _t);
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Reads exactly three numbers into an InfoEntry. On error it reports the problem and
        /// returns null, and the caller keeps its earlier entry.
        /// </summary>
        public IoInfo.InfoEntry info_field(antlr.collections.AST _t)
        {
            IoInfo.InfoEntry info = null;
            try
            {
                antlr.collections.AST first = ReadRule(ref _t, number);
                antlr.collections.AST second = ReadRule(ref _t, number);
                antlr.collections.AST third = ReadRule(ref _t, number);
                info = new IoInfo.InfoEntry(first, second, third);
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
            return info;
        }

        /// <summary>
        /// Reads three numbers, a STRING name, a number, a path item and an optional trailing
        /// STRING or EMPTY, then builds a ConnectionEntry numbered by the key's suffix. An error
        /// before the constructor call is reported, and null is returned.
        /// </summary>
        public ConnectionEntry connect_field(antlr.collections.AST _t, int num)
        {
            ConnectionEntry connection = null;
            try
            {
                antlr.collections.AST first = ReadRule(ref _t, number);
                antlr.collections.AST second = ReadRule(ref _t, number);
                antlr.collections.AST third = ReadRule(ref _t, number);
                antlr.collections.AST name = ReadToken(ref _t, STRING);
                antlr.collections.AST fifth = ReadRule(ref _t, number);
                antlr.collections.AST path = ReadRule(ref _t, path_item);
                antlr.collections.AST text = null;
                // The trailing text is the only optional part; text stays null when the entry ends
                // after the path.
                if (FieldFollows(ref _t, StringOrEmpty)) text = ReadRule(ref _t, opt_string);
                connection = new ConnectionEntry((uint)num, first, second, third, name, fifth, path, text);
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
            return connection;
        }

        /// <summary>
        /// A number or one of PathTokens, a single node either way.
        /// </summary>
        public void path_item(antlr.collections.AST _t)
        {
            if (_t == null) _t = ASTNULL;
            if (IsOneOf(_t.Type, NumberTokens))
            {
                number(_t);
            }
            else if (IsOneOf(_t.Type, PathTokens))
            {
                match(_t, _t.Type);
                retTree_ = _t.getNextSibling();
            }
            else
            {
                throw new antlr.NoViableAltException(_t);
            }
        }

        /// <summary>
        /// Parses a number node as a long. INT is read as decimal. XINT drops its two-character
        /// prefix and is read in base 16, and BINT does the same in base 2. For example, "0x1F"
        /// gives 31 and "0b101" gives 5.
        /// </summary>
        public long int_number(antlr.collections.AST _t)
        {
            long value;
            if (_t == null) _t = ASTNULL;
            antlr.collections.AST token = _t;
            switch (_t.Type)
            {
                case INT:
                    match(_t, INT);
                    _t = _t.getNextSibling();
                    value = long.Parse(token.getText());
                    break;
                case XINT:
                    match(_t, XINT);
                    _t = _t.getNextSibling();
                    value = Convert.ToInt64(token.getText().Substring("0x".Length), 16);
                    break;
                case BINT:
                    match(_t, BINT);
                    _t = _t.getNextSibling();
                    value = Convert.ToInt64(token.getText().Substring("0b".Length), 2);
                    break;
                default:
                    throw new antlr.NoViableAltException(_t);
            }
            retTree_ = _t;
            return value;
        }

        /// <summary>
        /// A brace opens a nested list (the children of the O_CURLY node). Anything else must be a
        /// single item.
        /// </summary>
        public void field(antlr.collections.AST _t)
        {
            // Nested braces recurse through fields and field, so a brace inside a brace is read
            // the same way at any depth.
            try
            {
                if (_t == null) _t = ASTNULL;
                if (_t.Type == O_CURLY)
                {
                    // The parser makes the braced list the O_CURLY node's children.
                    match(_t, O_CURLY);
                    fields(_t.getFirstChild());
                    // Continues after the whole braced group, regardless of where the nested
                    // fields stopped.
                    _t = _t.getNextSibling();
                }
                else if (IsOneOf(_t.Type, ItemTokens))
                {
                    item(_t);
                    _t = retTree_;
                }
                else
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Consumes one node of any ItemTokens type. Other types are reported and skipped through
        /// Recover.
        /// </summary>
        public void item(antlr.collections.AST _t)
        {
            try
            {
                if (_t == null) _t = ASTNULL;
                if (!IsOneOf(_t.Type, ItemTokens))
                    throw new antlr.NoViableAltException(_t);
                match(_t, _t.Type);
                _t = _t.getNextSibling();
            }
            catch (antlr.RecognitionException ex)
            {
                _t = Recover(ex, _t);
            }
            retTree_ = _t;
        }

        /// <summary>
        /// Bit data for tokenSet_0_, the set ReadMembers tests to decide whether another member
        /// follows.
        /// </summary>
        private static long[] mk_tokenSet_0_()
        {
            long[] data = { 140737539211264L, 0L };
            return data;
        }

        /// <summary>
        /// Printable names indexed by token type; index 19 holds "INT" for INT = 19. The
        /// constructor hands this array to antlr, so a new token type needs a name at its own index
        /// here.
        /// </summary>
        public static readonly string[] tokenNames_ = new string[] {
            "\"<0>\"",
            "\"EOF\"",
            "\"<2>\"",
            "\"NULL_TREE_LOOKAHEAD\"",
            "\"FLOAT\"",
            "\"TIME\"",
            "\"DATE\"",
            "\"InputSlotMask0\"",
            "\"InputSlotMask1\"",
            "\"OutputSlotMask0\"",
            "\"OutputSlotMask1\"",
            "\"ConfigSlotMask0\"",
            "\"ConfigSlotMask1\"",
            "\"VendorSpecificField\"",
            "\"COMMA\"",
            "\"SEMI\"",
            "\"O_CURLY\"",
            "\"C_CURLY\"",
            "\"Ziffer\"",
            "\"INT\"",
            "\"Identifier\"",
            "\"FLOAT_TAIL\"",
            "\"EXPONENT\"",
            "\"HEX_DIGIT\"",
            "\"XINT\"",
            "\"BINT\"",
            "\"FLOAT_NAN\"",
            "\"ESC\"",
            "\"LSTRING\"",
            "\"STRING\"",
            "\"ASSEM_N\"",
            "\"PROXYASSEM_N\"",
            "\"PARAM_N\"",
            "\"MODULE\"",
            "\"MODULE_MEMBER_LIST\"",
            "\"ExternalID\"",
            "\"InputSlotMask\"",
            "\"OutputSlotMask\"",
            "\"ConfigSlotMask\"",
            "\"YES\"",
            "\"NO\"",
            "\"ControlNet\"",
            "\"DeviceNet\"",
            "\"EtherNetIP\"",
            "\"SL_COMMENT\"",
            "\"WS\"",
            "\"NEWLINE\"",
            "\"EMPTY\"",
            "\"SECTION\"",
            "\"ENTRY_KEYWORD\"",
            "\"EQUALS\"",
            "\"PROXYPARAM_N\""
        };

        /// <summary>
        /// Built from mk_tokenSet_0_ when the class is initialised. Membership is tested by token
        /// type number.
        /// </summary>
        public static readonly antlr.collections.impl.BitSet tokenSet_0_ = new antlr.collections.impl.BitSet(mk_tokenSet_0_());
    }
}

#pragma warning restore 168
