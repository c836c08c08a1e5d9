using System;

namespace ControlsBase
{
	/// <summary>
	/// Property bag of the items the program shows in its property editor. It tells the editor
	/// when its values changed (PropertyChanged) or when another bag takes its place (Replaced),
	/// and takes texts edited in the columns of a tree (SetColumnValue).
	/// </summary>
	public class CanPropertyBag : PropertyBag
	{
		/// <summary>
		/// Names the bag that takes the place of the sender.
		/// </summary>
		public class ReplacedEventArgs : EventArgs
		{
			private CanPropertyBag newPropertyBag;

			public ReplacedEventArgs(CanPropertyBag newPropertyBag)
			{
				this.newPropertyBag = newPropertyBag;
			}

			public CanPropertyBag NewPropertyBag
			{
				get { return newPropertyBag; }
			}
		}

		private ShowPropertyToolbar showToolbar = ShowPropertyToolbar.None;

		/// <summary>
		/// Raised when values of the bag changed, so an editor showing it reads them again.
		/// </summary>
		public event EventHandler PropertyChanged;

		/// <summary>
		/// Raised when a new bag stands for the same object, so an editor showing this bag shows
		/// the new one instead.
		/// </summary>
		public event EventHandler<ReplacedEventArgs> Replaced;

		/// <summary>
		/// Whether the property editor offers its toolbar (the comment button) for this bag.
		/// </summary>
		public ShowPropertyToolbar ShowToolbar
		{
			get { return showToolbar; }
			set { showToolbar = value; }
		}

		/// <summary>
		/// Takes the text the user edited in a column of the item's tree row. The base takes
		/// nothing.
		/// </summary>
		public virtual void SetColumnValue(int column, string text)
		{
		}

		/// <summary>
		/// Called when the editor's view changes (values or comments); bags that offer both
		/// rebuild their specs here. The base has nothing to rebuild.
		/// </summary>
		public virtual void Refresh(IPropertyEditor propertyEditor)
		{
		}

		public void RaisePropertyChanged()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}

		public void RaiseReplaced(CanPropertyBag newPropertyBag)
		{
			if (Replaced != null)
				Replaced(this, new ReplacedEventArgs(newPropertyBag));
		}
	}
}
