using System.Windows.Forms;

namespace SelveRel.Visuals
{
    /// <summary>
    /// Form with the common icons at hand: icons16x16 and icons32x32 hold the same keys
    /// ("Refresh", "Save", ...) in two sizes.
    /// </summary>
    public class BaseForm : Form
    {
        protected ImageList icons16x16;
        protected ImageList icons32x32;

        public BaseForm()
        {
            icons16x16 = ImageLoader.Get16x16ImageList();
            icons32x32 = ImageLoader.Get32x32ImageList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                icons16x16.Dispose();
                icons32x32.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
