/*
 * Holds a parsed DeviceNet EDS as section objects, writes them back as text, and supplies the
 * value wrappers those sections are built from. DnEds keeps the file, device, optional modular,
 * parameter, group, assembly, optional IO-info and unknown sections. SaveText visits them in a
 * fixed order through one EdsFormatter, and Save writes that text in ISO-8859-1. The Init*Data
 * methods fill a fresh instance for a new rack, linear device or module. AstHandle keeps the
 * comments taken from the parse tree. The AstString, AstUShort, AstByte, AstShort and AstInt
 * subclasses add a typed value, and the integer ones that record a notation let ToString re-emit
 * the value in that notation; each copies itself through a chained Clone.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using antlr;
using antlr.collections;

namespace Eds.DeviceNet
{
	// An EDS file with its sections.
	//
	public class DnEds
	{
		/// <summary>
		/// Parse tree this EDS was read from; it stays null when the parameterless constructor is
		/// used.
		/// </summary>
		Reader.MyAST ast;
		FileSection fileSection = new FileSection();				// Section specific.
		DeviceSection deviceSection = new DeviceSection();			// Section specific.
		/// <summary>
		/// Null unless assigned from inside the assembly; SaveText skips it when null, but
		/// NextRack, InitRackData and InitModuleData dereference it, so it must be set before those
		/// are used.
		/// </summary>
		internal ModularSection modularSection = null;				// Section specific.

		public ParamsSection ParamsSection = new ParamsSection();
		public GroupSection GroupsSection = new GroupSection();
		public AssemblySection AssemblySection = new AssemblySection();
		public IoInfo IoInfoSection = null;

		public Eds.DeviceNet.Collections.UnknownSectionCollection UnknownSections = new Eds.DeviceNet.Collections.UnknownSectionCollection();

		private ParamClass paramClass = null;

		/// <summary>
		/// All EDS text read or written through this class uses this Latin-1 encoding; each access
		/// looks the encoding up again rather than caching it.
		/// </summary>
		public static Encoding Encoding
		{
			get { return Encoding.GetEncoding("iso-8859-1"); }
		}

		public Reader.MyAST Ast
		{
			get { return ast; }
		}

		public FileSection FileSection
		{
			get { return fileSection; }
		}

		public DeviceSection DeviceSection
		{
			get { return deviceSection; }
		}

		public ModularSection ModularSection
		{
			get { return modularSection; }
		}

		public ParamClass ParamClass
		{
			get { return paramClass; }
			set { paramClass = value; }
		}

		
		/// <summary>
		/// The Add and Remove overloads below only forward to the matching node list of the
		/// assembly or parameter section, so a node added here is written out by that section's
		/// Save.
		/// </summary>
		public void Add(AssemNode assem)
		{
			AssemblySection.AssemNodes.Add(assem);

			// No events to listen for...
		}

		public void Remove(AssemNode assem)
		{
			AssemblySection.AssemNodes.Remove(assem);
		}

		private void assem_Modified(object sender, AssemNode.ModifiedArgs args)
		{
		}

		public void Add(ProxyAssemNode proxyAssem)
		{
			AssemblySection.ProxyAssemNodes.Add(proxyAssem);
		}

		public void Remove(ProxyAssemNode proxyAssem)
		{
			AssemblySection.ProxyAssemNodes.Remove(proxyAssem);
		}

		public void Add(ProxiedAssemNode proxiedAssem)
		{
			AssemblySection.ProxiedAssemNodes.Add(proxiedAssem);
		}

		public void Remove(ProxiedAssemNode proxiedAssem)
		{
			AssemblySection.ProxiedAssemNodes.Remove(proxiedAssem);
		}

		public void Add(ParamNode param)
		{
			ParamsSection.ParamNodes.Add(param);
		}

		public void Remove(ParamNode param)
		{
			ParamsSection.ParamNodes.Remove(param);
		}

		public void Add(ProxyParamNode proxyParam)
		{
			ParamsSection.ProxyParamNodes.Add(proxyParam);
		}

		public void Remove(ProxyParamNode proxyParam)
		{
			ParamsSection.ProxyParamNodes.Remove(proxyParam);
		}

		public void Add(ProxiedParamNode ProxiedParam)
		{
			ParamsSection.ProxiedParamNodes.Add(ProxiedParam);
		}

		public void Remove(ProxiedParamNode ProxiedParam)
		{
			ParamsSection.ProxiedParamNodes.Remove(ProxiedParam);
		}

		public DnEds()
		{}

		/// <summary>
		/// Also stores the tree in the static MyAST.Root, which is shared by every instance, so the
		/// most recently constructed DnEds decides its value.
		/// </summary>
		public DnEds(Reader.MyAST ast)
		{
			this.ast = ast;
			Reader.MyAST.Root = ast;
		}

		/// <summary>
		/// Sections are written in a fixed order: file, device, modular, parameter class,
		/// assemblies, parameters, groups, IO info, and the optional ones are left out when null.
		/// Pool.IsLinear decides both how ParamsSection writes itself and whether a trailing
		/// EnumPar block is added. Unknown sections always come last, so text kept from an
		/// unrecognised section moves to the end on every save.
		/// </summary>
		public string SaveText()
		{
			EdsFormatter sw = new EdsFormatter();

			fileSection.Save(sw);
			deviceSection.Save(sw);
			if (modularSection != null)
				modularSection.Save(sw);
			if (paramClass != null)
				paramClass.Save(sw);
			AssemblySection.Save(sw);
			ParamsSection.Save(sw, Pool.IsLinear(this));
			GroupsSection.Save(sw);
			if (IoInfoSection != null)
				IoInfoSection.Save(sw);

			// Finish off for linear EDS:
			if (Pool.IsLinear(this))
			{
				// For a linear EDS a single EnumPar section follows, holding each parameter's enum
				// entries in parameter order, with the parameter's minimum passed to SaveLinear
				// alongside them.
				sw.Section("EnumPar", string.Empty);		// No comment.
				foreach (Eds.DeviceNet.ParamNode pn in ParamsSection.ParamNodes)
					pn.EnumEntry.SaveLinear(sw, pn.MinimumValue);
			}

			foreach (UnknownSection uk in UnknownSections)
				uk.Save(sw);

			return sw.ToString();
		}

		/// <summary>
		/// Overwrites any existing file because append is false; WriteLine adds one line break
		/// after the formatted text.
		/// </summary>
		public void Save(string fileName)
		{
			using (TextWriter tw = new StreamWriter(fileName, false, DnEds.Encoding))
			{
				tw.WriteLine(SaveText());
			}
		}

		
		/// <summary>
		/// Takes the last group's number plus one, so it assumes groups are kept in ascending
		/// number order; groups 0, 1, 2 give 3, and no groups gives 0.
		/// </summary>
		public int NextGroup
		{
			get
			{
				if (GroupsSection.Groups == null || GroupsSection.Groups.Count <= 0)
					return 0;
				GroupEntry g = GroupsSection.Groups[GroupsSection.Groups.Count - 1];
				return g.GrpNumber + 1;
			}
		}
		public ushort NextRack
		{
			get
			{
				if (modularSection.Racks == null || modularSection.Racks.Count <= 0)
					return 0;
				RackFields vid = modularSection.Racks[modularSection.Racks.Count - 1];
				return vid.VendorID;
			}
		}
		/// <summary>
		/// The Next* values below are delegated unchanged to the parameter and assembly sections.
		/// </summary>
		public int NextParam
		{
			get { return ParamsSection.NextParam; }
		}
		public int NextProxyParam
		{
			get { return ParamsSection.NextProxyParam; }
		}
		public int NextProxiedParam
		{
			get { return ParamsSection.NextProxiedParam; }
		}
		public int NextAssem
		{
			get { return AssemblySection.NextAssem; }
		}
		public int NextProxyAssem
		{
			get { return AssemblySection.NextProxyAssem; }
		}
		public int NextProxiedAssem
		{
			get { return AssemblySection.NextProxiedAssem; }
		}

		/// <summary>
		/// Seeds a new rack EDS: vendor from the caller, a localized placeholder product name, the
		/// file section reset through InitNow, and zero slots.
		/// </summary>
		public void InitRackData(ushort vendCode, string vendName)
		{
			DeviceSection.VendCode = vendCode;
			DeviceSection.VendName = vendName;
			DeviceSection.ProdName = RM.GetString("newRack");

			FileSection.InitNow();
			modularSection.Slots = 0;
		}

		/// <summary>
		/// Same as InitRackData but never touches the modular section, so it can run while
		/// modularSection is null.
		/// </summary>
		public void InitLinearData(ushort vendCode, string vendName)
		{
			DeviceSection.VendCode = vendCode;
			DeviceSection.VendName = vendName;
			DeviceSection.ProdName = RM.GetString("newEDS");

			FileSection.InitNow();
		}

		/// <summary>
		/// Derives a module EDS from its rack: vendor, home URL and icon are copied, and the
		/// product code is the rack's plus one, so rack code 100 gives module code 101.
		/// </summary>
		public void InitModuleData(DnEds rackEds)
		{
			DeviceSection.VendCode = rackEds.DeviceSection.VendCode;
			DeviceSection.VendName = rackEds.DeviceSection.VendName;
			DeviceSection.ProdCode = (ushort)(rackEds.DeviceSection.ProdCode + 1);	// Not the rack's own key.
			DeviceSection.ProdName = RM.GetString("newModule");

			FileSection.InitNow();
			FileSection.HomeUrl = rackEds.FileSection.HomeUrl;
			DeviceSection.Icon = rackEds.DeviceSection.Icon;

			// Now do the racks.
			DeviceSection rdng = rackEds.DeviceSection;				// For existing rack
			// The rack's vendor, type, code and revisions become one RackFields entry added to
			// this module's modular section, so the module lists the rack's identity among its
			// racks.
			RackFields rf = new RackFields(rdng.VendCode);
			rf.ProdType = rdng.ProdType;
			rf.ProdCode = rdng.ProdCode;
			rf.MajorRev = rdng.MajRev;
			rf.MinorRev = rdng.MinRev;

			modularSection.Racks.Add(rf);
		}
	}

	/// <summary>
	/// Base class for any EDS element that can hold the optional AST 'handle' info.
	/// </summary>
	public class AstHandle : IHaveAst, ICloneable
	{
		/// <summary>
		/// Comment on the value element itself, and comments around its key taken from the parent
		/// node by AssignAst; null means none was read.
		/// </summary>
		private string eleComment = null;
		private string keyCommentBefore = null;
		private string keyCommentAfter = null;
		/// <summary>
		/// Set once GetParent finds a parent and never cleared afterwards; Clone copies it.
		/// </summary>
		private bool bHasParent = false;

		/// <summary>
		/// A node counts as having a parent only when it is that parent's first child; for any
		/// later child, or a null node, this returns null and leaves bHasParent unchanged, so key
		/// comments are picked up only through the first value of a key.
		/// </summary>
		public Reader.MyAST GetParent(Reader.MyAST ast)
		{
			if (ast == null)						// We are in an array...
				return null;

			Reader.MyAST parent = ast.FindParent();
			// Find out if the element is the first kid...
			if (parent != null && (object)parent.getFirstChild() == (object)ast)
			{
				bHasParent = true;
				return parent;
			}

			return null;
		}

		/// <summary>
		/// Ignores anything that is not a MyAST, null included. The element comment is always
		/// copied; the key comments only when the node is its parent's first child, otherwise any
		/// earlier key comments stay.
		/// </summary>
		public void AssignAst(AST _t)
		{
			if (_t is Reader.MyAST == false || _t == null)
				return;
			Reader.MyAST ast = (Reader.MyAST)_t;
	
			// We'll always assign the element comment.
			// You may/may not care to save it later. 
			Reader.MyAST parent = GetParent(ast);
			eleComment = ast.Comment;
			if (parent != null)
			{
				keyCommentBefore = parent.CommentBefore;
				keyCommentAfter = parent.CommentAfter;
			}
		}

		public string CommentAfterKey
		{
			get { return keyCommentAfter; }
		}

		public string CommentBeforeKey
		{
			get { return (keyCommentBefore == null) ? "" : keyCommentBefore; }
		}
		public string CommentEditKey
		{
			// Joins the key comments for editing: before "A" and after "B" give "A", a line break,
			// then "B"; only after "B" gives "B"; none gives an empty string.
			get	{ return ((keyCommentBefore == null) ? "" : keyCommentBefore + ((keyCommentAfter == null) ? "" : "\n")) + ((keyCommentAfter == null) ? "" : keyCommentAfter); }
			set	
			{
				// An edited comment replaces the before-comment unless only an after-comment
				// exists; in that case the after-comment is replaced. When both exist, the edited
				// text replaces both and is kept before the key.
				if (keyCommentAfter == null || keyCommentBefore != null)
				{
					keyCommentBefore = value;
					keyCommentAfter = null;
				}
				else
					keyCommentAfter = value;
			}
		}

		public string Comment
		{
			get { return (eleComment == null) ? "" : eleComment; }
			set { eleComment = value; }
		}

		public string Text
		{
			// Goes through the virtual ToString, so each subclass shows its value the way it is
			// formatted for output.
			get	{ return ToString(); }
		}

		public bool ParentExists
		{
			get { return bHasParent; }
		}

		#region ICloneable Members

		/// <summary>
		/// Each subclass overrides Clone to create its own type and then calls its protected Clone
		/// overload, which chains to this one to copy the comments and parent flag.
		/// </summary>
		public virtual object Clone()
		{	// For (E/AST)values
			AstHandle clone = new AstHandle();
			Clone(clone);
			return clone;
		}

		protected void Clone(AstHandle clone)
		{
			clone.eleComment = this.eleComment;
			clone.keyCommentBefore = this.keyCommentBefore;
			clone.keyCommentAfter = this.keyCommentAfter;
			clone.bHasParent = this.bHasParent;
		}
		#endregion
	}

	/// <summary>
	/// Wraps a string value; ToString adds double quotes unless noQuotes was given, while the
	/// implicit conversion to string returns the bare text.
	/// </summary>
	class AstString : AstHandle
	{
		protected string astValue;
		protected bool bNoQuotes = false;

		internal virtual string Value
		{
			get { return astValue; }
			set { astValue = value; }
		}

		public AstString()
		{
			astValue = string.Empty;
		}

		public AstString(AST value)
		{
			Init(value);
		}

		public AstString(AST value, bool noQuotes)
		{
			bNoQuotes = noQuotes;
			Init(value);
		}
		public AstString(bool noQuotes) : this()
		{
			bNoQuotes = noQuotes;
		}

		protected void Init(AST value)
		{
			astValue = value.getText();

			AssignAst(value);
		}

		// Just return a string when this object is used in a string context.
		public static implicit operator string(AstString astString)
		{
			return astString.astValue;
		}

		public override string ToString()
		{
			if (bNoQuotes)
				return astValue.ToString();
			else
				return "\"" + astValue + "\"";
		}

		public virtual string GetProp()
		{
			return Value;
		}

		// Returns true if the value set is different from the existing value.
		public virtual bool SetProp(string value)
		{
			string old = Value;
			Value = value;
			return (old != Value);
		}

		/// <summary>
		/// Stored inverted as bNoQuotes, so the default false field means the value is quoted.
		/// </summary>
		public bool Quotes
		{
			get { return (!bNoQuotes);}
			set { bNoQuotes = (!value); }
		}

		#region ICloneable Members

		public override object Clone()
		{	// For (E/AST)values
			AstString clone = new AstString();
			Clone(clone);
			return clone;
		}

		protected void Clone(AstString clone)
		{
			base.Clone(clone);
			clone.astValue = this.astValue;
			clone.bNoQuotes = this.bNoQuotes;
		}
		#endregion
	}

	public class AstUShort : AstHandle
	{
		// Just stores to stringify correctly.
		private enum IntType { Normal, XInt, BInt };

		protected ushort astValue;
		private IntType intType = IntType.Normal;

		public virtual ushort Value
		{
			get { return astValue; }
			set { astValue = value; }
		}

		public AstUShort()
		{
		}

		public AstUShort(AST value)
		{
			Init(value);
		}

		public AstUShort(ushort val)
		{
			astValue = val;
		}

		protected void Init(AST value)
		{
			// Token types 24 and 25 carry a two-character prefix that is cut off before parsing in
			// base 16 or 2, and 19 is parsed as decimal. Any other type leaves the value 0 with
			// Normal notation. Text beyond 65535, such as "70000", throws from the parse.
			switch (value.Type)
			{
				case 19:
					astValue = ushort.Parse(value.getText());
					intType = IntType.Normal;
					break;
				case 24:
					astValue = Convert.ToUInt16(value.getText().Substring("0x".Length), 16);
					intType = IntType.XInt;
					break;
				case 25:
					astValue = Convert.ToUInt16(value.getText().Substring("0b".Length), 2);
					intType = IntType.BInt;
					break;
			}

			AssignAst(value);
		}

		/// <summary>
		/// Writes the value back in the notation it was read in: "0x1F" is read as 31 and written
		/// as "0x1F", but "0x001f" also comes back as "0x1F", since leading zeros and letter case
		/// are not kept.
		/// </summary>
		public override string ToString()
		{
			switch (intType)
			{
				case IntType.Normal:
					return astValue.ToString();
				case IntType.XInt:
					return "0x" + astValue.ToString("X");
				case IntType.BInt:
					return "0b" + Convert.ToString(astValue, 2);
				default:
					return "Error";
			}
		}

		public static implicit operator ushort(AstUShort val)
		{
			return val.astValue;
		}

		public virtual string GetProp()
		{
			return Value.ToString();
		}

		/// <summary>
		/// Unlike ToString this adds no prefix, and Convert gives lowercase hex: 31 with basis 16
		/// gives "1f".
		/// </summary>
		public virtual string GetProp(int basis)
		{
			return Convert.ToString(Value, basis);
		}

		public virtual bool SetProp(ushort value)
		{
			ushort old = Value;
			Value = value;
			return (!(old == value));
		}

		/// <summary>
		/// If the text does not parse, the exception is thrown before Value is assigned, so the old
		/// value stays.
		/// </summary>
		public virtual bool SetProp(string value)
		{
			int old = Value;
			Value = ushort.Parse(value);
			return (!(old == Value));
		}

		/// <summary>
		/// Convert.ToUInt16 accepts only bases 2, 8, 10 and 16; any other basis throws.
		/// </summary>
		public virtual bool SetProp(string value, int basis)
		{
			int old = Value;
			Value = Convert.ToUInt16(value, basis);
			return (!(old == Value));
		}

		#region ICloneable Members
		public override object Clone()
		{	// For (E/AST)values
			AstUShort clone = new AstUShort();
			Clone(clone);
			return clone;
		}

		protected void Clone(AstUShort clone)
		{
			base.Clone(clone);
			clone.astValue = this.astValue;
			clone.intType = this.intType;
		}
		#endregion
	}

	class AstByte: AstHandle
	{
		// Just stores to stringify correctly.
		enum IntType {Normal, XInt, BInt};
		protected byte astValue;
		private IntType intType = IntType.Normal;

		public virtual byte Value
		{
			get { return astValue; }
			set { astValue = value; }
		}

		public AstByte()
		{
		}

		public AstByte(AST value)
		{
			Init(value);
		}

		/// <summary>
		/// Same token handling as AstUShort.Init but limited to 0 to 255, so "0x100" throws.
		/// </summary>
		protected void Init(AST value)
		{
			switch (value.Type)
			{
				case 19:
					astValue = Convert.ToByte(value.getText(), 10);
					intType = IntType.Normal;
					break;
				case 24:
					astValue = Convert.ToByte(value.getText().Substring("0x".Length), 16);
					intType = IntType.XInt;
					break;
				case 25:
					astValue = Convert.ToByte(value.getText().Substring("0b".Length), 2);
					intType = IntType.BInt;
					break;
			}

			AssignAst(value);
		}

		public override string ToString()
		{
			switch (intType)
			{
				case IntType.Normal:
					return astValue.ToString();
				case IntType.XInt:
					return "0x" + astValue.ToString("X");
				case IntType.BInt:
					return "0b" + Convert.ToString(astValue, 2);
				default:
					return RM.GetString("error");
			}
		}

		public static implicit operator byte(AstByte val)
		{
			return val.astValue;
		}

		public virtual bool SetProp(byte value)
		{
			byte old = Value;
			Value = value;

			return (!(old == value));
		}

		#region ICloneable Members
		public override object Clone()
		{	// For (E/AST)values
			AstByte clone = new AstByte();
			Clone(clone);
			return clone;
		}

		protected void Clone(AstByte clone)
		{
			base.Clone(clone);
			clone.astValue = this.astValue;
			clone.intType = this.intType;
		}
		#endregion
	}

	class AstShort : AstHandle
	{
		protected short astValue;

		public virtual short Value
		{
			get { return astValue; }
			set { astValue = value; }
		}

		public AstShort()
		{
		}

		public AstShort(AST value)
		{
			Init(value);
		}

		/// <summary>
		/// Accepts only decimal text and records no notation, so ToString always writes plain
		/// decimal.
		/// </summary>
		protected void Init(AST value)
		{
			astValue = Convert.ToInt16(value.getText(), 10);

			AssignAst(value);
		}

		public override string ToString()
		{
			return astValue.ToString();
		}

		public static implicit operator short(AstShort val)
		{
			return val.Value;
		}

		#region ICloneable Members
		public override object Clone()
		{	// For (E/AST)values
			AstShort clone = new AstShort();
			Clone(clone);
			return clone;
		}

		protected void Clone(AstShort clone)
		{
			base.Clone(clone);
			clone.astValue = this.astValue;
		}
		#endregion
	}

	class AstInt : AstHandle
	{
		protected int astValue;

		public virtual int Value
		{
			get { return astValue; }
			set { astValue = value; }
		}

		public AstInt()
		{
		}

		public AstInt(AST value)
		{
			Init(value);
		}

		protected void Init(AST value)
		{
			// Assigns through the virtual Value setter, unlike the other Init methods, so a
			// subclass override of Value sees the parsed number.
			Value = Convert.ToInt32(value.getText(), 10);

			AssignAst(value);
		}

		public AstInt(int val)
		{
			astValue = val;
		}

		public override string ToString()
		{
			return astValue.ToString();
		}

		public static implicit operator int(AstInt val)
		{
			return val.Value;
		}

		public virtual bool SetProp(int value)
		{
			int old = this.Value;
			this.Value = value;

			return (value != old);
		}

		#region ICloneable Members
		public override object Clone()
		{	// For (E/AST)values
			AstInt clone = new AstInt();
			Clone(clone);
			return clone;
		}

		protected void Clone(AstInt clone)
		{
			base.Clone(clone);
			clone.astValue = this.astValue;
		}
		#endregion
	}
}
