/*
 * Loads localized texts from the assembly's embedded resource named after the simple assembly name
 * plus ".local". One shared ResourceManager is built in the static constructor.
 */
using System;
using System.Resources;
using System.Reflection;

namespace CanOpenProtocol
{	/// <summary>
	/// RessourceManager for the embedded ResourceFile.
	/// </summary>
	internal class RM
	{
		private static ResourceManager localText;
		
		static RM()
		{
			Assembly mine = System.Reflection.Assembly.GetExecutingAssembly();
			string[] splitname = mine.FullName.Split(',');
			string baseName = splitname[0];
			string rs = baseName + ".local";
			localText = new ResourceManager(rs, mine);
		}

		public static string GetString(string name)
		{
			string text = localText.GetString(name);
			return text;
		}

		public static object GetObject(string name)
		{
			return localText.GetObject(name);
		}
	}
}
