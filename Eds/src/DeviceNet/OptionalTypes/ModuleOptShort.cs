/*
 * Holds a short option that may instead carry the keyword from ModuleOptTypes.Module, so the
 * instance is either a short or module-flagged. The AST constructor sets the flag when its node is
 * a MODULE token and clears everything on null. SetModule and SetProp keep the flag and the base
 * value exclusive. Value throws ModuleTypeInvalid while the flag is set.
 */
using System;
using Eds.DeviceNet.Reader;

namespace Eds.DeviceNet.OptionalTypes {
	class ModuleOptShort : OptShort, IAmModule, ICloneable {
		bool module = false;

		public ModuleOptShort() {
		}
		public ModuleOptShort(short value) {
			base.Value = value;
		}
		public ModuleOptShort(antlr.collections.AST ast) : base(ast) {
			if (ast == null)
				Clear();
			else
				if (ast.Type == FieldLexerTokenTypes.MODULE)
					module = true;
		}
		#region IAmModule Members
		public bool Module {
			get {
				return module;
			}
		}
		#endregion
		public OptShort Value {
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
		/// <summary>
		/// Hides rather than overrides the base Clear, so a call through an OptShort reference
		/// leaves module untouched.
		/// </summary>
		public new void Clear() {
			module = false;
			base.Clear();
		}

		public static implicit operator ModuleOptShort(short value) {
			return new ModuleOptShort(value);
		}

		public override string GetProp() {
			if (Module)
				return ModuleOptTypes.Module;
			else
				return base.GetProp();
		}
		/// <summary>
		/// Returns whether the state changed: true when switching into module mode, or when the
		/// base reports a change or module mode was just left.
		/// </summary>
		public override bool SetProp(string value) {
			bool ret = module;
			if (value.Trim() == ModuleOptTypes.Module) {
				SetModule();
				return !ret;
			}
			else {
				module = false;
				return base.SetProp(value) | ret;
			}
		}
		public override object Clone() {
			ModuleOptShort clone = new ModuleOptShort();
			Clone(clone);
			return clone;
		}
		protected void Clone(ModuleOptShort clone) {
			base.Clone(clone);
			clone.module = module;
		}
	}
}
