using System;
using System.Drawing;
using System.Windows.Forms;

namespace Curve.Export
{
    /// <summary>
    /// Progress window of a CSV export: shows the text and the visitor's progress, closes itself
    /// when the export has finished, and Cancel asks the visitor to stop.
    /// </summary>
    public class ExportForm : Form
    {
        private readonly ExportVisitor visitor;
        private readonly Label label;
        private readonly ProgressBar progress;
        private readonly Button cancel;

        public ExportForm(string text, ExportVisitor visitor)
        {
            this.visitor = visitor;

            Text = "Export";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(360, 100);

            label = new Label { Text = text, Location = new Point(10, 10), Size = new System.Drawing.Size(340, 20), AutoEllipsis = true };
            progress = new ProgressBar { Location = new Point(10, 35), Size = new System.Drawing.Size(340, 20), Minimum = 0, Maximum = 100 };
            cancel = new Button { Text = "Abbrechen", Location = new Point(275, 65), Size = new System.Drawing.Size(75, 25) };
            cancel.Click += Cancel_Click;
            Controls.AddRange(new Control[] { label, progress, cancel });
            CancelButton = cancel;

            // The handlers belong to this form, so the visitor raises them on the form's thread.
            visitor.StepProgressed += Visitor_StepProgressed;
            visitor.ExportFinished += Visitor_ExportFinished;
        }

        private void Visitor_StepProgressed(object sender, ProgressEventArgs e)
        {
            progress.Value = Math.Max(progress.Minimum, Math.Min(progress.Maximum, e.Progress));
        }

        private void Visitor_ExportFinished(object sender, ExportFinishedEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            cancel.Enabled = false;
            visitor.Cancel();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            visitor.StepProgressed -= Visitor_StepProgressed;
            visitor.ExportFinished -= Visitor_ExportFinished;
            base.OnFormClosed(e);
        }
    }
}
