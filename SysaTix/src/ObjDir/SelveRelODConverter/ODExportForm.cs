/*
 * Shows a small fixed dialog that asks for a range of indices, either typed as hex into two boxes
 * or taken as the whole range through a checkbox. The constructor builds the controls, then
 * overwrites the designer captions with RM.GetString values and fills the boxes with 0000 and
 * FFFF. Ticking the checkbox disables both boxes. OK is the accept button and closes the dialog
 * with DialogResult.OK, after which the caller reads IdxStart and IdxEnd.
 */
namespace SysaTix.ObjDir.SelveRelODConverter
{
    using System.Globalization;

    public class ODExportForm  : SelveRel.Visuals.BaseForm
    {
        private System.Windows.Forms.Button    button_ODExport;
        private System.Windows.Forms.Label     legendLabel;
        private BraveNex.HexNumberTextBox idxStart;
        private BraveNex.HexNumberTextBox idxEnd;
        private System.Windows.Forms.Label      index1;
        private System.Windows.Forms.Label      index2;
        private System.Windows.Forms.CheckBox   exportAll;
        public int IdxStart
        {
            // Parsed as bare hex digits with no "0x" prefix, so "FFFF" gives 65535. Empty or
            // non-hex text throws FormatException, so read this only after valid entry.
            // Export all gives the whole range, 0x0000 to 0xFFFF.
            get { return this.exportAll.Checked ? 0x0000 : int.Parse(this.idxStart.Text, NumberStyles.HexNumber); }
        }
        public int IdxEnd
        {
            // Parsed the same way as IdxStart, so "FFFF" gives 65535; the two values are read
            // independently, and nothing here checks that the end is not below the start.
            get { return this.exportAll.Checked ? 0xFFFF : int.Parse(this.idxEnd.Text, NumberStyles.HexNumber); }
        }
        #region Codegenerated Methodes

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ODExportForm()
        {
            InitializeComponent();
            Text               = RM.GetString("odExport.title");
            this.legendLabel.Text  = RM.GetString("odExport.label.title");
            this.index1.Text       = RM.GetString("odExport.label.index.start");
            this.index2.Text       = RM.GetString("odExport.label.index.end");
            this.exportAll.Text    = RM.GetString("odExport.checkbox.select");
            // These defaults equal the export-all range, so pressing OK without typing gives
            // 0x0000 to 0xFFFF whether or not the box is ticked.
            this.idxStart.Text         = "0000";
            this.idxEnd.Text           = "FFFF";
        }

        /// <summary>
        /// InitializeComponent wires this to CheckedChanged, and the checkbox starts unticked, so
        /// both boxes stay enabled until the first change.
        /// </summary>
        private void exportAll_CheckedChanged(object sender, System.EventArgs e)
        {
            // The boxes are greyed out while IdxStart and IdxEnd give the whole range.
            this.idxStart.Enabled = ! this.exportAll.Checked;
            this.idxEnd.Enabled   = ! this.exportAll.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ODExportForm));
            this.button_ODExport = new System.Windows.Forms.Button();
            this.legendLabel     = new System.Windows.Forms.Label();
            this.idxStart        = new BraveNex.HexNumberTextBox();
            this.idxEnd          = new BraveNex.HexNumberTextBox();
            this.index1          = new System.Windows.Forms.Label();
            this.index2          = new System.Windows.Forms.Label();
            this.exportAll       = new System.Windows.Forms.CheckBox();
            this.SuspendLayout(); 
            // button_ODExport
            this.button_ODExport.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ODExport.Location     = new System.Drawing.Point(324, 60);
            this.button_ODExport.Name         = "button_ODExport";
            this.button_ODExport.Size         = new System.Drawing.Size(61, 24);
            this.button_ODExport.TabIndex     = 0;
            this.button_ODExport.Text         = "OK";
            this.button_ODExport.UseVisualStyleBackColor = true;
            // legendLabel
            this.legendLabel.AutoSize = true;
            this.legendLabel.Location = new System.Drawing.Point(12, 9);
            this.legendLabel.Name     = "legendLabel";
            this.legendLabel.Size     = new System.Drawing.Size(197, 13);
            this.legendLabel.TabIndex = 1;
            this.legendLabel.Text     = "Welchen Bereich wollten sie Exportieren";
            // idxStart
            this.idxStart.FormatProvider = null;
            this.idxStart.InputType      = BraveNex.NumberInputType.Int32;
            this.idxStart.Location       = new System.Drawing.Point(43, 32);
            this.idxStart.Name           = "idxStart";
            this.idxStart.Size           = new System.Drawing.Size(100, 20);
            this.idxStart.TabIndex       = 2;
            // idxEnd
            this.idxEnd.FormatProvider = null;
            this.idxEnd.InputType      = BraveNex.NumberInputType.Int32;
            this.idxEnd.Location       = new System.Drawing.Point(195, 32);
            this.idxEnd.Name           = "idxEnd";
            this.idxEnd.Size           = new System.Drawing.Size(100, 20);
            this.idxEnd.TabIndex       = 3;
            // index1
            this.index1.AutoSize = true;
            this.index1.Location = new System.Drawing.Point(12, 35);
            this.index1.Name     = "index1";
            this.index1.Size     = new System.Drawing.Size(25, 13);
            this.index1.TabIndex = 4;
            this.index1.Text     = "von";
            // index2
            this.index2.AutoSize = true;
            this.index2.Location = new System.Drawing.Point(169, 35);
            this.index2.Name     = "index2";
            this.index2.Size     = new System.Drawing.Size(20, 13);
            this.index2.TabIndex = 5;
            this.index2.Text     = "bis";
            // exportAll
            this.exportAll.AutoSize = true;
            this.exportAll.Location = new System.Drawing.Point(15, 58);
            this.exportAll.Name     = "exportAll";
            this.exportAll.Size     = new System.Drawing.Size(99, 17);
            this.exportAll.TabIndex = 6;
            this.exportAll.Text     = "Alle Exportieren";
            this.exportAll.UseVisualStyleBackColor = true;
            this.exportAll.CheckedChanged += new System.EventHandler(this.exportAll_CheckedChanged);
            // ODExportForm
            this.AcceptButton       = this.button_ODExport;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(397, 96);
            this.Controls.Add(this.exportAll);
            this.Controls.Add(this.index2); 
            this.Controls.Add(this.index1);
            this.Controls.Add(this.idxEnd);
            this.Controls.Add(this.idxStart);
            this.Controls.Add(this.legendLabel);
            this.Controls.Add(this.button_ODExport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name            = "ODExportForm";
            this.MaximizeBox     = false;
            this.MinimizeBox     = false;
            this.Text            = "ODExport";
            this.StartPosition   = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion
    }
}
