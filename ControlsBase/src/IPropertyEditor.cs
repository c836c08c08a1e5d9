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

    /// <summary>
    /// Comment shows the editor's toolbar button that switches between values and comments; the
    /// other names than None all mean Comment.
    /// </summary>
    public enum ShowPropertyToolbar { None, Comment,
        Yes = Comment, True = Comment, ShowCommentButton = Comment, ShowColumnHeaders = Comment, Sometimes = Comment, Default = Comment }
}
