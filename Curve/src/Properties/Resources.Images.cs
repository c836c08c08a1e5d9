/*
 * Hands out the menu bitmaps by name from a shared cache. The first request for a name creates a
 * blank 16x16 bitmap and stores it, and every later request for that name returns the same object.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Curve.Properties
{
    /// <summary>
    /// Pictures of the curve's context menus. The original pictures are not available: each one
    /// is a blank 16x16 placeholder, made once on first use.
    /// </summary>
    internal class Resources
    {
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        private static Bitmap Get(string name)
        {
            // The lock makes lookup and insert one step, so two threads asking for a new name at
            // the same time still end up with one bitmap per name.
            lock (images)
            {
                Bitmap bmp;
                if (!images.TryGetValue(name, out bmp))
                {
                    bmp = new Bitmap(16, 16);
                    images[name] = bmp;
                }
                return bmp;
            }
        }

        /// <summary>
        /// Each property returns the cached instance, so callers share it and must not dispose it.
        /// </summary>
        internal static Bitmap ArrowBack { get { return Get("ArrowBack"); } }
        internal static Bitmap CCurve { get { return Get("CCurve"); } }
        internal static Bitmap Clock_Icon { get { return Get("Clock_Icon"); } }
        internal static Bitmap Delete { get { return Get("Delete"); } }
        internal static Bitmap Filter { get { return Get("Filter"); } }
        internal static Bitmap Graphhs { get { return Get("Graphhs"); } }
        internal static Bitmap NoIcon { get { return Get("NoIcon"); } }
        internal static Bitmap Printer { get { return Get("Printer"); } }
        internal static Bitmap Property { get { return Get("Property"); } }
        internal static Bitmap Refresh { get { return Get("Refresh"); } }
        internal static Bitmap ShowGridlinesHS { get { return Get("ShowGridlinesHS"); } }
        internal static Bitmap Undo { get { return Get("Undo"); } }
        internal static Bitmap ZoomHS { get { return Get("ZoomHS"); } }
        internal static Bitmap icon_export_csv_small { get { return Get("icon_export_csv_small"); } }
    }
}
