using System;

using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	/// <summary>
	/// Holds an optional string from the EDS tree. Validity is tied to content: assigning empty
	/// text marks the value absent, and reading an absent value gives empty text. Constructors that
	/// take a node can substitute replacement text when the node is missing or has empty text.
	/// Equality compares validity first, then text.
	/// </summary>
	class OptString : AstString, IAmOptional, ICloneable {
		bool valid;
		public OptString() {
			Clear();
		}

		public OptString(string value) {
			// Empty input skips Init, so the object keeps its default absent state.
			if (value.Length > 0)
				Init(value);
		}

		public OptString(bool noQuotes) : base(noQuotes) {
			Clear();
		}
		void Init (string value) {
			Value = value;
		}

		public OptString(AST ast) {
			Init(ast);
		}

		protected void Init (AST ast) {
		    if (ast == null) {
			    Clear();
		    } else if (ast.Type == Reader.EdsReaderParserTokenTypes.EMPTY) {
			    AssignAst(ast);
		    } else {
			    base.Init(ast);
			    valid = true;
		    }
		}

		public OptString(AST ast, string repl) : this(ast) {
			// this(ast) runs first, so the node is already read before the replacement rule is
			// applied.
			Init(ast, repl);
		}
		protected void Init(AST ast, string repl) {
			// With no node, the state is cleared and the replacement is stored through Value, so
			// the object is valid only if repl is non-empty.
			if (ast == null) {
				Clear();
				base.Value = repl;
			} else if (ast.Type != Reader.EdsReaderParserTokenTypes.EMPTY && ast.getText() == string.Empty) {
				base.Value = repl;
			}
		}

		public bool Valid {
			get { return valid; }
		}

		public void SetValid() {
			// SetValid is the one way to be valid with empty text, because the Value setter marks
			// empty text invalid.
			if (Valid)
				return;
			astValue = String.Empty;
			valid = true;
		}

		internal override string Value {
			get { return valid ? astValue : string.Empty; }
			set {
				astValue = value;
				valid = value.Length > 0;
			}
		}

		public void Clear() {
			Value = string.Empty;
			valid = false;
		}

		public static implicit operator string(OptString optString) {
			if (! optString.valid)
				throw new OptTypeInvalid(optString);

			return optString.Value;
		}

		public static bool operator == (OptString lhs, OptString rhs) {
			// Two absent strings are equal whatever astValue holds.
			if (lhs.valid != rhs.valid)
				return false;
			if (! lhs.valid)
				return true;
			return lhs.Value == rhs.Value;
		}

		public static bool operator != (OptString lhs, OptString rhs) {
			return !(lhs == rhs);
		}

		public override bool Equals (System.Object obj) {
			return base.Equals(obj);
		}
	
		public override int GetHashCode () {
			return base.GetHashCode();
		}

		public override string GetProp() {
			if (Valid)
				return Value;
			else
				return string.Empty;
		}
		public override bool SetProp(string value) {
			bool prevValid = Valid;
			// Whitespace-only text clears, while any other text is stored untrimmed. Example: a
			// valid "a" set to " a" changes and returns true.
			if (value.Trim().Length == 0) {
				Clear();
				return prevValid;
			}
			else {
				string prevValue = Valid ? Value : null;
				Value = value;
				return !prevValid || prevValue != Value;
			}
		}
		public override object Clone() {
			OptString clone = new OptString();
			Clone(clone);
			return clone;
		}

		protected void Clone(OptString clone) {
			base.Clone(clone);
			clone.valid = valid;
		}
	}
}
