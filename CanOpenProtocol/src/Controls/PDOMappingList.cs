using System;
using System.Text;
using System.Windows.Forms;

namespace CanOpenProtocol.Controls {
  /// <summary>
  /// List of PDO mapping entries, one row per entry (index, subindex, bits).
  /// </summary>
  public class PDOMappingList : TreeListView {

    /// <summary>
    /// The three arrays are read together, one index per row.
    /// </summary>
    public void Init(int[] idx, int[] subIdx, int[] bits) {
      Items.Clear();
      for (int i = 0; i < idx.Length; i++) {
        TreeListViewItem item = new TreeListViewItem(idx[i].ToString("X4"));
        item.SubItems.Add(subIdx[i].ToString("X2"));
        item.SubItems.Add(bits[i].ToString());
        item.Tag = new int[] { idx[i], subIdx[i], bits[i] };
        Items.Add(item);
      }
    }

    /// <summary>
    /// The rows as text in the form PdoMapping reads: "bits index subindex", one entry a line.
    /// </summary>
    public string Value {
      get {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < Items.Count; i++) {
          int[] entry = (int[])Items[i].Tag;
          if (sb.Length > 0) sb.Append("\n");
          sb.AppendFormat("{0} {1:X} {2}", entry[2], entry[0], entry[1]);
        }
        return sb.ToString();
      }
    }
  }
}
