using System.Drawing;
using System.Drawing.Imaging;

namespace EvraRel.Properties
{
	/// <summary>
	/// The pictures the forms' designer code takes for their buttons: blank 16x16 placeholders.
	/// </summary>
	internal class Resources
	{
		private static Bitmap Blank()
		{
			var bitmap = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Transparent);
			}
			return bitmap;
		}

		internal static Bitmap Find_56501 { get { return Blank(); } }
		internal static Bitmap networkCard { get { return Blank(); } }
		internal static Bitmap _112_RefreshArrow_Blue_16x16_72 { get { return Blank(); } }
		internal static Bitmap Open { get { return Blank(); } }
		internal static Bitmap Save { get { return Blank(); } }
	}
}
