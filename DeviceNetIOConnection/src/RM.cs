using System;
using System.Reflection;
using System.Resources;
using System.Text;

namespace DeviceNetIOConnection
{
    class RM
    {
        static ResourceManager localText;

        static RM()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            // FullName has the form "Name, Version=..., Culture=...". For example,
            // "DeviceNetIOConnection, Version=..." yields "DeviceNetIOConnection.local".
            String[] names = a.FullName.Split(new char[] { ',' });
            String basename = names[0];
            String baseNcmName = basename + ".local";
            localText = new ResourceManager(baseNcmName, a);
        }

        public static String GetString(String name)
        {
            // Returns null when the key is absent from the resource set.
            String result = localText.GetString(name);
            return result;
        }

        public static Object GetObject(String name)
        {
            Object result = localText.GetObject(name);
            return result;
        }
    }
}
