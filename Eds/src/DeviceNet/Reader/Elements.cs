/*
 * Builds the ordered list of fields that make up a STRUCT type from an XML schema, and checks
 * parsed struct children against it by position. The constructor reads each "field" element up to
 * the closing "type" element, and each Element reads its own type, needed flags, values and help.
 * Check and CheckLink take the child's index within the struct. CheckRequired reports every field
 * from a given index onward, so callers pass the number of children actually present. CheckStrLen
 * ties a numeric field to a string node elsewhere and compares the number with the count of words
 * in that string.
 */
using System;
using System.Collections;
using System.Xml;

namespace Eds.DeviceNet.Reader {
  public class Elements : ArrayList {
    public Elements(XmlTextReader reader) {
      // The loop stops on the closing </type> tag and leaves the reader there for the caller. Each
      // Element constructor reads through to its own </field> before this loop reads on.
      while(reader.NodeType != XmlNodeType.EndElement || reader.Name != "type") {
        if (reader.Name == "field") Add(reader);
        reader.Read();
      }
    }

    private void Add(XmlTextReader reader) {
      base.Add(new Element(reader));
    }

    public bool Check(MyAST ast, int i) {
      // More children than fields returns false so the caller can report the surplus child;
      // otherwise the child is checked and true is returned.
      if (i >= Count) return false;
      ((Element)this[i]).Check(ast);
      return true;
    }

    public void CheckLink(MyAST ast, int i, string parent) {
      if (i<Count) ((Element)this[i]).CheckLink(ast, parent);
    }

    /// <summary>
    /// Fields from index i upward had no child, and each of them that is required reports itself
    /// missing.
    /// </summary>
    public void CheckRequired(string parent, int i) {
      while (i < Count) ((Element) this[i++]).CheckRequired(parent);
    }

    public class Element : IStandard, IStandardValues, IEditAble {
      string type;
      string help;
      string name;
      string strlen;

      bool bRequired;
      bool bConditional;
      bool bOptional;

      ValueList values;

      public Element(XmlTextReader reader) {
        name = reader["Name"];
        // Fields default to required. A "needed" element clears this, then applies at most one of
        // conditional, optional or required, tested in that order.
        bRequired = true;
        // The reader starts on the <field> element and reads until </field>, acting only on start
        // elements inside it.
        while(reader.NodeType != XmlNodeType.EndElement || reader.Name != "field") {
          reader.Read();
          if (reader.NodeType != XmlNodeType.Element) continue;
          switch (reader.Name) {
            case "type":
                type = reader["Name"];
                break;
            case "needed":
                bRequired = false;
                if (reader["conditional"] != null) bConditional = Convert.ToBoolean(reader["conditional"]);
                else if (reader["optional"] != null) bOptional = Convert.ToBoolean(reader["optional"]);
                else if (reader["required"] != null) bRequired = Convert.ToBoolean(reader["required"]);
                // strlen names the string node whose word count this field's number must equal; it
                // may contain "$Name".
                if (reader["strlen"] != null) strlen = reader["strlen"];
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


      public void Check(MyAST ast) {
        // An EMPTY node marks an empty field; it is an error only when the field is required.
        if (ast.Type != EdsReaderParserTokenTypes.EMPTY) ast.CheckType(type);
        else if (bRequired) ast.SetError(ChkMsg.MsgId.Expecting, name);
        // Description is set even when an error was recorded above.
        ast.Description = this;
      }

      public void CheckLink(MyAST ast, string parent) {
        CheckStrLen(ast, parent);
      }

      private void CheckStrLen(MyAST ast, string parent) {
        if (strlen != null) {
          // Example: strlen "Foo$Name.Bar" with parent "X" gives specifier "Name", trailer ".Bar"
          // and reference "FooX.Bar"; without a period the trailer is empty.
          int dollarIndex = strlen.IndexOf('$');
          string strReference = strlen;
          if (dollarIndex != -1) {
            string strSpecifier;
            string strTrailer;
            int strPeriod = strlen.IndexOf('.', dollarIndex);
            if (strPeriod == -1) { strSpecifier = strlen.Substring(dollarIndex + 1); strTrailer = ""; }
            else { strSpecifier = strlen.Substring(dollarIndex + 1,strPeriod-1-dollarIndex); strTrailer = strlen.Substring(strPeriod); }

            switch (strSpecifier) {
              case "Name":
                strReference = strlen.Substring(0,dollarIndex) + parent + strTrailer;
                break;
              default:
                // An unknown specifier throws instead of recording an error on the node.
                throw new Exception(string.Format(RM.GetString("err.unknownSpecifier"),strlen));
            }
          }   
               
          MyAST val = MyAST.Find(strReference);
          if (val == null) { ast.SetError(ChkMsg.MsgId.Expecting, strReference); return; }
          // The referenced node must have token type 29, otherwise ExpectingString is reported.
          if (val.Type != 29) { ast.SetError(ChkMsg.MsgId.ExpectingString); return; }

          try {
            int num = Convert.ToInt32(ast.getText());
            int sum = 0;
            int len;
            int strLen;
            string str = val.getText().Trim(new char [] {'"'});

            // Counts runs of letters and digits separated by whitespace. Example: "ab c1" gives
            // run "ab" (sum 1), then the trimmed rest "c1" (sum 2) fills the string and ends the
            // loop. A run that starts with any other character stops the check with ExpectingChar
            // on the string node, and an empty string counts 0.
            for (;;) {
              str = str.Trim();
              strLen = str.Length;
              if (strLen == 0) break;
              for (len = 0; len < strLen && char.IsLetterOrDigit(str, len); ++len) {
              }
              if (len == 0) {
                val.SetError(ChkMsg.MsgId.ExpectingChar,new string(str[len],1)); return;
              }
              ++sum;
              if (len == strLen) break;
              str = str.Substring(len);
            }

            // The error carries the counted number of words, not the declared one.
            if (num != sum) ast.SetError(ChkMsg.MsgId.ExpectingStringLen,sum.ToString());
          }
          catch (Exception e) {
            // A field text that is not an integer lands here as an Exception message.
            ast.SetError(ChkMsg.MsgId.Exception,e.Message);
          }
        }

      }

      /// <summary>
      /// Called through Elements.CheckRequired for fields with no child; parent is the full name of
      /// the struct entry node, e.g. "Section.Entry".
      /// </summary>
      public void CheckRequired(string parent) {
        if (bRequired) {
          MyAST par = MyAST.Find(parent);
          par.SetError(ChkMsg.MsgId.Expecting,parent + "." + name);
        }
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
          return "Element";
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
      /// Struct fields offer nothing to add and cannot be removed through the editor.
      /// </summary>
      string [] IEditAble.CanAdd (MyAST ast) {
        return null;
      }

      bool IEditAble.CanRemove (MyAST ast) {
        return false;
      }

      MyAST IEditAble.Add (MyAST ast) {
        return null;
      }

      void IEditAble.Remove (MyAST ast) {
      }

      #endregion
    }
  }
}
