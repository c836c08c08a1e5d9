using System;
using System.Resources;
using System.Reflection;

namespace DeviceNetProtocol
{
	/// <summary>
	/// Looks up localized text in the "&lt;assembly name&gt;.local" resources of this assembly.
	/// </summary>
	class RM
	{
		private static ResourceManager localText;

		static RM()
		{
			// Get the assembly
			Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			// Split the full name and pick out the first section
			// This is the assembly name
			string[] name = myAssembly.FullName.Split(new char[] {','} );
			// FullName starts with the simple assembly name before the first comma.
			string baseName = name[0];

			// Construct the Resources name
			string rName = baseName + ".local";
			localText = new ResourceManager(rName, myAssembly);
		}
		
		public static string GetString(string name)
		{
			string rev = localText.GetString(name);
			return rev;
		}
		
		public static object GetObject(string name)
		{
			return localText.GetObject(name);
		}
	}
}
