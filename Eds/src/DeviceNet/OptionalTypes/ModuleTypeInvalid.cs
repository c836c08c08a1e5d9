/*
 * Thrown by the module option Value getters; keeps the object that raised it.
 */
using System;

namespace Eds.DeviceNet.OptionalTypes {
	class ModuleTypeInvalid : ApplicationException {
		object type;
		public ModuleTypeInvalid(object type) : base("Module is specified") {
			this.type = type;
		}
	}
}
