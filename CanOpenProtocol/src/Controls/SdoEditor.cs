using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CanOpenProtocol.Controls {
  /// <summary>
  /// Edits the SDO list of a bus device, "(rx, tx), (rx, tx)", one pair a line.
  /// </summary>
  public class SdoEditor : UITypeEditor {
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
      return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
      IWindowsFormsEditorService svc = provider == null ? null :
        (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
      // Without an editor service no dialog opens and the value stays as it was.
      if (svc == null)
        return value;

      using (Form form = new Form())
      using (TextBox text = new TextBox())
      using (Button ok = new Button())
      using (Button cancel = new Button()) {
        form.Text = RM.GetString("properties.user.sdos");
        form.ClientSize = new System.Drawing.Size(240, 200);
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MinimizeBox = form.MaximizeBox = false;
        form.StartPosition = FormStartPosition.CenterParent;
        text.Multiline = true;
        text.ScrollBars = ScrollBars.Vertical;
        text.SetBounds(8, 8, 224, 152);
        // One pair per line: "(1, 2), (3, 4)" becomes "(1, 2)" and "(3, 4)" on two lines; null
        // starts empty.
        text.Text = (value as string ?? string.Empty).Replace("), (", ")\r\n(");
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;
        ok.SetBounds(76, 168, 75, 24);
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        cancel.SetBounds(157, 168, 75, 24);
        form.Controls.AddRange(new Control[] { text, ok, cancel });
        form.AcceptButton = ok;
        form.CancelButton = cancel;

        if (svc.ShowDialog(form) != DialogResult.OK)
          return value;

        // Empty lines are dropped; the pairs are joined back in the form SdosFromString reads.
        System.Collections.Generic.List<string> pairs = new System.Collections.Generic.List<string>();
        foreach (string line in text.Lines)
          if (line.Trim().Length > 0)
            pairs.Add(line.Trim());
        // Two lines give back "(1, 2), (3, 4)"; only blank lines and outer spaces are dropped, and
        // the lines are not otherwise checked.
        return string.Join(", ", pairs.ToArray());
      }
    }
  }
}
