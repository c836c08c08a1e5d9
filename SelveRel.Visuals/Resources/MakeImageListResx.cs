// Writes a .resx holding ImageList image streams of blank images (placeholders).
// usage: mk.exe out.resx name=count[xSIZE] ...
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
class P {
  static void Main(string[] a) {
    new Form().Dispose();
    using (var w = new ResXResourceWriter(a[0])) {
      for (int k = 1; k < a.Length; k++) {
        string[] nv = a[k].Split('=');
        string[] cs = nv[1].Split('x');
        int count = int.Parse(cs[0]);
        int size = cs.Length > 1 ? int.Parse(cs[1]) : 16;
        var il = new ImageList();
        il.ColorDepth = ColorDepth.Depth32Bit;
        il.ImageSize = new Size(size, size);
        for (int i = 0; i < count; i++) {
          var b = new Bitmap(size, size, PixelFormat.Format32bppArgb);
          using (var g = Graphics.FromImage(b)) g.Clear(Color.Transparent);
          il.Images.Add(b);
        }
        var s = il.ImageStream;
        // Mono leaves the streamer's size and images unset when it comes from a list.
        typeof(ImageListStreamer).GetField("image_size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, new Size(size, size));
        var images = new Image[count];
        for (int i = 0; i < count; i++) images[i] = il.Images[i];
        typeof(ImageListStreamer).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, images);
        w.AddResource(nv[0], s);
      }
    }
  }
}
