using System;
using ControlsBase;

namespace Eds.DeviceNet.Reader {
	/// <summary>
	/// Property grid view of a value node: the rows of EdsPropertyBag plus the value text, which
	/// can be edited (with the node's type editor when its description lists standard values).
	/// </summary>
	public class EdsValuePropertyBag : EdsPropertyBag {
		public EdsValuePropertyBag(MyAST ast)
			: base(ast) {
			Properties.Add(new PropertySpec(RM.GetString("properties.value"), typeof(string), RM.GetString("properties.misc"),
				RM.GetString("properties.desc.value"), null, ast.GetTypeEditor(), null));
		}

		protected override void OnGetValue(PropertySpecEventArgs e) {
			if (e.Property.Name == RM.GetString("properties.value"))
				e.Value = theAst.getText();
			else
				base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e) {
			if (e.Property.Name != RM.GetString("properties.value"))
				return;
			theAst.setText((string)e.Value);
			RaisePropertyChanged();
		}
	}
}
