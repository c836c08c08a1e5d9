/*
 * Loads localized strings and objects for this assembly from the resource set named after the
 * assembly's simple name plus ".local".
 */
using System;
using System.Resources;
using System.Reflection;

namespace Eds
{
    internal class RM
    {
        private static ResourceManager localText;

        static RM()
        {
            Assembly currentAsm = Assembly.GetExecutingAssembly();

            // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
            // element 0 of the comma split is the simple name; a simple name Foo gives the base
            // name Foo.local.
            string[] currentAsmName = currentAsm.FullName.Split(new char[] { ',' });

            string appName = currentAsmName[0];

            string localDllName = appName + ".local";

            localText = new ResourceManager(localDllName, currentAsm);
        }

        public static string GetString(string name)
        {
            // ResourceManager looks the name up for the current UI culture and returns null when
            // the name is missing.
            string st = localText.GetString(name);
            return st;
        }

        public static object GetObject(string name)
        {
            return localText.GetObject(name);
        }
    }
}
