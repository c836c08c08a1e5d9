/*
 * Looks up model texts by key in the resource set "Curve.local" of this assembly. Each property
 * passes its own name as the key and Culture as the culture.
 */
using System.Globalization;
using System.Resources;

namespace CurveData.Properties
{
    /// <summary>
    /// Texts of the curve model (names of orientations, rotations and dot styles), read from the
    /// assembly's string resource "Curve.local".
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The manager is created on first access and reused afterwards.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Curve.local", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// While this is null, GetString uses the thread's current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        private static string Get(string key)
        {
            // Returns null when the key is missing in the chosen culture and in all its fallbacks.
            return ResourceManager.GetString(key, Culture);
        }

        internal static string Above { get { return Get("Above"); } }
        internal static string Below { get { return Get("Below"); } }
        internal static string Left { get { return Get("Left"); } }
        internal static string Right { get { return Get("Right"); } }
        internal static string TiltLeft90 { get { return Get("TiltLeft90"); } }
        internal static string TiltLeft45 { get { return Get("TiltLeft45"); } }
        internal static string Normal { get { return Get("Normal"); } }
        internal static string TiltRight45 { get { return Get("TiltRight45"); } }
        internal static string TiltRight90 { get { return Get("TiltRight90"); } }
        internal static string None { get { return Get("None"); } }
        internal static string Dot { get { return Get("Dot"); } }
        internal static string Circle { get { return Get("Circle"); } }
        internal static string Square { get { return Get("Square"); } }
        internal static string Triangle { get { return Get("Triangle"); } }
        internal static string Plus { get { return Get("Plus"); } }
        internal static string X { get { return Get("X"); } }
        internal static string Star { get { return Get("Star"); } }
        internal static string Icon { get { return Get("Icon"); } }
    }
}
