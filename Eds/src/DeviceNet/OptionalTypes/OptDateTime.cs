/*
 * Holds an optional DateTime with its own validity flag, without a parse-tree base. The value is
 * set by the constructor or from text via Convert.ToDateTime. The implicit conversion throws while
 * it is absent.
 */
using System;

using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	class OptDateTime : IAmOptional, ICloneable {
		bool valid;
		DateTime value;
		public OptDateTime() {
			Clear();
		}

		public OptDateTime(DateTime value) {
			valid = true;
			this.value = value;
		}

		public bool Valid {
			get { return valid; }
		}

		public DateTime Value {
			get { return value; }
		}

		public void Clear() {
			// After Clear, Value still returns the current time, but the conversion and GetProp
			// treat the object as empty.
			value = DateTime.Now;
			valid = false;
		}

		public static implicit operator DateTime(OptDateTime optDateTime) {
			if (! optDateTime.valid)
				throw new OptTypeInvalid(optDateTime);

			return optDateTime.value;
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
				DateTime prevValue = Valid ? Value : DateTime.MinValue;
				// Convert.ToDateTime throws on text it cannot parse, leaving the previous state
				// unchanged.
				this.value = Convert.ToDateTime(value);
				valid = true;
				return !prevValid || prevValue != Value;
			}
		}

		public virtual object Clone() {
			OptDateTime clone = new OptDateTime();
			Clone(clone);
			return clone;
		}

		protected void Clone(OptDateTime clone) {
			// Both fields are copied directly because no base class holds state here.
			clone.value = value;
			clone.valid = valid;
		}
	}
}
