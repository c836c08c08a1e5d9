using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Curve.Helper
{
    /// <summary>
    /// Context menu of a ruler marker: show or hide the ruler and its value window.
    /// </summary>
    internal class CCRulerContext : ContextMenuStrip
    {
        private readonly CCRuler ruler;

        public CCRulerContext(CCRuler r)
        {
            ruler = r;
        }

        /// <summary>
        /// Items are rebuilt on every opening so their check marks follow the ruler.
        /// </summary>
        protected override void OnOpening(CancelEventArgs e)
        {
            Items.Clear();
            base.OnOpening(e);

            ToolStripMenuItem showItem = new ToolStripMenuItem("Einblenden");
            showItem.Checked = ruler.Visible;
            showItem.ToolTipText = ruler.Name + " ein- bzw. ausblenden";
            showItem.Click += (s, a) => ruler.Visible = !ruler.Visible;
            Items.Add(showItem);

            ToolStripMenuItem valuesItem = new ToolStripMenuItem("Messwerte anzeigen");
            valuesItem.Checked = ruler.EnableShowValues;
            valuesItem.ToolTipText = "Fenster mit den Messwerten an der Position des Lineals anzeigen";
            valuesItem.Click += (s, a) =>
            {
                ruler.EnableShowValues = !ruler.EnableShowValues;
                ruler.curve.UpdateRulers();
            };
            Items.Add(valuesItem);

            e.Cancel = false;
        }
    }
}
