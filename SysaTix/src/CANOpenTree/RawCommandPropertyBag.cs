using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CanComm.Filter;
using ControlsBase;
using CSEditControl;

namespace SysaTix.CANOpenTree
{
	/// <summary>
	/// Properties of a command that sends data: the common ones, the data and the send action.
	/// </summary>
	public class RawCommandPropertyBag : CommandPropertyBagBase
	{
		public RawCommandPropertyBag(CANCommand canCommand)
			: base(canCommand)
		{
			Init();
			Properties.Add(new PropertySpec(RM.GetString("properties.data"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.data")));
			Properties.Add(SendActionEditor.CreatePropertySpec());
		}

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			if (e.Property.Name == RM.GetString("properties.data"))
				e.Value = Command.Data;
			else if (!SendActionEditor.GetValue(Command, e))
				base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			if (e.Property.Name == RM.GetString("properties.data"))
				Command.DoSetDataCommand((string)e.Value);
			else if (!SendActionEditor.SetValue(Command, e))
				base.OnSetValue(e);
		}

		/// <summary>
		/// Column 2 is the data in hex, column 3 the same bytes as ASCII text.
		/// </summary>
		public override void SetColumnValue(int column, string text)
		{
			switch (column)
			{
				case 2:
					OnSetValue(new PropertySpecEventArgs(new PropertySpec(RM.GetString("properties.data"), typeof(string)), text));
					break;
				case 3:
					OnSetValue(new PropertySpecEventArgs(new PropertySpec(RM.GetString("properties.data"), typeof(string)), StringToBinary.ToString(Encoding.GetEncoding("iso-8859-1").GetBytes(text))));
					break;
				default:
					base.SetColumnValue(column, text);
					break;
			}
		}
	}

	/// <summary>
	/// Properties of a remote request: the common ones, the DLC and the send action.
	/// </summary>
	public class RTRCommandPropertyBag : CommandPropertyBagBase
	{
		public RTRCommandPropertyBag(CANCommand canCommand)
			: base(canCommand)
		{
			Init();
			Properties.Add(new PropertySpec(RM.GetString("properties.DLC"), typeof(byte), RM.GetString("properties.misc"), RM.GetString("properties.desc.DLC")));
			Properties.Add(SendActionEditor.CreatePropertySpec());
		}

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			if (e.Property.Name == RM.GetString("properties.DLC"))
				e.Value = Command.DLC;
			else if (!SendActionEditor.GetValue(Command, e))
				base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			if (e.Property.Name == RM.GetString("properties.DLC"))
				Command.DoSetDLCCommand(Convert.ToByte(e.Value));
			else if (!SendActionEditor.SetValue(Command, e))
				base.OnSetValue(e);
		}
	}

	/// <summary>
	/// Edits a command's send action in a code editor; the action is compiled when the editor is
	/// closed with OK, and compiler errors are marked in the editor and listed in the message window.
	/// </summary>
	public class SendActionEditor : UITypeEditor
	{
		public static PropertySpec CreatePropertySpec()
		{
			PropertySpec spec = new PropertySpec(RM.GetString("properties.action"), typeof(string), RM.GetString("properties.action2"), RM.GetString("properties.desc.action"));
			spec.EditorTypeName = typeof(SendActionEditor).AssemblyQualifiedName;
			return spec;
		}

		public static bool GetValue(CANCommand command, PropertySpecEventArgs e)
		{
			if (e.Property.Name != RM.GetString("properties.action"))
				return false;
			e.Value = command.SendAction;
			return true;
		}

		/// <summary>
		/// The editor has already set the action; a value typed into the grid is set here.
		/// </summary>
		public static bool SetValue(CANCommand command, PropertySpecEventArgs e)
		{
			if (e.Property.Name != RM.GetString("properties.action"))
				return false;
			if ((string)e.Value != command.SendAction)
				command.DoSetSendActionCommand((string)e.Value ?? string.Empty);
			return true;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CommandPropertyBagBase bag = context == null ? null : context.Instance as CommandPropertyBagBase;
			if (bag == null)
				return value;

			using (SendActionForm form = new SendActionForm(bag.Command))
			{
				IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (service != null)
					service.ShowDialog(form);
				else
					form.ShowDialog();
			}
			return bag.Command.SendAction;
		}

		/// <summary>
		/// The code editor of one command's send action.
		/// </summary>
		public class SendActionForm : Form
		{
			private CANCommand command;
			private CSEditor editor;

			public SendActionForm(CANCommand command)
			{
				this.command = command;
				Text = RM.GetString("properties.sendAction") + " - " + command.Name;
				ClientSize = new Size(640, 420);
				StartPosition = FormStartPosition.CenterParent;

				editor = new CSEditor { Dock = DockStyle.Fill };
				editor.Text = command.SendAction;

				Button ok = new Button { Text = RM.GetString("button.ok"), DialogResult = DialogResult.None };
				ok.Click += new EventHandler(OnOK);
				Button cancel = new Button { Text = RM.GetString("button.cancel"), DialogResult = DialogResult.Cancel };
				FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
				buttons.Controls.Add(cancel);
				buttons.Controls.Add(ok);

				Controls.Add(editor);
				Controls.Add(buttons);
				CancelButton = cancel;
			}

			public CSEditor Editor
			{
				get { return editor; }
			}

			/// <summary>
			/// Compiles and sets the action; the form stays open while the code has errors.
			/// </summary>
			public void OnOK(object sender, EventArgs e)
			{
				editor.ClearMarks();
				try
				{
					command.DoSetSendActionCommand(editor.Text);
				}
				catch (FilterLoader.CompileFailedException ex)
				{
					MessageWindowInvoker mwi = new MessageWindowInvoker(CommonWindows.Instance.MessageWindow);
					foreach (CompilerError error in ex.CR.Errors)
					{
						if (error.IsWarning)
							continue;
						editor.MarkError(error.Line - 1);
						mwi.Print(RM.GetString("properties.sendAction"), error.Line, error.Column, error.ErrorText);
					}
					return;
				}
				DialogResult = DialogResult.OK;
			}
		}
	}
}
