using System.Reflection;
using System.Resources;

// ReSharper disable once CheckNamespace

namespace ProtcolWindow
{
    internal class RM
    {
        private static readonly ResourceManager localText;

        static RM()
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            string[] tmp = thisExe.FullName.Split(',');
            string localname = tmp[0];
            string objName = localname + ".local";
            localText = new ResourceManager(objName, thisExe);
        }

        public static string GetString(string name)
        {
            string val = localText.GetString(name);
            return val;
        }

        public static object GetObject(string name)
        {
            object val = localText.GetObject(name);
            return val;
        }
    }
}
