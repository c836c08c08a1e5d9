namespace DeviceNetEdsEditor
{
    /// <summary>
    /// For property bags that offer the project's rack names as the choices of a rack entry.
    /// </summary>
    public interface IAmARacker
    {
        /// <summary>
        /// The product names of the project's racks, or null when there are none.
        /// </summary>
        string[] GetRackNames();
    }
}
