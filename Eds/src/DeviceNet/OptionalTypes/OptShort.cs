using System;

using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	/// <summary>
	/// Holds a short from the parsed EDS tree with a validity flag separating absent from zero.
	/// Values arrive from a tree node, a constructor number or text, and the Value setter marks
	/// them present. Conversion to short throws while the value is absent.
	/// </summary>
	class OptShort : AstShort, IAmOptional, ICloneable {
		bool valid;

		public OptShort() {
			Clear();
		}

		public OptShort(short value) {
			Value = value;
		}

		public OptShort(AST ast) {
			Init(ast);
		}

		protected void Init (AST ast) {
		    // A null node clears, an EMPTY node is kept without a value, and any other node is
		    // parsed by the base and marked valid.
		    if (ast == null) {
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

		public override short Value {
			get { return astValue; }
			set {
				astValue = value;
				valid = true;
			}
		}

		public void Clear() {
			// Clear writes 0 through the setter first, then drops the flag the setter raised.
			Value = 0;
			valid = false;
		}

		public static implicit operator short(OptShort optShort) {
			if (! optShort.valid)
				throw new OptTypeInvalid(optShort);

			return optShort.Value;
		}

		public virtual string GetProp() {
			if (Valid)
				return ToString();
			else
				return string.Empty;
		}
		public virtual bool SetProp(string value) {
			bool prevValid = Valid;
			// Whitespace-only text clears and reports a change only if a value existed.
			if (value.Trim().Length == 0) {
				Clear();
				return prevValid;
			}
			else {
				short prevValue = Valid ? Value : (short) 0;
				// short.Parse throws on text outside -32768..32767 before the state changes.
				Value = short.Parse(value);
				return !prevValid || prevValue != Value;
			}
		}

		public override object Clone() {
			OptShort clone = new OptShort();
			Clone(clone);
			return clone;
		}

		protected void Clone(OptShort clone) {
			base.Clone(clone);
			clone.valid = valid;
		}
	}
}
