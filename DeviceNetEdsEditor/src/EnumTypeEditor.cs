using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Eds.DeviceNet;
using DeviceNetEdsEditor.Items;

namespace DeviceNetEdsEditor
{
	/// <summary>
	/// Property grid editor for enumeration text such as 0="Off" 1="On": a dialog with one row
	/// per value and its text. The bag being edited (IAmAEnum) gives the lowest value, from which
	/// elements without a value of their own count up; an empty enumeration starts with one row
	/// per value from the lower to the upper bound. The result is text EnumParser reads.
	/// </summary>
	public class EnumTypeEditor : UITypeEditor
	{
		/// <summary>
		/// Linear files keep only the texts of an enumeration.
		/// </summary>
		protected virtual bool WithValues
		{
			get { return true; }
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IAmAEnum source = context != null ? context.Instance as IAmAEnum : null;
			int lower = 0, upper = -1;
			if (source != null)
			{
				try
				{
					lower = source.LowerBound;
					upper = source.UpperBound;
				}
				catch
				{
					upper = lower - 1;
				}
			}

			EnumEntry entry;
			try
			{
				entry = new EnumParser(new EnumLexer(new StringReader(value as string ?? string.Empty))).enum_string();
			}
			catch
			{
				entry = new EnumEntry(0);
			}

			using (Form form = new Form())
			{
				DataGridView grid = new DataGridView();
				grid.Dock = DockStyle.Fill;
				grid.AllowUserToAddRows = true;
				grid.AllowUserToDeleteRows = true;
				grid.RowHeadersWidth = 24;
				grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
				DataGridViewTextBoxColumn valueColumn = new DataGridViewTextBoxColumn();
				valueColumn.HeaderText = RM.GetString("enumEditor.value");
				valueColumn.ValueType = typeof(int);
				valueColumn.FillWeight = 30;
				valueColumn.Visible = WithValues;
				DataGridViewTextBoxColumn textColumn = new DataGridViewTextBoxColumn();
				textColumn.HeaderText = RM.GetString("enumEditor.text");
				grid.Columns.AddRange(new DataGridViewColumn[] { valueColumn, textColumn });

				int next = lower;
				foreach (EnumEntry.Element element in entry.Elements)
				{
					if (element.ValueValid)
						next = element.Value;
					grid.Rows.Add(next, element.Text);
					next++;
				}
				if (entry.Elements.Count == 0 && upper - lower < 256)
					for (int i = lower; i <= upper; i++)
						grid.Rows.Add(i, string.Empty);

				Button ok = new Button();
				ok.Text = RM.GetString("button.ok");
				ok.DialogResult = DialogResult.OK;
				Button cancel = new Button();
				cancel.Text = RM.GetString("button.cancel");
				cancel.DialogResult = DialogResult.Cancel;
				FlowLayoutPanel buttons = new FlowLayoutPanel();
				buttons.FlowDirection = FlowDirection.RightToLeft;
				buttons.Dock = DockStyle.Bottom;
				buttons.AutoSize = true;
				buttons.Controls.Add(cancel);
				buttons.Controls.Add(ok);

				form.Text = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : string.Empty;
				form.Size = new Size(360, 320);
				form.StartPosition = FormStartPosition.CenterParent;
				form.ShowInTaskbar = false;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				form.Controls.Add(grid);
				form.Controls.Add(buttons);

				IWindowsFormsEditorService service = provider == null ? null :
					(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
				if (result != DialogResult.OK)
					return value;

				grid.EndEdit();
				StringBuilder text = new StringBuilder();
				foreach (DataGridViewRow row in grid.Rows)
				{
					if (row.IsNewRow)
						continue;
					string name = row.Cells[1].Value as string;
					if (string.IsNullOrEmpty(name))
						continue;
					if (text.Length > 0)
						text.Append(' ');
					if (WithValues && row.Cells[0].Value != null)
						text.Append(Convert.ToInt32(row.Cells[0].Value)).Append('=');
					text.Append('"').Append(name.Replace("\"", string.Empty)).Append('"');
				}
				return text.ToString();
			}
		}
	}

	/// <summary>
	/// The enumeration editor of linear files, whose enumerations are only texts ("Off" "On").
	/// </summary>
	public class LinearEnumTypeEditor : EnumTypeEditor
	{
		protected override bool WithValues
		{
			get { return false; }
		}
	}
}
