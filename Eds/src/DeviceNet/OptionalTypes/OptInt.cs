/*
 * Holds an int from the parsed EDS tree with a validity flag, so zero and absent can be told
 * apart. Tree nodes, numbers and text all end in the Value setter, which marks the value present.
 * Clear and blank text mark it absent.
 */
using System;

using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	class OptInt : AstInt, IAmOptional, ICloneable {
		bool valid;

		public OptInt() {
			Clear();
		}

		public OptInt(int value) {
			Value = value;
		}

		public OptInt(AST ast) {
			Init(ast);
		}

		protected void Init (AST ast) {
		    if (ast == null) {
			    // A null node clears, an EMPTY node is kept without a value, and any other node is
			    // read by the base and marked valid.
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

		public override int Value {
			get { return astValue; }
			set {
				astValue = value;
				valid = true;
			}
		}

		public void Clear() {
			// The setter sets valid, so the flag is cleared only after writing 0.
			Value = 0;
			valid = false;
		}

		public static implicit operator int(OptInt optInt) {
			if (! optInt.valid)
				throw new OptTypeInvalid(optInt);

			return optInt.Value;
		}

		public virtual string GetProp() {
			if (Valid)
				return ToString();
			else
				return string.Empty;
		}
		public virtual bool SetProp(string value) {
			bool prevValid = Valid;
			if (value.Trim().Length == 0) {
				Clear();
				return prevValid;
			}
			else {
				// The previous value only matters when it was valid; otherwise !prevValid already
				// reports the change.
				int prevValue = Valid ? Value : 0;
				// int.Parse throws on bad or out-of-range text before the value is touched.
				Value = int.Parse(value);
				return !prevValid || prevValue != Value;
			}
		}

		public override bool SetProp(int value) {
			bool prevValid = Valid;
			// The base decides whether the number changed, and a previously absent value always
			// counts as a change. For example, setting 0 on a cleared object returns true.
			bool ret = base.SetProp(value);
			return !prevValid || ret;
		}

		public override object Clone() {
			OptInt clone = new OptInt();
			Clone(clone);
			return clone;
		}

		protected void Clone(OptInt clone) {
			base.Clone(clone);
			clone.valid = valid;
		}
	}
}
