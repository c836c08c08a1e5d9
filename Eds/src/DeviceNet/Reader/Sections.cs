/*
 * Keeps the section rules loaded from the EDS spec XML and checks a parsed AST against them. Check
 * resets every section's Available flag, then walks the top-level siblings from MyAST.Root. Each
 * node is matched to a rule by name, and nodes with no rule only get a uniqueness check on their
 * entries. After the walk, each required section that was never seen reports an error on the root.
 * CanInsert then lists the names of sections that are absent.
 */
using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;


namespace Eds.DeviceNet.Reader {
	public class Sections : ArrayList {
		public Sections() {
			// Runs on every construction, before any section is added.
			Entries.Entry.Init(); // Setzt Indexwerte der Typen
		}
		public new Section this[int index] {
			get {
				return (Section)base[index];
			}
			set {
				base[index] = value;
			}
		}
		/// <summary>
		/// Returns the first section whose Name matches, or -1.
		/// </summary>
		int getIndex(string name) {
			for (int i = 0; i < Count; i++)
				if (this[i].Name == name) return i;
			return -1;
		}
		/// <summary>
		/// Returns null for an unknown name; the setter ignores unknown names rather than adding
		/// them.
		/// </summary>
		Section this[string name] {
			get {
				int index = getIndex(name);
				return index == -1 ? null : (Section)base[index];
			}
			set {
				int index = getIndex(name);
				if (index > -1)
					base[getIndex(name)] = value;
			}
		}
		public void Add(XmlTextReader xmlReader) {
			Add(new Section(xmlReader));
		}
		/// <summary>
		/// The section node's uniqueness is checked first. A known section then checks its own
		/// entries, and an unknown one only has its children checked for uniqueness.
		/// </summary>
		void Check(MyAST ast) {
			ast.CheckUnique();
			Section section = this[ast.getText()];
			if (section == null) {
				CheckUniqueEntries(ast.getFirstChild());
			}
			else section.Check(ast);
		}
		/// <summary>
		/// Available is reset first so sections found by an earlier run do not count. CheckRequired
		/// runs only after the whole walk, once every present section has been marked.
		/// </summary>
		public void Check() {
			MyAST ast = MyAST.Root;
			ast.ClearError();
			foreach (Section section in this)
				section.Available = false;
			while (ast != null) {
				Check(ast);
				ast = ast.getNextSibling();
			}
			CheckRequired();
		}
		void CheckUniqueEntries(MyAST ast) {
			while (ast != null) {
				ast.CheckUnique();
				ast = ast.getNextSibling();
			}
		}
		void CheckRequired() {
			foreach (Section section in this)
				section.CheckRequired();
		}
		/// <summary>
		/// Turns tabs and line feeds into spaces, drops carriage returns, collapses runs of spaces
		/// and removes one leading space. Example: "\tA\r\n  B" becomes " A\r   B", then " A   B",
		/// then " A B", then "A B". The double-space loop repeats because a single Replace on three
		/// spaces leaves two.
		/// </summary>
		internal static string SetHelpString(string help) {
			while (help.IndexOf('\t') != -1)
				help = help.Replace('\t', ' ');
			while (help.IndexOf('\n') != -1)
				help = help.Replace('\n', ' ');
			while (help.IndexOf('\r') != -1)
				help = help.Replace("\r", "");
			while (help.IndexOf("  ") != -1)
				help = help.Replace("  ", " ");
			if (help.Length > 0 && help[0] == ' ') return help.Substring(1);
			return help;
		}
		internal static void WriteLine(string text) {
		}
		/// <summary>
		/// Names of sections not marked Available by the most recent Check.
		/// </summary>
		internal ArrayList CanInsert() {
			ArrayList ret = new ArrayList();
			foreach (Section section in this)
				if (!section.Available) ret.Add(section.Name);
			return ret;
		}

		public class Section : IStandard, IEditAble {
			string name;
			string help;
			bool bUnique;
			bool bAvailable;
			bool bRequired;
			bool bConditional;
			bool bOptional;
			Entries entries;

			/// <summary>
			/// Expects the reader to be on a section element with a Name attribute. Sections
			/// default to required and unique. Child elements are read until the closing section
			/// tag, and the final Read moves past it. A needed element clears required, then reads
			/// only the first of its conditional, optional or required attributes that is present.
			/// </summary>
			public Section(XmlTextReader xmlReader) {
				name = xmlReader["Name"];
				entries = new Entries();
				// Set Defaults
				bRequired = true;
				bUnique = true;

				xmlReader.ReadStartElement("section");
				// Only the section end tag stops the loop, so nested end tags are stepped over.
				while (xmlReader.NodeType != XmlNodeType.EndElement || xmlReader.Name != "section") {
					if (xmlReader.NodeType == XmlNodeType.Element) {
						switch (xmlReader.Name) {
						case "entry":
							Add(xmlReader, name);
							break;
						case "unique":
							bUnique = Convert.ToBoolean(xmlReader["all"]);
							break;
						case "help":
							help = SetHelpString(xmlReader.ReadString());
							break;
						case "needed":
							bRequired = false;
							if (xmlReader["conditional"] != null) {
								bConditional = Convert.ToBoolean(xmlReader["conditional"]);
								break;
							}
							else
								if (xmlReader["optional"] != null) bOptional = Convert.ToBoolean(xmlReader["optional"]);
								else
									if (xmlReader["required"] != null) bRequired = Convert.ToBoolean(xmlReader["required"]);
							break;
						}
					}
					xmlReader.Read();
				}
				xmlReader.Read();
			}
			public string Name {
				get { return name; }
			}
			public string Help {
				get {
					return help;
				}
			}
			#region sction
			public string Category {
				get { return "Section"; }
			}
			#endregion

			public void Add(XmlTextReader reader, string section) {
				entries.Add(reader, section);
			}
			internal bool Available {
				get { return bAvailable; }
				set { bAvailable = value; }
			}
			/// <summary>
			/// Marks the section present and attaches itself to the node as Description. Every
			/// child entry is checked before required entries are tested, so entries that appear
			/// are counted.
			/// </summary>
			public void Check(MyAST astSection) {
				WriteLine("Section: " + name);
				bAvailable = true;
				astSection.Description = this;
				for (MyAST thisEntry = astSection.getFirstChild(); thisEntry != null; thisEntry = thisEntry.getNextSibling()) {
					entries.Check(thisEntry, name);
				}
				entries.CheckRequired(name);
			}
			/// <summary>
			/// The error goes on the root node because a missing section has no node of its own.
			/// </summary>
			public void CheckRequired() {
				if (!bAvailable) {
					if (bRequired) MyAST.Root.SetError(ChkMsg.MsgId.Expecting, name);
				}
			}
			#region IEditAble Members

			/// <summary>
			/// Offers every absent section, plus a new name that is unique in the tree.
			/// </summary>
			string[] IEditAble.CanAdd(MyAST ast) {
				ArrayList list = Standard.Instance.CanInsert();
				list.Add(ast.GetUniqueName("NewSection"));
				return (string[])list.ToArray(typeof(string));
			}

			bool IEditAble.CanRemove(MyAST ast) {
				return !bRequired;
			}

			MyAST IEditAble.Add(MyAST ast) {
				return MakeNewSectionAst();
			}
			/// <summary>
			/// Builds an unattached node with the text NewSection and type 48.
			/// </summary>
			internal static MyAST MakeNewSectionAst() {
				MyAST ast = new MyAST();
				ast.setText("NewSection");
				ast.setType(48);
				return ast;
			}

			void IEditAble.Remove(MyAST ast) {
				MyAST parent = ast.FindParent();
			}

			#endregion
			#region IEditSectionList Members
			public bool CanRemove {
				get { return !bRequired; }
			}
			#endregion
			/// <summary>
			/// Returns null when there is no entry list.
			/// </summary>
			public ArrayList CanInsertEntry(MyAST entry) {
				if (entries == null) return null;
				else
					return entries.CanInsert(entry);
			}
		}
	}
}


/* vim: set sw=4 ts=4 cin expandtab: */
