// Stands in for the ANTLR 2 C# runtime (antlr.runtime): the tree nodes (AST) parsers build
// and tree walkers read, and the factory that makes them.
using System;
using System.Reflection;
using antlr.collections;

namespace antlr.collections
{
	/// <summary>A node of a child-sibling tree.</summary>
	public interface AST
	{
		int Type { get; set; }
		string getText();
		void setText(string text);
		void setType(int ttype);
		AST getFirstChild();
		AST getNextSibling();
		void setFirstChild(AST c);
		void setNextSibling(AST n);
		int getNumberOfChildren();
		void removeChildren();
		void addChild(AST c);
		void initialize(int t, string txt);
		void initialize(Token t);
	}
}

namespace antlr
{
	/// <summary>Child and sibling links of a node; the node's type and text are up to subclasses.</summary>
	public abstract class BaseAST : AST
	{
		protected BaseAST down;
		protected BaseAST right;

		public abstract int Type { get; set; }
		public abstract string getText();
		public abstract void setText(string text);
		public abstract void setType(int ttype);
		public abstract void initialize(int t, string txt);
		public abstract void initialize(Token t);

		public virtual AST getFirstChild() { return down; }
		public virtual AST getNextSibling() { return right; }
		public virtual void setFirstChild(AST c) { down = (BaseAST)c; }
		public virtual void setNextSibling(AST n) { right = (BaseAST)n; }

		/// <summary>Appends c (and its siblings) after the last child.</summary>
		public virtual void addChild(AST node)
		{
			if (node == null)
				return;
			BaseAST t = down;
			if (t != null)
			{
				while (t.right != null)
					t = t.right;
				t.right = (BaseAST)node;
			}
			else
				down = (BaseAST)node;
		}

		public virtual int getNumberOfChildren()
		{
			int n = 0;
			for (BaseAST t = down; t != null; t = t.right)
				n++;
			return n;
		}

		public virtual void removeChildren()
		{
			down = null;
		}

		public override string ToString()
		{
			return getText();
		}
	}

	/// <summary>A node holding a token type and text.</summary>
	public class CommonAST : BaseAST
	{
		int ttype = Token.INVALID_TYPE;
		string text;

		public CommonAST()
		{
		}

		public CommonAST(Token tok)
		{
			initialize(tok);
		}

		public override int Type
		{
			get { return ttype; }
			set { ttype = value; }
		}

		public override string getText() { return text; }
		public override void setText(string text_) { text = text_; }
		public override void setType(int ttype_) { ttype = ttype_; }

		public override void initialize(int t, string txt)
		{
			setType(t);
			setText(txt);
		}

		public override void initialize(Token tok)
		{
			setText(tok.getText());
			setType(tok.Type);
		}
	}

	/// <summary>The node a tree walker looks at past the last sibling: type NULL_TREE_LOOKAHEAD, no links.</summary>
	public class ASTNULLType : AST
	{
		public int Type
		{
			get { return Token.NULL_TREE_LOOKAHEAD; }
			set { }
		}
		public string getText() { return "<ASTNULL>"; }
		public void setText(string text) { }
		public void setType(int ttype) { }
		public AST getFirstChild() { return this; }
		public AST getNextSibling() { return null; }
		public void setFirstChild(AST c) { }
		public void setNextSibling(AST n) { }
		public int getNumberOfChildren() { return 0; }
		public void removeChildren() { }
		public void addChild(AST c) { }
		public void initialize(int t, string txt) { }
		public void initialize(Token t) { }
		public override string ToString() { return getText(); }
	}

	/// <summary>Root of the tree a rule is building and the last child added to it.</summary>
	public class ASTPair
	{
		public AST root;
		public AST child;

		public void advanceChildToEnd()
		{
			if (child != null)
			{
				while (child.getNextSibling() != null)
					child = child.getNextSibling();
			}
		}
	}

	/// <summary>Makes tree nodes of a chosen node class and links them into the tree being built.</summary>
	public class ASTFactory
	{
		protected string theASTNodeType_ = typeof(CommonAST).FullName;
		protected Type theASTNodeTypeObject_ = typeof(CommonAST);
		protected int maxNodeType_ = Token.MIN_USER_TYPE;

		public ASTFactory()
		{
		}

		/// <summary>Only records the highest token type; every type gets the default node class.</summary>
		public virtual void setMaxNodeType(int NodeType)
		{
			maxNodeType_ = NodeType;
		}

		/// <summary>Node class by full name, looked up in every assembly loaded.</summary>
		public virtual void setASTNodeType(string t)
		{
			theASTNodeTypeObject_ = loadNodeTypeObject(t);
			theASTNodeType_ = t;
		}

		public virtual AST create()
		{
			return (AST)Activator.CreateInstance(theASTNodeTypeObject_);
		}

		public virtual AST create(int type)
		{
			AST t = create();
			t.initialize(type, "");
			return t;
		}

		public virtual AST create(int type, string txt)
		{
			AST t = create();
			t.initialize(type, txt);
			return t;
		}

		public virtual AST create(int type, string txt, string ASTNodeTypeName)
		{
			AST t = (AST)Activator.CreateInstance(loadNodeTypeObject(ASTNodeTypeName));
			t.initialize(type, txt);
			return t;
		}

		public virtual AST create(Token tok)
		{
			if (tok == null)
				return null;
			AST t = create();
			t.initialize(tok);
			return t;
		}

		/// <summary>Appends child to the current tree: first child of the root or sibling of the last child.</summary>
		public virtual void addASTChild(ref ASTPair currentAST, AST child)
		{
			if (child == null)
				return;
			if (currentAST.root == null)
				currentAST.root = child;
			else if (currentAST.child == null)
				currentAST.root.setFirstChild(child);
			else
				currentAST.child.setNextSibling(child);
			currentAST.child = child;
			currentAST.advanceChildToEnd();
		}

		/// <summary>Makes root the new root; the tree built so far becomes its children.</summary>
		public virtual void makeASTRoot(ref ASTPair currentAST, AST root)
		{
			if (root == null)
				return;
			root.addChild(currentAST.root);
			currentAST.child = currentAST.root;
			currentAST.advanceChildToEnd();
			currentAST.root = root;
		}

		protected static Type loadNodeTypeObject(string nodeTypeName)
		{
			Type t = Type.GetType(nodeTypeName, false);
			if (t == null)
			{
				foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
				{
					t = assem.GetType(nodeTypeName, false);
					if (t != null)
						break;
				}
			}
			if (t == null)
				throw new TypeLoadException("Unable to load AST Node Type: '" + nodeTypeName + "'");
			return t;
		}
	}
}
