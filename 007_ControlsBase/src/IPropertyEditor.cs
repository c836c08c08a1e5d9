namespace ControlsBase
{
	public interface IPropertyEditor
	{
		void Refresh();
        void Focus();
        void Select(string name);
        /// <summary>
        /// Shows several property bags at once.
        /// </summary>
        void SelectProperties(CanPropertyBag[] properties);
        /// <summary>
        /// Controls whether the comment area is shown.
        /// </summary>
        bool ShowComments{set; get;}
        System.Windows.Forms.GridItem ParentGridItem{get;}
	}

    public enum ShowPropertyToolbar { None, Comment }
}
