/*
 * Holds a byte from the parsed EDS tree together with a validity flag that tells an absent value
 * from zero. Any write through Value marks it valid. Conversions and GetProp treat an invalid
 * value as missing.
 */
using System;

using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	class OptByte : AstByte, IAmOptional, ICloneable {
		bool valid;

		public OptByte() {
			Clear();
		}

		public OptByte(byte value) {
			Value = value;
		}

		public OptByte(AST ast) {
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

		public bool Valid {
			get { return valid; }
		}

		public override byte Value {
			get { return astValue; }
			set {
				astValue = value;
				valid = true;
			}
		}

		public void Clear() {
			// Clear writes through Value, which sets valid, so the flag has to be dropped
			// afterwards.
			Value = 0;
			valid = false;
		}

		public static implicit operator byte(OptByte optByte) {
			// Converting an absent value to byte throws.
			if (! optByte.valid)
				throw new OptTypeInvalid(optByte);

			return optByte.Value;
		}

		public virtual string GetProp() {
			if (Valid)
				return ToString();
			else
				return string.Empty;
		}
		public virtual bool SetProp(string value) {
			bool prevValid = Valid;
			// Blank or whitespace-only text clears and returns true only if a value was present
			// before.
			if (value.Trim().Length == 0) {
				Clear();
				return prevValid;
			}
			else {
				byte prevValue = Valid ? Value : (byte) 0;
				// byte.Parse throws on non-numeric text or values outside 0–255, before any state
				// changes.
				Value = byte.Parse(value);
				// Example: an invalid object set to "0" has prevValue 0 but returns true because
				// prevValid was false.
				return !prevValid || prevValue != Value;
			}
		}

		public override bool SetProp(byte value) {
			bool prevValid = Valid;
			byte prevValue = Value;
			Value = value;
			return !prevValid || prevValue != Value;
		}

		public override object Clone() {
			OptByte clone = new OptByte();
			Clone(clone);
			return clone;
		}

		protected void Clone(OptByte clone) {
			base.Clone(clone);
			clone.valid = valid;
		}
	}
}
