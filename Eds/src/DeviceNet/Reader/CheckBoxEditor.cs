/*
 * Check-list control that shows one item per flag name and exposes the checked items as an integer
 * bit mask, where item i maps to bit i.
 */
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Eds.DeviceNet.Reader {
	public class CheckBoxEditor : CheckedListBox {
		public void AddFlags(ArrayList flags) {
			foreach (string flag in flags)
				Items.Add(flag);

		}

		public int Value {
			get {
				int val = 1;
				int ret = 0;
				for (int i = 0; i < Items.Count; i++) {
					if (GetItemChecked(i))
						ret |= val;

					// Shifting after each item pairs item 0 with bit value 1, item 1 with 2 and so
					// on; e.g. items 0 and 2 checked give 5.
					val <<= 1;
				}
				return ret;
			}
			set {
				int val = 1;

				for (int i = 0; i < Items.Count; i++) {
					this.SetItemChecked(i, (value & val) != 0);

					// Bits above the item count are ignored, and the getter cannot report them.
					val <<= 1;
				}
			}
		}
	}

}
