/*
 * Lets the user edit one series' style in a dialog made of a two-column table of labels and
 * controls above an OK/Cancel bar. The constructor clones the series' style and fills every
 * control from that clone. The colour buttons keep the clone's colour objects in their Tag and
 * change them in place as soon as a colour is picked. When the dialog closes with OK,
 * OnFormClosing copies the line, dot, width and limit texts into the clone, renames the series and
 * passes the clone to the series' style through Update.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CurveData.Helper;
using Converter = CurveData.Forms.Converter.Color;

namespace Curve.Helper
{
    /// <summary>
    /// Dialog for the colours, line and limits of one series. Works on a copy of the style; OK
    /// takes the copy over into the series.
    /// </summary>
    internal class CCurvePropertyDlg : Form
    {
        private readonly CCValues values;
        private readonly CCurveProperty style;
        private readonly TextBox name, hiLimit, loLimit;
        private readonly ComboBox line, dot;
        private readonly NumericUpDown width;
        private readonly Button colour, hiColour, loColour;

        public CCurvePropertyDlg(CCValues v)
        {
            values = v;
            // The controls below read their start values from this clone, not from v.Style.
            style = v.Style.Clone(v);

            Text = "Eigenschaften von " + v.DisplayName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(8) };
            name = new TextBox { Text = v.DisplayName, Width = 180 };
            colour = ColourButton(style.Colour);
            line = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180, DataSource = Enum.GetValues(typeof(LineStyle)) };
            // NumericUpDown rejects a Value outside Minimum..Maximum, so the stored width is
            // clamped first: 0 becomes 1, and 12 becomes 8.
            width = new NumericUpDown { Minimum = 1, Maximum = 8, Value = Math.Max(1, Math.Min(8, style.LineWidth)), Width = 60 };
            dot = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180, DataSource = Enum.GetValues(typeof(DotStyle)) };
            hiLimit = new TextBox { Text = style.HiLimit.Format, Width = 180 };
            hiColour = ColourButton(style.HiLimitColour);
            loLimit = new TextBox { Text = style.LoLimit.Format, Width = 180 };
            loColour = ColourButton(style.LoLimitColour);

            AddRow(table, "Name", name);
            AddRow(table, "Farbe", colour);
            AddRow(table, "Linienart", line);
            AddRow(table, "Linienbreite", width);
            AddRow(table, "Punktart", dot);
            AddRow(table, "Obere Grenze", hiLimit);
            AddRow(table, "Farbe oberhalb", hiColour);
            AddRow(table, "Untere Grenze", loLimit);
            AddRow(table, "Farbe unterhalb", loColour);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            Button cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Width = 80 };
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(4) };
            // With right-to-left flow the first control added sits at the right edge, so Cancel
            // ends up to the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(table);
            Controls.Add(buttons);
            // The height is the table's laid-out height plus the button bar, so the window fits
            // all nine rows and the bar.
            ClientSize = new System.Drawing.Size(320, table.PreferredSize.Height + buttons.Height);

            // A ComboBox bound through DataSource fills its items only once the form gives it a
            // binding context, so the style's current values are selected on Load rather than in
            // the constructor.
            Load += (s, e) =>
            {
                line.SelectedItem = style.Line;
                dot.SelectedItem = style.Dot;
            };
        }

        private static void AddRow(TableLayoutPanel table, string text, Control control)
        {
            table.Controls.Add(new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private Button ColourButton(CColor c)
        {
            // Tag carries the CColor object itself, so the shared click handler knows which of the
            // style's colours a button edits.
            Button b = new Button { Width = 60, BackColor = Converter.Convert(c), Tag = c };
            b.Click += ColourButton_Click;
            return b;
        }

        private void ColourButton_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            using (ColorDialog dlg = new ColorDialog { Color = b.BackColor })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The button shows the picked colour, and the same pick is written into the
                    // tagged CColor, which raises PropertyChanged only when the value really
                    // differs.
                    b.BackColor = dlg.Color;
                    ((CColor)b.Tag).Update(Converter.Convert(dlg.Color));
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancel skips this block, but colours picked in the meantime have already gone into
            // the clone's colour objects.
            if (DialogResult == DialogResult.OK)
            {
                style.Line = (LineStyle)line.SelectedItem;
                style.Dot = (DotStyle)dot.SelectedItem;
                style.LineWidth = (int)width.Value;
                style.HiLimit.Format = hiLimit.Text;
                style.LoLimit.Format = loLimit.Text;
                // The name belongs to the series, not to the style, so it is set directly; the
                // clone then updates the series' style in one call.
                values.DisplayName = name.Text;
                values.Style.Update(style);
            }
            base.OnFormClosing(e);
        }
    }
}
