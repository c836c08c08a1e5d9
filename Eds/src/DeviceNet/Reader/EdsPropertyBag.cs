/*
 * Property-grid view of a section or entry node. Init registers rows whose display names come from
 * localized resources, and OnGetValue answers each row by comparing the requested name with those
 * same resource strings, so every row needs a distinct localized name. The errors row is added
 * only when the node has errors and shows just the first one; the enums row is added only when
 * GetEnums returns a list.
 */
using System;
using System.ComponentModel;
using ControlsBase;
using System.Resources;
using System.Reflection;

namespace Eds.DeviceNet.Reader {
	public class EdsPropertyBag : ControlsBase.CanPropertyBag {
        protected MyAST theAst;
        public MyAST TheAst {
	        get {
		        return theAst;
	        }
        }

        protected ResourceManager lr =
            new ResourceManager("SysaTix.Local", Assembly.GetExecutingAssembly());

        public EdsPropertyBag(MyAST ast) {
	        theAst = ast;
	        Init();
        }

        void Init() {
	        // The first argument is the row's display name; OnGetValue matches on exactly these
	        // strings.
	        Properties.Add(new PropertySpec(RM.GetString("properties.ast"), typeof(string), RM.GetString("properties.misc"), string.Empty, null));
	        Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.name"), null));
	        Properties.Add(new PropertySpec(RM.GetString("properties.help"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.help"), null));
	        if (theAst.ErrorCount > 0) {
		        PropertySpec item = new PropertySpec(RM.GetString("properties.errors"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.errors"), null);
		        // Read-only so the grid cannot edit the diagnostic text.
		        item.ReadOnly = true;
		        Properties.Add(item);
	        }
	        string[] enums = theAst.GetEnums();
	        if (enums != null) {
		        PropertySpec item = new PropertySpec(RM.GetString("properties.enums"), typeof(string[]), RM.GetString("properties.misc"), RM.GetString("properties.desc.enums"), null);
		        item.ReadOnly = true;
		        Properties.Add(item);
	        }
        }

        protected override void OnGetValue(PropertySpecEventArgs e) {
	        // The ast row shows the parser's token name followed by the numeric type in
	        // parentheses, as in NAME(n).
	        if (e.Property.Name == RM.GetString("properties.ast"))
		        e.Value = EdsReaderParser.tokenNames_[((antlr.BaseAST)theAst).Type] + "(" + ((antlr.BaseAST)theAst).Type + ")";
	        else if (e.Property.Name == RM.GetString("properties.name"))
		        e.Value = theAst.GetName();
	        else if (e.Property.Name == RM.GetString("properties.help"))
		        e.Value = theAst.GetHelp();
	        else if (e.Property.Name == RM.GetString("properties.errors"))
		        e.Value = theAst.GetError(0);
	        else if (e.Property.Name == RM.GetString("properties.enums"))
		        e.Value = theAst.GetEnums();
        }

        protected override void OnSetValue(PropertySpecEventArgs e) {
        }

        public override void SetColumnValue(int column, string text) {
        }
    }
}
