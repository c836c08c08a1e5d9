/*
 * Holds the keyword string that module option types compare against and return.
 */
namespace Eds.DeviceNet.OptionalTypes {
	class ModuleOptTypes {
		public ModuleOptTypes() {
		}
		public static string Module = "Module";
	}
}
