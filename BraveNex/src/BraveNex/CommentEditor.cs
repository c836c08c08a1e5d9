/*
 * Edits a string property of a property grid in a modal dialog, while the nested converter shows
 * only its first line in the grid cell. EditValue builds a form with a multi-line text box and OK
 * and Cancel buttons, shows it through the grid's editor service when there is one, and returns
 * the edited text only when the dialog ends with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BraveNex
{
	/// <summary>
	/// Property grid editor for multi-line comments: opens a dialog with a multi-line text box.
	/// </summary>
	public class CommentEditor : UITypeEditor
	{
		/// <summary>
		/// Shows only the first line of a comment in the grid; the whole comment is edited with
		/// CommentEditor.
		/// </summary>
		public class SingleLineStringConverter : StringConverter
		{
			/// <summary>
			/// The text up to the first line break; empty for null.
			/// </summary>
			public static string FirstLine(string text)
			{
				if (text == null)
					return string.Empty;
				// Both CR and LF end the line, so "a\r\nb" and "a\nb" both give end 1 and show
				// "a".
				int end = text.IndexOfAny(new char[] { '\r', '\n' });
				return end == -1 ? text : text.Substring(0, end);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				// Only strings going to text are shortened; every other conversion is left to
				// StringConverter.
				if (destinationType == typeof(string) && value is string)
					return FirstLine((string)value);
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService service = provider == null ? null :
				(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

			using (Form form = new Form())
			{
				TextBox textBox = new TextBox();
				textBox.Multiline = true;
				textBox.AcceptsReturn = true;
				textBox.ScrollBars = ScrollBars.Both;
				textBox.WordWrap = false;
				textBox.Dock = DockStyle.Fill;
				textBox.Text = value as string;

				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;

				FlowLayoutPanel buttons = new FlowLayoutPanel();
				buttons.FlowDirection = FlowDirection.RightToLeft;
				buttons.Dock = DockStyle.Bottom;
				buttons.AutoSize = true;
				// RightToLeft flow puts the first control at the right, so Cancel sits right of
				// OK.
				buttons.Controls.Add(cancel);
				buttons.Controls.Add(ok);

				form.Text = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : string.Empty;
				form.Size = new Size(400, 300);
				form.StartPosition = FormStartPosition.CenterParent;
				form.ShowInTaskbar = false;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				// Escape cancels; there is no AcceptButton, since Enter must add a line break in
				// the text box.
				form.CancelButton = cancel;
				form.Controls.Add(textBox);
				form.Controls.Add(buttons);

				DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
				if (result == DialogResult.OK)
					return textBox.Text;
			}
			// On Cancel the old value goes back unchanged, so the grid sees no edit.
			return value;
		}
	}
}
