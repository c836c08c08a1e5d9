/*
 * Loads localized strings and objects from a resource set named after the assembly's simple name
 * with ".local" appended, built once in the static constructor.
 */
using System;
using System.Resources;
using System.Reflection;

namespace DeviceNetEdsEditor {
	/// <summary>
	/// Localized resource manager.
	/// </summary>
	internal class RM {
		static private ResourceManager localText;
		static RM() {
			Assembly assem = Assembly.GetAssembly(typeof(RM));
			// FullName begins with the simple name before the first comma.
			string[] parts = assem.FullName.Split(new char[]{','});
			string name = parts[0];
			string lang = name + ".local";
			localText = new ResourceManager(lang, assem);
		}

		public static string GetString(string name) {
			string value = localText.GetString(name);
			return value;
		}

		public static object GetObject(string name) {
			return localText.GetObject(name);
		}
	}
}
