using System;
using System.Drawing;
using System.Windows.Forms;
using CurveData.Helper;
using Converter = CurveData.Forms.Converter.Color;

namespace Curve.Helper
{
    /// <summary>
    /// Tool window listing the values at a ruler: the x position first, then every visible
    /// series in its colour, and the difference to the other ruler while that one is shown too.
    /// </summary>
    internal class CCRulerValues : Form
    {
        private readonly CCRuler ruler;
        private readonly ListView list;

        public CCRulerValues(CCRuler r)
        {
            ruler = r;
            Text = "Meßwerte für " + r.Name;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new System.Drawing.Size(300, 160);

            list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            list.Columns.Add("Name", 110);
            list.Columns.Add("Wert", 90);
            list.Columns.Add("Differenz", 90);
            Controls.Add(list);
        }

        public void UpdateValues()
        {
            string[] names, values;
            CColor[] colours;
            list.BeginUpdate();
            try
            {
                list.Items.Clear();
                if (!ruler.GetFormattedValues(out names, out values, out colours))
                    return;

                string[] diffs = null;
                CCRuler other = ruler.GetOtherRuler();
                if (other.Visible)
                {
                    string[] otherNames;
                    CColor[] c;
                    ruler.GetFormattedValues(other, out otherNames, out diffs, out c);
                }

                for (int i = 0; i < names.Length && i < values.Length; i++)
                {
                    ListViewItem item = new ListViewItem(new[] { names[i], values[i], diffs != null && i < diffs.Length ? diffs[i] : string.Empty });
                    // The x entry comes in white, which would not show on the list.
                    if (colours != null && i < colours.Length && colours[i] != CColor.White)
                        item.ForeColor = Converter.Convert(colours[i]);
                    list.Items.Add(item);
                }
            }
            finally
            {
                list.EndUpdate();
            }
        }
    }
}
