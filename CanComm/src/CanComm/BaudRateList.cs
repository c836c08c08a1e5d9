/*
 * A ListView that lists the baud rates supported by the assigned CAN interface and shows one of
 * them as the selected item. Setting CanInterface rebuilds the rows and then selects the
 * interface's current rate. Each item's Tag holds its IBaudRate, and the BaudRate property reads
 * and writes the selection through those Tags.
 */
using System;
using System.Windows.Forms;
using Can;

namespace CanComm {
    public class BaudRateList : ListView {
        private ICanInterface canInterface = null;
        public ICanInterface CanInterface {
            get { return canInterface; }
            // Assigning the same reference is ignored, so the list is not rebuilt and the
            // selection is not reset.
            set { if (canInterface == value) return; canInterface = value; CanInterfaceChanged(); }
        }

        public IBaudRate BaudRate {
            get { return SelectedItems.Count > 0 ? (IBaudRate)SelectedItems[0].Tag : null; } 
            set {
                if (value == null) {
                    foreach (ListViewItem item in SelectedItems)
                        item.Selected = false;
                    if (FocusedItem != null)
                        FocusedItem.Focused = false;
                } else {
                    foreach (ListViewItem item in Items) {
                        // Tag is typed as object, so this compares references; a rate not found in
                        // the list leaves the selection as it was.
                        if (item.Tag == value) {
                            SingleSelect(item);
                            return;
                        }
                    }
                }
            }
        }
        private void SingleSelect(ListViewItem item) {
            EnsureVisible(item.Index);
            foreach (ListViewItem lvitem in SelectedItems)
                lvitem.Selected = false;
            item.Selected = true;
            item.Focused = true;
        }
        public BaudRateList() {
            // With no interface assigned yet, this leaves the list empty and disabled.
            CanInterfaceChanged();
        }
        private void CanInterfaceChanged() {
            Items.Clear();
            if (CanInterface == null) {
                this.Enabled = false;
            } else {
                this.Enabled = true;
                foreach (IBaudRate rate in CanInterface.SupportedBaudRates) {
                    ListViewItem item = new ListViewItem(rate.Name) { Tag = rate };
                    if (rate.IsUserDefined) {
                        // User-defined rates get a second column showing an ellipsis.
                        item.SubItems.Add("...");
                    }
                    Items.Add(item);
                }
                BaudRate = CanInterface.BaudRate;
            }
        }
    }
}
