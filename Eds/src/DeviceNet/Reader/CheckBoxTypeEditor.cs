/*
 * Property-grid drop-down editor that turns a numeric flag string into checked boxes and back.
 * EditValue reads the allowed flag names from the edited node's description, sets the boxes from
 * the current value, shows the list, and writes the result back in the same number base the value
 * used.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Eds.DeviceNet.Reader {
	public class CheckBoxTypeEditor : UITypeEditor {
		IWindowsFormsEditorService edSvc = null;

		/// <summary>
		/// The node's Description must implement IStandardValues, the condition MyAST.GetTypeEditor
		/// checks before offering this editor, and must also cast to IStandard for the caption.
		/// </summary>
		protected virtual void SetEditorProps(EdsValuePropertyBag editingInstance, CheckBoxEditor editor) {
			IStandardValues si = (IStandardValues)editingInstance.TheAst.Description;
			editor.AddFlags(si.Values);
			editor.Text = ((IStandard)si).Name;
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
			if (context != null && context.Instance != null && provider != null) {
				edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (edSvc != null) {
					CheckBoxEditor editor = new CheckBoxEditor();
					SetEditorProps((EdsValuePropertyBag)context.Instance, editor);
					string stringVal = (string)value;
					int numBase = MyAST.GetNumBase(stringVal);

					editor.Value = MyAST.GetNumValue(stringVal);
					int sav = editor.Value;
					edSvc.DropDownControl(editor);
					// Returning the untouched string when nothing changed keeps its original
					// spelling; otherwise e.g. "0x0005" with bit 1 added becomes "0x0007".
					if (editor.Value == sav)
						return value;
					value = MyAST.NumValueToString(editor.Value, numBase);
				}
			}
			return value;
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
			if (context != null && context.Instance != null) {
				return UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}
	}
}
