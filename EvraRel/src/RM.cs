/*
 * Looks up localized strings by name in the running assembly's embedded resources, whose base name
 * is the assembly's simple name plus ".local"; the static constructor builds this manager once.
 */
using System;
using System.Resources;
using System.Reflection;

namespace EvraRel
{
	internal class RM
	{
		private static ResourceManager localText;

		static RM()
		{
			Assembly currentAsm = Assembly.GetExecutingAssembly();

			// FullName starts with the simple name, e.g. "ValbeVanInterface, Version=...".
			string[] currentAsmName = currentAsm.FullName.Split(new char[] { ',' });

			localText = new ResourceManager(currentAsmName[0] + ".local", currentAsm);
		}

		public static string GetString(string name)
		{
			return localText.GetString(name);
		}
	}
}
