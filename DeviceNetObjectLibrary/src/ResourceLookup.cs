/*
 * Looks up localized strings and objects in a resource set that the static constructor opens once,
 * and both lookup methods share it.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;

namespace DeviceNetObjectLibrary
{
    class ResourceLookup
    {
        private static ResourceManager localText;

        static ResourceLookup()
        {
            Assembly ass = Assembly.GetExecutingAssembly();
            // The part of FullName before the first comma is the assembly's simple name, so "Foo,
            // Version=..." gives a base name of "Foo.local".
            string[] aName = ass.FullName.Split(',');
            string rootNameSpace = aName[0];
            string aDescPath = rootNameSpace + ".local";
            localText = new ResourceManager(aDescPath, ass);
        }

        public static string GetString(string name)
        {
            string ret = localText.GetString(name);
            return ret;
        }

        public static object GetObject(string name)
        {
            return localText.GetObject(name);
        }
    }
}
