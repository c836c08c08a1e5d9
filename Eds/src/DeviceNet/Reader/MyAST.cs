/*
 * Parse-tree node for EDS files that carries its source position, attached comments, a semantic
 * description, and lists of errors and warnings. Unless bNextIsEmpty is set, constructing a node
 * registers it with CommentManager, which returns the comments gathered before it and later routes
 * following comments to it through Add. Nodes form sibling chains headed by the static Root, and
 * Find, FindParent, FindPrecedessor and Remove all walk from there. Validation routines record
 * ChkMsg errors on nodes rather than throwing, and the property bags read those errors back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using antlr;
using antlr.collections;
using EdsParserTokenTypes = Eds.DeviceNet.Reader.EdsReaderParserTokenTypes;

namespace Eds.DeviceNet.Reader {
	public class MyAST : antlr.CommonAST {
		/// <summary>
		/// One-shot switch: when set, the next constructed node skips comment registration and
		/// clears the switch.
		/// </summary>
		public static bool bNextIsEmpty;
		/// <summary>
		/// Head of the top-level sibling chain; every tree search starts here.
		/// </summary>
		public static MyAST Root;

		public MyAST()
			: base() {
			if (bNextIsEmpty) {
				bNextIsEmpty = false;
			} else {
				// SetActAST hands over comments collected before this node, or null if there are
				// none, and makes this node the target for comments that follow.
				myComments = CommentManager.Instance.SetActAST(this);
			}
		}

		public override void initialize(Token t) {
			line = t.getLine();
			column = t.getColumn();
			base.initialize(t);
		}

		public int Line {
			get {
				return line;
			}
		}

		public int Column {
			get {
				return column;
			}
		}

		int line = -1;
		int column = -1;

		public MyAST getFirstChild() {
			return (MyAST)base.getFirstChild();
		}

		public MyAST getNextSibling() {
			return (MyAST)base.getNextSibling();
		}

		/// <summary>
		/// With the separator, comments "a" and "b" give "--&gt; a|b|"; without it they give "ab";
		/// with no comments the result is an empty string.
		/// </summary>
		public string getComments(bool bWithSeparator) {
			if (myComments == null || myComments.Count == 0)
				return "";
			string comments = "";
			for (int i = 0; i < myComments.Count; i++)
				comments += myComments[i].Text + (bWithSeparator ? "|" : "");

			return (bWithSeparator ? "--> " : "") + comments;
		}

		public string Comment {
			get {
				if (myComments == null || myComments.Count == 0)
					return string.Empty;
				StringBuilder bld = new StringBuilder();
				for (int i = 0; i < myComments.Count; i++) {
					if (i > 0)
						bld.Append('\n');
					bld.Append(myComments[i].Text);
				}
				return bld.ToString();
			}
		}

		/// <summary>
		/// Keeps only comments from lines above the node, joined by newlines; returns null rather
		/// than an empty string when none qualify.
		/// </summary>
		public string CommentBefore {
			get {
				if (myComments == null || myComments.Count == 0)
					return null;
				string ret = null;
				for (int i = 0; i < myComments.Count; i++)
					if (myComments[i].Line < this.Line) {
						if (ret == null)
							ret = "";
						else
							ret += "\n";
						ret += myComments[i].Text;
					}

				return ret;

			}
		}

		public string CommentAfter {
			get {
				if (myComments == null || myComments.Count == 0)
					return null;
				string ret = null;
				for (int i = 0; i < myComments.Count; i++)
					if (myComments[i].Line == this.Line) {
						if (ret == null)
							ret = "";
						else
							ret += "\n";
						ret += myComments[i].Text;
					}

				return ret;

			}
		}

		public void Add(string text, int line, int col) {
			if (myComments == null)
				myComments = new Comments();
			myComments.Add(text, line, col);
		}

		public void Add(Comments collect) {
			if (myComments == null)
				myComments = new Comments();
			myComments.Add(collect);
		}

		public void SetError(ChkMsg.MsgId id) {
			SetError(id, null, null);
		}
		public void SetError(ChkMsg.MsgId id, string msg) {
			SetError(id, msg, null);
		}

		/// <summary>
		/// Errors accumulate in order; nothing replaces or deduplicates an earlier one.
		/// </summary>
		public void SetError(ChkMsg.MsgId id, string msg1, string msg2) {
			if (errors == null)
				errors = new ChkMsgList();
			errors.Add(new ChkMsg(id, msg1, msg2));
		}

		public int ErrorCount {
			get {
				return (errors != null) ? errors.Count : 0;
			}
		}

		/// <summary>
		/// Checks this node and, recursively, its children, but not its own later siblings.
		/// </summary>
		public bool HasAnyErrors {
			get {
				if (ErrorCount > 0)
					return true;
				for (MyAST n = (MyAST)this.getFirstChild(); n != null; n = (MyAST)n.getNextSibling()) {
					if (n.HasAnyErrors)
						return true;
				}
				return false;
			}
		}

		public string GetError(int i) {
			if (errors == null || i >= errors.Count)
				return "";
			return errors[i].Message;
		}

		public ChkMsg.MsgId GetErrorId(int i) {
			if (errors == null || i >= errors.Count)
				return ChkMsg.MsgId.None;
			return errors[i].Id;
		}

		/// <summary>
		/// Uses the Exception id, whose format is a bare {0}, so the message is shown exactly as
		/// given.
		/// </summary>
		public void SetWarning(string msg) {
			if (warnings == null)
				warnings = new ChkMsgList();
			warnings.Add(new ChkMsg(ChkMsg.MsgId.Exception, msg, null));
		}

		public int WarningCount {
			get {
				return (warnings != null) ? warnings.Count : 0;
			}
		}

		public bool HasAnyWarnings {
			get {
				if (WarningCount > 0)
					return true;
				for (MyAST n = (MyAST)this.getFirstChild(); n != null; n = (MyAST)n.getNextSibling()) {
					if (n.HasAnyWarnings)
						return true;
				}
				return false;
			}
		}

		public string GetWarning(int i) {
			if (warnings == null || i >= warnings.Count)
				return "";
			return warnings[i].Message;
		}

		public ControlsBase.CanPropertyBag GetPropertyBag() {
			// Sections and entry keywords get the generic bag; every other node gets the value bag
			// that CheckBoxTypeEditor works with.
			if (this.Type == EdsParserTokenTypes.SECTION || this.Type == EdsParserTokenTypes.ENTRY_KEYWORD)
				return new EdsPropertyBag(this);
			return new EdsValuePropertyBag(this);
		}

		public Type GetTypeEditor() {
			if (Description is IStandardValues && ((IStandardValues)Description).Values != null)
				return typeof(CheckBoxTypeEditor);
			return null;
		}

		public IStandard Description {
			get {
				return description;
			}
			set {
				description = value;
			}
		}

		public string Category {
			get {
				// A description's category wins; otherwise the node type picks a localized
				// fallback.
				if (Description != null)
					return Description.Category;
				switch (this.Type) {
					case AstToEdsTokenTypes.SECTION:
						return RM.GetString("cat.section");
					case AstToEdsTokenTypes.ENTRY_KEYWORD:
						return RM.GetString("cat.entry");
					default:
						return RM.GetString("cat.element");
				}
			}
		}

		public bool CanInsert {
			get {
				// Nodes without an editable description are always insertable; otherwise CanAdd
				// must return a non-null result.
				if (Description == null || !(Description is IEditAble))
					return true;
				return ((IEditAble)Description).CanAdd(this) != null;
			}
		}

		public bool CanRemove {
			get {
				if (Description == null || !(Description is IEditAble))
					return true;
				return ((IEditAble)Description).CanRemove(this);
			}
		}

		// Return an added Node
		public MyAST Add() {
			if (CanInsert == false)
				return null;
			// Walks to the last node of this sibling chain; the new node is appended there, not
			// directly after this one.
			MyAST n = this;
			MyAST l = null;
			while (n != null) {
				l = n;
				n = (MyAST)n.getNextSibling();
			}
			if (l == null)
				return null;
			MyAST add;
			// An editable description builds the new node; without one only sections can be added,
			// as a fresh section tree, and any other type returns null with the tree unchanged.
			if (Description != null && Description is IEditAble) {
				IEditAble ed = (IEditAble)Description;
				add = ed.Add(this);
			} else {
				switch (this.Type) {
					case EdsParserTokenTypes.SECTION:
						add = Sections.Section.MakeNewSectionAst();
						break;
					default:
						return null;
				}
			}
			l.setNextSibling(add);
			return (MyAST)add;
		}

		public void Remove() {
			if (CanRemove == false)
				return;
			// The description is notified first, while the node is still linked; then its children
			// are dropped and the node is unlinked.
			if (Description != null && this.Description is IEditAble) {
				IEditAble ed = (IEditAble)this.Description;
				ed.Remove(this);
			}
			this.removeChildren();
			// If this node heads the tree, Root moves to its next sibling; FindParent and
			// FindPrecedessor then find nothing, so no further unlinking happens.
			if (this == Root)
				Root = (MyAST)Root.getNextSibling();
			MyAST parent = (MyAST)FindParent();
			// For the first child of its parent, the parent's child pointer skips the node;
			// otherwise the previous sibling's next pointer does.
			if (parent != null && parent.getFirstChild() == this)
				parent.setFirstChild(this.getNextSibling());
			else {
				MyAST n = (MyAST)FindPrecedessor();
				if (n != null)
					n.setNextSibling(this.getNextSibling());
			}
		}

		public string GetName() {
			// Sections are named by their text, and entries by their text unless the description
			// marks the entry unique, in which case the description's name is used; other nodes
			// take the description's name, or "Unknown" without one.
			switch (this.Type) {
				case AstToEdsTokenTypes.SECTION:
					return this.getText();
				case AstToEdsTokenTypes.ENTRY_KEYWORD:
					if (Description == null || !((Entries.Entry)Description).IsEntryUnique)
						return this.getText();
					break;
			}
			if (Description == null)
				return "Unknown";
			return Description.Name;
		}

		public string GetHelp() {
			if (Description == null)
				return "";
			return Description.Help;
		}

		public string[] GetEnums() {
			if (this.Type != AstToEdsTokenTypes.ENTRY_KEYWORD || Description == null || !(Description is Entries.Entry))
				return null;
			return ((Entries.Entry)Description).GetEnums(this);
		}

		/// <summary>
		/// Resolves a dotted path one level at a time: for "A.B" it scans Root's sibling chain for
		/// a node named A, then A's children for B. Any missing level returns null.
		/// </summary>
		public static MyAST Find(string required) {
			string req = required;
			MyAST n = Root;
			while (true) {
				int period = req.IndexOf('.');
				string subreq = (period == -1) ? req : req.Substring(0, period);
				while (n != null) {
					if (n.GetName() == subreq) {
						if (period == -1)
							return n;
						req = req.Substring(period + 1);
						n = (MyAST)n.getFirstChild();
						break;
					}
					n = (MyAST)n.getNextSibling();
				}
				if (n == null)
					return null;
			}
		}

		/// <summary>
		/// Runs a depth-first search of every top-level subtree; returns null for top-level nodes,
		/// and the cost grows with the size of the tree.
		/// </summary>
		public MyAST FindParent() {
			for (MyAST n = Root; n != null; n = (MyAST)n.getNextSibling()) {
				MyAST p = GetParent(n, this);
				if (p != null)
					return p;
			}
			return null;
		}
		static private MyAST GetParent(MyAST root, MyAST ast) {
			for (MyAST n = (MyAST)root.getFirstChild(); n != null; n = (MyAST)n.getNextSibling()) {
				if (n == ast)
					return root;
				MyAST p = GetParent(n, ast);
				if (p != null)
					return p;
			}
			return null;
		}

		/// <summary>
		/// Returns null when this node is first in its sibling chain or is not found there.
		/// </summary>
		public MyAST FindPrecedessor() {
			MyAST n = FindFirstChild();
			while (n != null) {
				MyAST next = (MyAST)n.getNextSibling();
				if (next == this)
					return n;
				n = next;
			}
			return null;
		}

		MyAST FindFirstChild() {
			MyAST p = FindParent();
			return p == null ? Root : p.getFirstChild();
		}

		// type is the EDS data type of the value
		// it can have the form a UINT, or and ARRAY OF STRUCT OF LSTRING
		// we just check what type "STRUCT OF" contains and call the right
		// check routine
		public void CheckType(string type) {
			// An unrecognised type name records UnknownType with that name; ANY accepts every
			// value, and WORD accepts INT, XINT or BINT tokens.
			switch (type) {
				case "UINT":
				case "USINT":
				case "INT":
					if (this.Type != EdsParserTokenTypes.INT)
						SetError(ChkMsg.MsgId.ExpectingInt);
					break;
				case "FLOAT":
					if (this.Type != EdsParserTokenTypes.FLOAT && this.Type != EdsParserTokenTypes.FLOAT_NAN)
						SetError(ChkMsg.MsgId.ExpectingFloat);
					break;
				case "WORD":
					if (this.Type != EdsParserTokenTypes.BINT && this.Type != EdsParserTokenTypes.XINT && this.Type != EdsParserTokenTypes.INT)
						SetError(ChkMsg.MsgId.ExpectingXInt);
					break;
				case "STRING":
					if (this.Type != EdsParserTokenTypes.STRING)
						SetError(ChkMsg.MsgId.ExpectingString);
					break;
				case "STRINGI":
					CheckStringInternational();
					break;
				case "DATE":
					if (this.Type != EdsParserTokenTypes.DATE)
						SetError(ChkMsg.MsgId.ExpectingDate);
					break;
				case "TIME_OF_DAY":
					if (this.Type != EdsParserTokenTypes.TIME)
						SetError(ChkMsg.MsgId.ExpectingTime);
					break;
				case "ANY":         // means any value (used in assembly class definitions)
					break;
				default:
					SetError(ChkMsg.MsgId.UnknownType, type);
					break;
			}
		}

		// internationalized strings are more complicated to check
		// the value can be provided in two different formats:
		//    STRINGI		5		digits
		//    STRINGI		5		English	Germany
		//    STRINGI		5		{
		//                               { English	Germany },
		//                               { English UK	Germany }
		//                             }
		private void CheckStringInternational() {
			// bValid is set only on the full success path, so the finally block records
			// ExpectingStringInternational for early returns, for detected errors and for any
			// exception, such as a missing element or a non-numeric count.
			bool bValid = false;
			try {
				if (this.Type != EdsParserTokenTypes.O_CURLY || base.getNumberOfChildren() == 0)
					return;

				MyAST child = getFirstChild();
				MyAST number = child;

				// get expected number of elements
				int num = System.Convert.ToInt32(number.getText());
				bool foundWrong = false;    // for non structuring show only one message instead of several

				// next is the struct or the single language code
				child = child.getNextSibling();
				while (num > 0 && child != null) {
					int countElements = child.getNumberOfChildren();
					if (child.Type != EdsParserTokenTypes.O_CURLY || countElements == 0)
						return;

					// next is a struct
					MyAST ele = child.getFirstChild();
					// this could either be a string
					if (ele.Type == EdsParserTokenTypes.STRING) {
						// A string-led entry has 4 elements: code string, structure value,
						// character set and text string.
						if (countElements != 4)
							// sigle line so only give the number and stop execution
						{
							ele.SetError(ChkMsg.MsgId.WrongNumberEles, countElements.ToString());
							break;
						}

						if (ele.getText().Length != 5) {
							ele.SetError(ChkMsg.MsgId.ExpectingLangCode);
							foundWrong = true;
						}

					}
					// or an int
					else if (ele.Type == EdsParserTokenTypes.INT) {
						// An INT-led entry spells the code as three INTs, so it has 6 elements in
						// total.
						if (countElements != 6)
							// multi line version, only give the number and stop execution
						{
							ele.SetError(ChkMsg.MsgId.WrongNumberEles,
								countElements.ToString());
							break;
						}

						ele = ele.getNextSibling();

						if (ele.Type != EdsParserTokenTypes.INT) {
							ele.SetError(ChkMsg.MsgId.ExpectingLangCode);
							foundWrong = true;
						}

						ele = ele.getNextSibling();

						if (ele.Type != EdsParserTokenTypes.INT) {
							ele.SetError(ChkMsg.MsgId.ExpectingLangCode);
							foundWrong = true;
						}
					}
					// or something is wrong
					else {
						ele.SetError(ChkMsg.MsgId.ExpectingLangCode);
						break;
					}

					// there are 4 possible values
					ele = ele.getNextSibling();
					// Accepts only the four structure values listed, written in any integer
					// notation.
					if (ele.Type == EdsParserTokenTypes.INT ||
					   ele.Type == EdsParserTokenTypes.XINT ||
					   ele.Type == EdsParserTokenTypes.BINT) {
						int iEle = ele.GetNumValue();
						if (iEle != 0xd0 &&
						   iEle != 0xd5 &&
						   iEle != 0xd9 &&
						   iEle != 0xda) {
							ele.SetError(ChkMsg.MsgId.ExpectingStrgStruct, ele.getText());
							foundWrong = true;
						}
					} else {
						ele.SetError(ChkMsg.MsgId.ExpectingStrgStruct, ele.getText());
						foundWrong = true;
					}

					// next member
					ele = ele.getNextSibling();
					if (ele.Type == EdsParserTokenTypes.INT ||
						ele.Type == EdsParserTokenTypes.XINT ||
						ele.Type == EdsParserTokenTypes.BINT) {
						int iEle = ele.GetNumValue();
						// The character set must lie in 4..12 or equal 1000; e.g. 3 or 13 is
						// rejected.
						if ((iEle < 4 || iEle > 12) &&
						   iEle != 1000)
						{
							ele.SetError(ChkMsg.MsgId.ExpectingCharSet, ele.getText());
							foundWrong = true;
						}
					} else {
						ele.SetError(ChkMsg.MsgId.ExpectingCharSet, ele.getText());
						foundWrong = true;
					}

					ele = ele.getNextSibling();
					if (ele.Type != EdsParserTokenTypes.STRING) {
						ele.SetError(ChkMsg.MsgId.ExpectingString);
						foundWrong = true;
					}

					ele = ele.getNextSibling();
					if (ele != null) {
						ele.SetError(ChkMsg.MsgId.Unexpected, this.getText());
						foundWrong = true;
					}

					child = child.getNextSibling();
					--num;
				}

				// The number of entries must match the declared count exactly: with a count of 2,
				// one entry leaves num at 1 and three entries leave a child over, and both cases
				// flag the count node.
				if (num != 0 || child != null)
					number.SetError(ChkMsg.MsgId.ExpectingStringLen, number.getText());
				else
					bValid = !foundWrong;
			} catch {
			} finally {
				if (!bValid)
					SetError(ChkMsg.MsgId.ExpectingStringInternational);
			}
		}

		/// <summary>
		/// Flags only the first later sibling with the same text; earlier siblings and further
		/// duplicates are not checked here.
		/// </summary>
		public void CheckUnique() {
			MyAST un = this.CheckUnique(this.getText());
			if (un != null)
				un.SetError(ChkMsg.MsgId.UniqueName, un.getText());
		}

		MyAST CheckUnique(string name) {
			MyAST n = getNextSibling();
			while (n != null) {
				if (n.getText() == name)
					return n;
				n = n.getNextSibling();
			}
			return null;
		}

		public static int GetNumBase(string text) {
			// Prefixes are case-insensitive and need at least one digit after them, so "0x" alone
			// counts as decimal.
			if (text.Length > 2 && string.Compare(text.Substring(0, 2), "0x", true) == 0)
				return 16;
			if (text.Length > 2 && string.Compare(text.Substring(0, 2), "0b", true) == 0)
				return 2;
			return 10;
		}

		public int GetNumBase() {
			return GetNumBase(this.getText());
		}

		public int GetNumValue() {
			return GetNumValue(this.getText());
		}

		/// <summary>
		/// Hex output is upper case with at least four digits, e.g. 31 gives "0x001F"; binary gives
		/// "0b11111"; any other base gives an empty string.
		/// </summary>
		public static string NumValueToString(int value, int basis) {
			switch (basis) {
				case 16: return "0x" + value.ToString("X04");
				case 10: return value.ToString();
				case 2: return "0b" + System.Convert.ToString(value, 2);
			}
			return string.Empty;
		}

		/// <summary>
		/// E.g. "0x1F" and "0b11111" both give 31, and an empty string gives 0; other text goes
		/// through Convert.ToInt32, which throws on non-numeric input.
		/// </summary>
		public static int GetNumValue(string text) {
			switch (GetNumBase(text)) {
				case 16:
					return System.Convert.ToInt32(text.Substring(2), 16);
				case 2:
					return System.Convert.ToInt32(text.Substring(2), 2);
				default:
					return (text == string.Empty) ? 0 : System.Convert.ToInt32(text);
			}
		}

		/// <summary>
		/// Clears this node, its subtree and every later sibling with their subtrees; called on
		/// Root, it clears the whole tree.
		/// </summary>
		public void ClearError() {
			errors = null;
			warnings = null;
			MyAST n = (MyAST)this.getFirstChild();
			if (n != null)
				n.ClearError();
			n = (MyAST)this.getNextSibling();
			if (n != null)
				n.ClearError();
		}

		/// <summary>
		/// Tries core1, core2 and so on against every name in this node's sibling chain, starting
		/// from its first sibling; e.g. with Param1 taken, core "Param" gives Param2.
		/// </summary>
		public string GetUniqueName(string core) {
			MyAST first = FindFirstChild();
			int num = 1;
			while (true) {
				string new_name = core + num.ToString();
				if (first.getText() != new_name && first.CheckUnique(new_name) == null)
					return new_name;
				num++;
			}
		}

		Comments myComments;
		IStandard description;
		ChkMsgList errors;
		ChkMsgList warnings;

		/// <summary>
		/// ArrayList with a typed indexer, so callers get a ChkMsg without casting.
		/// </summary>
		class ChkMsgList : ArrayList {

			public void Add(ChkMsg msg) {
				base.Add(msg);
			}

			public new ChkMsg this[int i] {
				get {
					return (ChkMsg)base[i];
				}
			}
		}
	}

}
