using System;

using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	/// <summary>
	/// Holds an optional unsigned 16-bit number from the EDS tree, settable from a number, decimal
	/// text or text in a given basis. Init(ushort) is the shared write path, and it marks the value
	/// valid. Equality, conversion and text output treat an absent value as missing.
	/// </summary>
	class OptUShort : AstUShort, IAmOptional, ICloneable {
		bool valid;

		public OptUShort() {
			Clear();
		}

		public OptUShort(ushort value) {
			Init(value);
		}
		protected void Init(ushort value) {
			Value = value;
		}

		public OptUShort(AST ast) {
			Init(ast);
		}

		protected void Init (AST ast) {
		    if (ast == null) {
			    // A null node clears, an EMPTY node is kept without a value, and any other node is
			    // parsed by the base and marked valid.
			    Clear();
		    } else if (ast.Type == Reader.EdsReaderParserTokenTypes.EMPTY) {
			    AssignAst(ast);
		    } else {
			    base.Init(ast);
			    valid = true;
		    }
		}

		public bool Valid {
			get { return valid; }
		}

		public override ushort Value {
			get { return astValue; }
			set {
				astValue = value;
				valid = true;
			}
		}

		public void Clear() {
			// The flag is cleared after the write because the setter sets it.
			Value = 0;
			valid = false;
		}

		public static implicit operator ushort(OptUShort optUShort) {
			if (! optUShort.valid)
				throw new OptTypeInvalid(optUShort);

			return optUShort.Value;
		}
		public static bool operator == (OptUShort lhs, OptUShort rhs) {
			// Two absent values are equal; otherwise the numbers are compared.
			if (lhs.valid != rhs.valid)
				return false;
			if (! lhs.valid)
				return true;
			return lhs.Value == rhs.Value;
		}

		public static bool operator != (OptUShort lhs, OptUShort rhs) {
			return ! (lhs == rhs);
		}

		public override bool Equals (System.Object obj) {
			return base.Equals(obj);
		}
	
		public override int GetHashCode () {
			return base.GetHashCode();
		}

		public override string GetProp() {
			if (Valid)
				return ToString();
			else
				return string.Empty;
		}

		public override string GetProp(int basis) {
			// Returns null when absent, whereas GetProp() returns empty text.
			if (! Valid)
				return null;
			return base.GetProp(basis);
		}

		public override bool SetProp(string value) {
			bool prevValid = Valid;
			if (value.Trim().Length == 0) {
				Clear();
				return prevValid;
			}
			else {
				ushort prevValue = Valid ? Value : (ushort) 0;
				// ushort.Parse throws on text outside 0–65535 before the value changes.
				Init(ushort.Parse(value));
				return !prevValid || prevValue != Value;
			}
		}

		public override bool SetProp(string value, int basis) {
			// Blank text goes to the decimal overload, which clears. Other text is parsed by the
			// base in the given basis, and a previously absent value always counts as changed.
			if(value.Trim().Length == 0) {
				return SetProp(value);
			} else {
				bool prevValid = Valid;
				bool ret = base.SetProp(value, basis);
				return !prevValid || ret;
			}
		}

		public override bool SetProp(ushort value) {
			bool prevValid = Valid;
			// prevValue is read even when the value is absent, but then !prevValid decides. For
			// example, a cleared object set to 0 returns true.
			ushort prevValue = Value;
			Init(value);
			return !prevValid || Value != prevValue;
		}

		public override object Clone() {
			OptUShort clone = new OptUShort();
			Clone(clone);
			return clone;
		}

		protected void Clone(OptUShort clone) {
			base.Clone(clone);
			clone.valid = valid;
		}
	}
}
