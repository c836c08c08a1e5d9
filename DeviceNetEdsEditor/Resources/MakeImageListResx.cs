// Writes a .resx holding an ImageList image stream of placeholder pictures: a framed square with
// the first letters of each name (the trees' icons).
// usage: mk.exe out.resx resourceName Name1,Name2,...
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
class P {
  static void Main(string[] a) {
    new Form().Dispose();
    string[] names = a[2].Split(',');
    using (var w = new ResXResourceWriter(a[0]))
    using (var font = new Font(FontFamily.GenericSansSerif, 6f)) {
      var il = new ImageList();
      il.ColorDepth = ColorDepth.Depth32Bit;
      il.ImageSize = new Size(16, 16);
      foreach (string name in names) {
        var b = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(b)) {
          g.Clear(Color.Transparent);
          g.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
          g.DrawString(name.Substring(0, Math.Min(2, name.Length)), font, Brushes.Black, 1, 3);
        }
        il.Images.Add(b);
      }
      var s = il.ImageStream;
      // Mono leaves the streamer's size and images unset when it comes from a list.
      typeof(ImageListStreamer).GetField("image_size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, new Size(16, 16));
      var images = new Image[names.Length];
      for (int i = 0; i < names.Length; i++) images[i] = il.Images[i];
      typeof(ImageListStreamer).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, images);
      w.AddResource(a[1], s);
    }
  }
}
