namespace CanUserFilter {
	/// <summary>
	/// Marker of all user filter classes; FilterClassList looks it up by its full name.
	/// </summary>
	public interface IUserFilter {
	}
}
