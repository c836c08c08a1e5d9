using CommBase.Filter;

namespace ControlsBase
{
	/// <summary>
	/// The program's shared tool windows, set once by the main window and used by all parts.
	/// </summary>
	public class CommonWindows
	{
		private static readonly CommonWindows instance = new CommonWindows();

		private IMessageWindow messageWindow;
		private IPropertyEditor propertyEditor;
		private IFilterWindow filterControl;

		private CommonWindows()
		{
		}

		public static CommonWindows Instance
		{
			get { return instance; }
		}

		public IMessageWindow MessageWindow
		{
			get { return messageWindow; }
			set { messageWindow = value; }
		}

		public IPropertyEditor PropertyEditor
		{
			get { return propertyEditor; }
			set { propertyEditor = value; }
		}

		/// <summary>
		/// The filter window; log windows hand it their filter manager when they get the focus.
		/// </summary>
		public IFilterWindow FilterControl
		{
			get { return filterControl; }
			set { filterControl = value; }
		}
	}
}
