/*
 * Exports a curve to a CSV file. The handler's sender is the curve. It asks for a file name, shows
 * a progress form, and runs an export visitor over the curve. Errors the visitor raises are shown
 * in a message box that lists every nested exception message. The field delimiter defaults to a
 * semicolon and is read when an export starts.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Curve
{
    public class CCurveExport
    {
        private string csvExportFieldDelimiter = ";";
        public string CsvExportFieldDelimiter 
        { 
            get 
            { return csvExportFieldDelimiter; }
            set 
            { csvExportFieldDelimiter = value; } 
        }

        internal CCurveExport(){}

        internal void CCurve_ExportData(object sender, EventArgs e)
        {            
            using (SaveFileDialog fileDialog = new SaveFileDialog())
            {
                fileDialog.AddExtension = true;
                fileDialog.CheckPathExists = true;
                fileDialog.DefaultExt = "csv";
                fileDialog.Filter = "Comma Separated Values|*.csv";
                fileDialog.FilterIndex = 0;
                // The sender must be a CCurve, because the curve is used for the dialog owner and
                // the form position.
                CCurve curve = sender as CCurve;
                if (fileDialog.ShowDialog(curve) == DialogResult.OK)
                {
                    var visitor = new Curve.Export.ExportVisitor(fileDialog.FileName, CsvExportFieldDelimiter);
                    // The handler is subscribed before Visit so that errors raised during the
                    // visit reach the message box.
                    visitor.ExceptionWasThrown += new EventHandler<Export.ExceptionEventArgs>(visitor_ExceptionWasThrown);
                    var exportForm = new Curve.Export.ExportForm("Exporting to " + fileDialog.FileName + "...", visitor);
                    // Puts the form's top-left corner at the curve's centre. For example, Left 100
                    // and Width 400 give x = 300.
                    exportForm.Location = new System.Drawing.Point( curve.Left + curve.Width/2, curve.Top + curve.Height / 2 );
                    exportForm.Show();
                    visitor.Visit(curve);
                }
            }
        }

        void visitor_ExceptionWasThrown(object sender, Export.ExceptionEventArgs e)
        {
            string text = e.OccuredException.Message;
            Exception other = e.OccuredException.InnerException;
            while ( other != null)
            {
                // Walks the inner-exception chain to its end and adds each message after two '>'
                // separator lines.
                text += "\r\n>\r\n>\r\n" + other.Message;
                other = other.InnerException;
            }
            MessageBox.Show( text, "DataExport", MessageBoxButtons.OK, MessageBoxIcon.Hand );
        }
    }
}
