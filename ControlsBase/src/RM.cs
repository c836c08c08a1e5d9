/*
 * Looks up localized strings and objects through one ResourceManager, built once from the
 * executing assembly and its "<assembly name>.local" resources.
 */
using System;
using System.Reflection;
using System.Resources;

namespace ControlsBase
{
	/// <summary>
	/// Access to the localized resources of this assembly.
	/// </summary>
	internal class RM
	{
		static RM()
		{
			Assembly assembly =Assembly.GetExecutingAssembly();
			// The text before the first comma of FullName is the simple assembly name.
			string[] fullName = assembly.FullName.Split(',');
			string assemblyName = fullName[0]; 
			string localName = assemblyName + ".local";
			localText = new ResourceManager(localName, assembly); 
		}
		private static ResourceManager localText;

		public static string GetString(string name)
		{
			string local = localText.GetString(name);
			return local;
		}

		public static object GetObject( string name)
		{
			return localText.GetObject(name);
		}
	}
}
