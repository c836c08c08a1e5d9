/*
 * Holds the entry definitions of one schema section and checks parsed entry nodes against them. A
 * node's text selects its Entry through Contains, which accepts the bare name, or the name with a
 * numeric prefix (id) or a numeric suffix (index); the first match in list order wins. Entry.Check
 * validates one node: uniqueness, id against the device vendor code, index order, then struct
 * fields via Elements or a run of values, then section-specific rules. The vendor code and the
 * last index per "section.entry" are static and shared by all entries. The Device VendCode entry
 * must therefore be checked before id entries compare against it. Once nodes are checked,
 * CheckRequired reports required entries never seen.
 */
using System;
using System.Collections;
using System.Xml;

namespace Eds.DeviceNet.Reader {
  public class Entries : ArrayList {

    public Entry this [int index] {
      get { return ((Entry)base[index]); }
      set { base[index] = value; }
    }

    /// <summary>
    /// Linear search by Contains, so the first matching definition wins.
    /// </summary>
    private int getIndex(string name) {
      for (int i=0; i<base.Count;++i ) if (this[i].Contains(name)) return i;
      return -1;
    }

    /// <summary>
    /// The getter returns null for an unknown key, and the setter ignores one.
    /// </summary>
    public Entry this [string name] {
      get { int idx =  getIndex(name); return idx == -1 ? null : (Entry)base[idx]; }
      set { int idx = getIndex(name); if (idx != -1) base[idx] = value; }
    }

    public void Add (XmlTextReader reader, string section) {
      base.Add(new Entry(reader, section));
    }

    /// <summary>
    /// The node text is the key; a key no definition accepts is reported as Unexpected.
    /// </summary>
    public void Check(MyAST ast, string section) {
      Entry entry = this[ast.getText()];
      if (entry == null) {
        ast.SetError(ChkMsg.MsgId.Unexpected,ast.getText());
        return;
      }
      entry.Check (ast, section);
    }

    public void CheckRequired(string parent) {
      MyAST section = MyAST.Find(parent);
      foreach (Entry val in this) val.CheckRequired(parent, section);
    }

    /// <summary>
    /// A section without definitions returns null, which CanAdd treats as free-form; otherwise each
    /// entry adds its suggested names.
    /// </summary>
    public ArrayList CanInsert (MyAST entry) {
      if (Count == 0) return null;
      ArrayList result = new ArrayList();
      
      foreach (Entry val in this) val.CanInsert(result, entry);
      return result;
    }


    /// <summary>
    /// Entry implements section entry
    /// </summary>
    public class Entry : IStandard, IStandardValues, IEditAble {
      /// <summary>
      /// Maps "section.name" of each indexed entry to the last index checked; static, so shared by
      /// every Entry.
      /// </summary>
      static Hashtable nIndices;
      /// <summary>
      /// Set by the Device section's VendCode entry and read by entries with an id prefix. Each
      /// constructor resets it to 0.
      /// </summary>
      static int nVendorCode;

      string name;
      string requires;
      string type;
      string help;
      
      bool bOptional;
      bool bRequired;
      bool bConditional;
      bool hasID;
      bool hasIdx;
      bool ascending;
      bool bAvailable;
      
      int nArray;

      ValueList values;
      Elements elements;

      public Entry(XmlTextReader reader, string section) {

        name = reader["Name"];
        bRequired = true;
        ascending = true;
        nArray = 1;
        nVendorCode = 0;
        
        // The id, index and ascending attributes are tested on every node the reader visits,
        // starting with the <entry> element itself.
        while(reader.NodeType != XmlNodeType.EndElement || reader.Name != "entry") {
          if (reader["id"] != null) hasID = Convert.ToBoolean(reader["id"]);
          if (reader["index"] != null) {
            hasIdx = Convert.ToBoolean(reader["index"]);
            if (hasIdx) {
              if (nIndices == null) nIndices = new Hashtable();
              // Hashtable.Add throws on a duplicate key, so building the same section entry twice
              // without Init fails. The starting value 0 makes the first ascending index expected
              // 1.
              nIndices.Add(section+"."+name,0);
            }

          }
          if (reader["ascending"] != null) ascending = Convert.ToBoolean(reader["ascending"]);
          reader.Read();
          if (reader.NodeType != XmlNodeType.Element) continue;
          switch (reader.Name) {
            case "type":
              type = reader["Name"];	
              // The Elements constructor consumes the field list up to </type>.
              if (type == "STRUCT") elements = new Elements(reader);
              // nArray is the number of values expected, 1 by default. With -1, (uint)nArray is
              // uint.MaxValue, so every value is taken and the count check at the end is skipped.
              if (reader["Array"] != null) nArray = Convert.ToInt32(reader["Array"]);
              break;
            case "needed":
              bRequired = false;
              if (reader["conditional"] != null) bConditional = Convert.ToBoolean(reader["conditional"]);
              else if (reader["optional"] != null) bOptional = Convert.ToBoolean(reader["optional"]);
              else if (reader["required"] != null) bRequired = Convert.ToBoolean(reader["required"]);
              if (reader["requires"] != null) requires = reader["requires"];
              break;
            case "values":
              values = new ValueList(reader, false);
              break;
            case "help":
              help = Sections.SetHelpString(reader.ReadString());
              break;
          }

        }
    

      }

      /// <summary>
      /// Drops the index table, including its keys, so entries must be built again before Check
      /// uses it.
      /// </summary>
      public static void Init() {
        nIndices=null;
      }

      public bool IsEntryUnique { get { return !hasID && !hasIdx; } }


      public void Check(MyAST ast, string section) {
        ast.CheckUnique();

        if (hasID) {
          // GetID gives 0 for no prefix and negative codes for no match, so only real positive ids
          // are compared.
          int id = GetID(ast.getText());
          if (id > 0 && id != nVendorCode) ast.SetWarning(string.Format(RM.GetString("vendorCodeDiffersFromDeviceVendCode"),nVendorCode));
        }

        if (hasIdx) {
          string fullname = section + "." + name;
          int idx = GetIdx(ast.getText());
          // When ascending, each index must be exactly the previous one plus one, e.g. Param4
          // after Param3. Otherwise it only has to increase.
          if (ascending) {
            if (idx != (int)nIndices[fullname]+1) ast.SetError(ChkMsg.MsgId.IndexOrder,((int)nIndices[fullname]).ToString());
          }
          else {
            if (idx <= (int)nIndices[fullname]) ast.SetError(ChkMsg.MsgId.IndexAscending,((int)nIndices[fullname]).ToString());
          }
          // The index is stored even after an error, so the next node is compared with this one.
          nIndices[fullname] = idx;
        }

        ast.Description = this;

        // The first pass checks children by position, then missing required fields are reported
        // from the count found, then each child's strlen link is checked.
        if (type == "STRUCT") {
          MyAST entry = ast.getFirstChild();
          if (entry == null) { ast.SetError(ChkMsg.MsgId.ExpectingStruct,ast.getText()); return; }
          int i=0;
          for (;entry != null; entry = entry.getNextSibling()) {
            if (!elements.Check(entry, i++)) ast.SetError(ChkMsg.MsgId.Unexpected,entry.getText());
          }
          elements.CheckRequired(section+"."+ast.GetName(),i);
          entry = ast.getFirstChild();
          i=0;
          for (;entry != null; entry = entry.getNextSibling()) {
            elements.CheckLink(entry, i++, ast.getText());
          }
        }
        else {
          MyAST val = ast.getFirstChild();
          if (val == null) { ast.SetError(ChkMsg.MsgId.ExpectingValue,ast.getText()); return; }
          MyAST entry;
          if ((entry=val.getFirstChild()) != null) ast.SetError(ChkMsg.MsgId.Unexpected,ast.getText()+"."+val.getText()+"."+entry.getText());
          uint cnt=0;
          // Example: nArray 3 with 2 values ends at cnt 2, val null and reports "Array[2]". With 4
          // values it stops at cnt 3, and the fourth value is reported as Unexpected.
          for (;cnt < (uint)nArray && val != null; ++cnt) {
            val.Description = this;
            val.CheckType(type);
            if ((entry=val.getFirstChild()) != null) ast.SetError(ChkMsg.MsgId.Unexpected,ast.getText()+"."+val.getText()+"."+entry.getText());
            val = val.getNextSibling();
          }

          if (val != null) ast.SetError(ChkMsg.MsgId.Unexpected,ast.getText()+"."+ val.getText());
          if (cnt != nArray && nArray != -1) ast.SetError(ChkMsg.MsgId.Expecting,"Array["+cnt.ToString()+ "]");
        }
   
        // Extra checks for three sections; every other section has none.
        switch (section) {
          case "Device":
            SetVendorID(ast);
            break;
          case "Params":
            CheckEnums(ast);
            break;
          case "ParamClass":
            CheckParamCount(ast);
            break;
        }

        CheckRequiresOther(ast, section);
        // Marks the entry as present for CheckRequired and CanInsert; nothing here resets it.
        bAvailable = true;
      }

      /// <summary>
      /// Only parameters with a matching EnumPar node are checked. The Data Type must be
      /// enumerable, and the number of enum strings must be Maximum − Minimum + 1 (e.g. 0 to 3
      /// needs 4). Each enum string is checked for uniqueness.
      /// </summary>
      static void CheckEnums(MyAST ast) {
        MyAST enumPar = MyAST.Find("EnumPar."+ast.getText());
        if (enumPar == null) return;
        if (!Standard.Enumerable(FieldValueInt(ast,"Data Type"))) ast.SetError(ChkMsg.MsgId.ExpectingEnum);
        else {
          int enumLen = FieldValueInt(ast,"Maximum Value") - FieldValueInt(ast,"Minimum Value") + 1;
          if (enumLen != enumPar.getNumberOfChildren()) enumPar.SetError(ChkMsg.MsgId.WrongEnumCount,ast.GetName(),enumLen.ToString());
          for (enumPar = enumPar.getFirstChild();enumPar != null;enumPar = enumPar.getNextSibling()) {
            enumPar.CheckUnique();
          }
        }
      }

      /// <summary>
      /// The MaxInst value must equal the number of children of the Params node.
      /// </summary>
      void CheckParamCount(MyAST ast) {
        if (name != "MaxInst") return;
        MyAST paramCount = MyAST.Find("Params");
        if (paramCount != null && paramCount.getNumberOfChildren() != FieldValueInt(ast,"MaxInst")) ast.SetError(ChkMsg.MsgId.WrongParamCount,paramCount.getNumberOfChildren().ToString());
      }

      void SetVendorID(MyAST ast) {
        if (name == "VendCode") {
          try {
            // A missing child or a non-numeric value is ignored, which keeps the previous code.
            nVendorCode = Convert.ToInt32( ast.getFirstChild().getText());
          }
          catch {}
        }
      }
      /// <summary>
      /// Answers only for the node registered as Params.&lt;name&gt;, returning the texts of
      /// EnumPar.&lt;name&gt;'s children, or null.
      /// </summary>
      public string [] GetEnums(MyAST ast) {
        MyAST val = MyAST.Find("Params."+ast.getText());
        if (val != ast) return null;
        val = MyAST.Find("EnumPar."+ast.getText());
        if (val == null) return null;
        int count = val.getNumberOfChildren();
        string [] enums = new string[count];
        val = val.getFirstChild();
        int i=0;
        for (;val != null; val = val.getNextSibling()) {
          enums[i++] = val.getText();
        }
        if (i != count) return null;
        return enums;
      }

      /// <summary>
      /// Finds the child whose description has this name, and treats an EMPTY value as 0. An
      /// exception during the search shows a message box and then falls through to the
      /// element-not-found throw.
      /// </summary>
      static int FieldValueInt(MyAST ast, string element) {
        try {
          for (MyAST val = ast.getFirstChild(); val != null; val = val.getNextSibling()) {
            if (val.Description.Name == element) {
              if (val.Type == EdsReaderParserTokenTypes.EMPTY) {
                return 0;
              }
              return val.GetNumValue();
            }
          }
        }
        catch (Exception e) {
          System.Windows.Forms.MessageBox.Show(e.Message);
        }

        throw new Exception(string.Format(RM.GetString("err.elementNotFound"),element));
      }

      public void CheckRequired(string parent, MyAST section) {
        // A required entry that Check never reached is reported on the section node.
        if (!bAvailable) if (bRequired) section.SetError(ChkMsg.MsgId.Expecting,parent + "." + name);
      }

      /// <summary>
      /// requires names a node that must exist. A trailing "$Name" becomes the entry text, e.g.
      /// "EnumPar.$Name" for Param1 becomes "EnumPar.Param1". Nothing may follow "$Name".
      /// </summary>
      void CheckRequiresOther(MyAST entry, string parent) {
        if (requires == null) return;

        string reqParent = requires;
        
        int dollarIndex;
        if ((dollarIndex=requires.IndexOf('$')) != -1) {
          string strSpecifier = requires.Substring(dollarIndex+1);

          switch (strSpecifier) {
            case "Name":
              reqParent = requires.Substring(0,dollarIndex)+entry.getText();
              break;
            default:
              throw new Exception(string.Format(RM.GetString("err.unknownProperty"),strSpecifier));
          }

        }
        if (MyAST.Find(reqParent) == null) { 
          MyAST val = MyAST.Find(parent + "." + entry.getText());
          val.SetError(ChkMsg.MsgId.Expecting,reqParent); 
        }
        
      }

      /// <summary>
      /// Parses the text before the first occurrence of name, e.g. name "Param": "12Param" gives
      /// 12, "Param" gives 0, "xParam" gives -2 and no occurrence gives -1.
      /// </summary>
      int GetID(string key) {
        int id = key.IndexOf(name);
        if (id == -1) return -1;
        if (id > 0) {
          try {
            return Convert.ToInt32(key.Substring(0,id));
          }
          catch {
            return -2;
          }
        }
        else return 0;
      }

      /// <summary>
      /// Parses the text after the name, e.g. "Param5" gives 5, "Param" gives 0, "Paramx" gives -2
      /// and no occurrence gives -1.
      /// </summary>
      int GetIdx(string key) {
        int idx = key.IndexOf(name);
        if (idx == -1) return -1;
        if (idx + name.Length < key.Length) {
          if (key == "ProdTypeStr" && name == "ProdType") return -1;  // cheap code
          try {
            return Convert.ToInt32(key.Substring(idx+name.Length));
          }
          catch {
            return -2;
          }
        }
        else return 0;
      }

      /// <summary>
      /// A key equal to the name matches at once. Otherwise a numeric prefix is allowed only for id
      /// entries, and index entries need a numeric suffix. Example with name "Param" and index:
      /// "Param7" matches, "Param7x" and "12Param7" without id do not.
      /// </summary>
      public bool Contains (string key) {
        if (Name == key) return true;   // simple non id/idx entry


        switch (GetID(key)) {
          case 0: break;  // no id
          case -1: return false; // no match
          case -2: return false; // not numeric
          default:
            if (!hasID) return false;
            break;
        }

        switch (GetIdx(key)) {
          case 0: if (hasIdx) return false; // no idx 
            break;
          case -1: return false; // no match
          case -2: return false; // not numeric
          default:
            if (!hasIdx) return false;
            break;
        }
        return true;

      }

      #region IStandard Members

      public string Name {
        get {
          return name;
        }
      }

      public string Help {
        get {
          return help;
        }
      }

      public string Category {
        get {
          return "Entry";
        }
      }

      #endregion

      #region IStandardValues Members

      public ArrayList Values {
        get {
          return values; 
        }
      }

      #endregion

      #region IEditAble Members

      /// <summary>
      /// A parent without a description, or a section with no definitions, gets one free "NewEntry"
      /// name. A parent that is not a Section, or an empty suggestion list, gives null.
      /// </summary>
      string [] IEditAble.CanAdd (MyAST ast) {
        MyAST parent = ast.FindParent();
        if (parent == null) return null;

        if (parent.Description == null) {
          string uniqueName = ast.GetUniqueName("NewEntry");
          return new string [] { uniqueName };
        }

        if (!(parent.Description is Sections.Section)) return null;

        Sections.Section section = (Sections.Section)parent.Description;
        ArrayList entries = section.CanInsertEntry(ast);
        if (entries == null) {
          string uniqueName = ast.GetUniqueName("NewEntry");
          return new string [] { uniqueName };
        }
 
        if (entries.Count == 0) return null;
        return (string [])entries.ToArray(typeof(string));
      }

      bool IEditAble.CanRemove (MyAST ast) {
        return CanRemove;
      }

      MyAST IEditAble.Add (MyAST ast) {
        return null;
      }

      void IEditAble.Remove (MyAST ast) {
      }

      /// <summary>
      /// Indexed entries can repeat, so they stay removable even when required.
      /// </summary>
      public bool CanRemove { get { return !bRequired || hasIdx; } }

      #endregion
    

      /// <summary>
      /// Indexed entries always suggest a fresh name built from their own name; others suggest a
      /// placeholder only while absent.
      /// </summary>
      public void CanInsert (ArrayList names, MyAST entry) {
        if (hasIdx) {
          names.Add(entry.GetUniqueName(name));
        }
        else if (!bAvailable) names.Add(entry.GetUniqueName("NewEntry"));
      }


    }
  }
}
