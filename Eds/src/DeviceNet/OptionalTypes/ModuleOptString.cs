/*
 * Holds an optional string that can instead carry a module marker. The private module flag is
 * layered over OptString's own validity, which gives three states: module, a string value, or
 * empty. Reading, text output, equality and SetProp each check the flag first and defer to the
 * string base only when the flag is clear.
 */
using System;
using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	class ModuleOptString : OptString, IAmModule, ICloneable {
		bool module;
		public ModuleOptString() {
		}
		public ModuleOptString(string value) {
			// A string equal to ModuleOptTypes.Module sets the marker instead of being stored as
			// text.
			if (value == ModuleOptTypes.Module) {
				SetModule();
			} else {
				base.Value = value;
			}
		}

		public ModuleOptString(AST ast) : base(ast) {
			// The base constructor has already read the node. A null node clears both states, and
			// a node of type 33 also sets the marker, keeping whatever value the base stored.
			if (ast == null) {
				Clear();
			} else if (ast.Type == 33) {
				module = true;
			}
		}

		public ModuleOptString(AST ast, string repl) : base(ast, repl) {
			if (ast == null) {
				Clear();
			} else if (ast.Type == 33) {
				module = true;
			}
		}

		public bool Module {
			get { return module; }
		}

		internal OptString Value {
			get {
				// Reading the value while the marker is set throws, so callers check Module first.
				if (module)
					throw new ModuleTypeInvalid(this);
				return this;
			}
		}

		public void SetModule() {
			Clear();
			module = true;
		}

		public void Clear() {
			module = false;
			base.Clear();
		}

		public static implicit operator ModuleOptString (string value) {
			return new ModuleOptString(value);
		}

		public static bool operator == (ModuleOptString lhs, ModuleOptString rhs) {
			// Two module markers compare equal whatever text they hold; otherwise the OptString
			// operator decides.
			if (lhs.module != rhs.module)
				return false;
			if (lhs.module)
				return true;
			return (OptString)lhs == (OptString)rhs;
		}

		public static bool operator != (ModuleOptString lhs, ModuleOptString rhs) {
			return ! (lhs == rhs);
		}

		public override bool Equals (System.Object obj) {
			return base.Equals(obj);
		}
	
		public override int GetHashCode () {
			return base.GetHashCode();
		}

		public override string GetProp() {
			if (Module)
				return ModuleOptTypes.Module;
			else
				return base.GetProp();
		}

		public override bool SetProp(string value) {
			// Returns whether the state changed. Switching to module reports true only if the
			// marker was not already set. A text value reports true if the base saw a change or
			// the marker was just dropped.
			bool ret = this.module;
			if (value.Trim() == ModuleOptTypes.Module) {
				SetModule();
				return !ret;
			}
			else {
				module = false;
				return base.SetProp(value) || ret;
			}
		}

		public override object Clone() {
			ModuleOptString clone = new ModuleOptString();
			Clone(clone);
			return clone;
		}

		protected void Clone(ModuleOptString clone) {
			base.Clone(clone);
			clone.module = module;
		}
	}
}
