using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ControlsBase
{
	/// <summary>
	/// Dock panel content that hosts one control, filling it, and takes the control's text as
	/// its title.
	/// </summary>
	public class DockContainer : DockContent
	{
		private Control control;

		public DockContainer(Control control)
		{
			this.control = control;
			Text = control.Text;
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
		}

		/// <summary>
		/// The hosted control.
		/// </summary>
		public Control Control
		{
			get { return control; }
		}

		/// <summary>
		/// The layout file names each window by the type of its control.
		/// </summary>
		protected override string GetPersistString()
		{
			return control.GetType().ToString();
		}
	}
}
