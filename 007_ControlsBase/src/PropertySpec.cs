namespace ControlsBase
{
	/// <summary>
	/// Handler for events raised about a property spec.
	/// </summary>
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
