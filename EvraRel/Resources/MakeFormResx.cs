// Writes the forms' .resx files with blank placeholder pictures: image lists, images and icons.
// usage: mono MakeFormResx.exe out.resx name=list:COUNTxSIZE | name=image:SIZE | name=icon ...
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
class P {
  static Bitmap Blank(int size) {
    var b = new Bitmap(size, size, PixelFormat.Format32bppArgb);
    using (var g = Graphics.FromImage(b)) g.Clear(Color.Transparent);
    return b;
  }
  // A 16x16 32-bit icon, all pixels transparent (ICONDIR, one entry, BITMAPINFOHEADER, XOR and AND data).
  static Icon BlankIcon() {
    var ms = new MemoryStream();
    var w = new BinaryWriter(ms);
    int xor = 16 * 16 * 4, and = 16 * 4;
    w.Write((short)0); w.Write((short)1); w.Write((short)1);
    w.Write((byte)16); w.Write((byte)16); w.Write((byte)0); w.Write((byte)0);
    w.Write((short)1); w.Write((short)32); w.Write(40 + xor + and); w.Write(22);
    w.Write(40); w.Write(16); w.Write(32); w.Write((short)1); w.Write((short)32);
    w.Write(0); w.Write(xor + and); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
    w.Write(new byte[xor]);
    var mask = new byte[and];
    for (int i = 0; i < and; i++) mask[i] = 0xFF;
    w.Write(mask);
    w.Flush();
    ms.Position = 0;
    return new Icon(ms);
  }
  static ImageListStreamer List(int count, int size) {
    var il = new ImageList();
    il.ColorDepth = ColorDepth.Depth32Bit;
    il.ImageSize = new Size(size, size);
    for (int i = 0; i < count; i++) il.Images.Add(Blank(size));
    var s = il.ImageStream;
    // Mono leaves the streamer's size and images unset when it comes from a list.
    typeof(ImageListStreamer).GetField("image_size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, new Size(size, size));
    var images = new Image[count];
    for (int i = 0; i < count; i++) images[i] = il.Images[i];
    typeof(ImageListStreamer).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, images);
    return s;
  }
  static void Main(string[] a) {
    new Form().Dispose();
    using (var w = new ResXResourceWriter(a[0])) {
      for (int k = 1; k < a.Length; k++) {
        int eq = a[k].LastIndexOf('=');
        string name = a[k].Substring(0, eq);
        string[] spec = a[k].Substring(eq + 1).Split(':');
        if (spec[0] == "list") {
          string[] cs = spec[1].Split('x');
          w.AddResource(name, List(int.Parse(cs[0]), int.Parse(cs[1])));
        } else if (spec[0] == "image") {
          w.AddResource(name, Blank(int.Parse(spec[1])));
        } else if (spec[0] == "icon") {
          w.AddResource(name, BlankIcon());
        }
      }
    }
  }
}
