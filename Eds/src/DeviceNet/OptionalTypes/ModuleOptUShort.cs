/*
 * Applies the same module-marker scheme to an optional unsigned 16-bit number, where a set flag
 * overrides the numeric value for reading, text output and equality. Both SetProp overloads
 * recognise the marker after trimming. Other text clears the flag and is parsed by OptUShort, in
 * decimal or in the given basis.
 */
using System;
using antlr.collections;

namespace Eds.DeviceNet.OptionalTypes {

	class ModuleOptUShort : OptUShort, IAmModule, ICloneable {
		bool module;

		public ModuleOptUShort() {
		}

		public ModuleOptUShort(ushort value) {
			// A plain number never sets the marker.
			base.Value = value;
		}

		public ModuleOptUShort(AST ast) : base(ast) {
			// After the base reads the node, a null node clears everything and a node of type 33
			// adds the marker on top of the stored value.
			if (ast == null) {
				Clear();
			} else if (ast.Type == 33) {
				module = true;
			}
		}

		public bool Module {
			get { return module; }
		}

		public OptUShort Value {
			get {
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

		public static implicit operator ModuleOptUShort (ushort value) {
			return new ModuleOptUShort(value);
		}

		public static bool operator == (ModuleOptUShort lhs, ModuleOptUShort rhs) {
			if (lhs.module != rhs.module)
				return false;
			if (lhs.module)
				return true;
			return (OptUShort)lhs == (OptUShort)rhs;
		}

		public static bool operator != (ModuleOptUShort lhs, ModuleOptUShort rhs) {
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

		public override string GetProp(int basis) {
			// With the marker set, the basis is ignored and the marker text is returned.
			if (Module)
				return GetProp();
			return base.GetProp(basis);
		}

		public override bool SetProp(string value) {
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

		public override bool SetProp(string value, int basis) {
			// Example: the object is in module state and gets "12". The flag is cleared, the base
			// parses 12, and the result is true because ret was true.
			bool ret = this.module;
			if (value.Trim() == ModuleOptTypes.Module) {
				SetModule();
				return !ret;
			}
			else {
				module = false;
				return base.SetProp(value, basis) || ret;
			}
		}

		public override object Clone() {
			ModuleOptUShort clone = new ModuleOptUShort();
			Clone(clone);
			return clone;
		}

		protected void Clone(ModuleOptUShort clone) {
			// The base fields are copied first and the flag second, so a clone of a module value
			// stays module.
			base.Clone(clone);
			clone.module = module;
		}
	}
}
