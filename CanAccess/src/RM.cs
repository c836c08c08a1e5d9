using System;
using System.Text;
using System.Resources;
using System.Reflection;

namespace CanAccess
{
    /// <summary>
    /// class to encapsulate resourc manager for local text file.
    /// Local.Designer is not used because it does not allow for output arguments
    /// </summary>
    public class RM
    {
        private static ResourceManager localText;

        /// <summary>
        /// The base name is the assembly's simple name (the text before the first comma of
        /// FullName) plus ".local", so "CanAccess, Version=…" gives "CanAccess.local".
        /// </summary>
        static RM()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            var items = currentAssembly.FullName.Split(',');
            var assemblyName = items[0];
            var fileName = assemblyName + ".local";
            localText = new ResourceManager(fileName, currentAssembly);
        }
        public static string GetString(string name)
        {
            var result = localText.GetString(name);
            return result;
        }

        public static System.Object GetObject(string name)
        {
            return localText.GetObject(name);
        }


    }

}
