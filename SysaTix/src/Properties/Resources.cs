// Stands in for the exe's generated resource class (Properties/Resources.resx with its pictures,
// not among the parts): each picture the code names is a blank placeholder, drawn once.
using System.Collections.Generic;
using System.Drawing;

namespace SysaTix.Properties
{
    /// <summary>
    /// Each property returns the bitmap cached under its own name and draws it on the first read.
    /// Later reads hand back that same shared Bitmap instance, so a caller that disposed it would
    /// break every later use of that picture.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// This one cache serves every property and is also the lock, so two threads can't both
        /// miss and then both Add the same name, where the second Add would throw on the duplicate
        /// key.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> pictures = new Dictionary<string, Bitmap>();

        /// <summary>
        /// A 16x16 framed square with the first letters of the picture's name.
        /// </summary>
        private static Bitmap Picture(string name)
        {
            lock (pictures)
            {
                // For example, the first read of copy misses, draws a new 16x16 bitmap and stores
                // it, and every later read of copy returns the stored one.
                if (!pictures.TryGetValue(name, out Bitmap bitmap))
                {
                    bitmap = new Bitmap(16, 16);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    using (Font font = new Font(FontFamily.GenericSansSerif, 6f))
                    {
                        // A 15x15 rectangle drawn from (0,0) puts the gray frame on the outermost
                        // pixels, because the outline covers width plus one pixels.
                        g.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
                        // Substring(0, 2) throws on names shorter than two characters, and every
                        // name used below has at least two. Names can share letters, as cut and
                        // curve both show "cu".
                        g.DrawString(name.Substring(0, 2), font, Brushes.Black, 1, 3);
                    }
                    pictures.Add(name, bitmap);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// Because nameof ties each cache key to its property name, renaming a property changes its
        /// key and its letters together.
        /// </summary>
        internal static Bitmap CANCommand => Picture(nameof(CANCommand));
        internal static Bitmap NEWNew => Picture(nameof(NEWNew));
        internal static Bitmap NewScript_32x => Picture(nameof(NewScript_32x));
        internal static Bitmap OpenFolder_32x => Picture(nameof(OpenFolder_32x));
        internal static Bitmap Paste => Picture(nameof(Paste));
        internal static Bitmap Save_32x => Picture(nameof(Save_32x));
        internal static Bitmap View_32x => Picture(nameof(View_32x));
        internal static Bitmap actFilter => Picture(nameof(actFilter));
        internal static Bitmap arrowDn => Picture(nameof(arrowDn));
        internal static Bitmap arrowUp => Picture(nameof(arrowUp));
        internal static Bitmap comment => Picture(nameof(comment));
        internal static Bitmap copy => Picture(nameof(copy));
        internal static Bitmap curve => Picture(nameof(curve));
        internal static Bitmap cut => Picture(nameof(cut));
        internal static Bitmap deactFilter => Picture(nameof(deactFilter));
        internal static Bitmap document_32xLG => Picture(nameof(document_32xLG));
        internal static Bitmap icon_delete => Picture(nameof(icon_delete));
        internal static Bitmap newTag_32x => Picture(nameof(newTag_32x));
    }
}
