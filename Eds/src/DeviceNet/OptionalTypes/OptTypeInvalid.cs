/*
 * Exception that keeps the object whose optional data type was invalid.
 */
using System;

namespace Eds.DeviceNet.OptionalTypes {
	class OptTypeInvalid : ApplicationException {
		object type;
		public OptTypeInvalid(object type) : base("Optional Data-Type invalid") {
			this.type = type;
		}
	}
}
