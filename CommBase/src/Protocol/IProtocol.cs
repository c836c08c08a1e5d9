namespace CommBase.Protocol
{
    /// <summary>
    /// Represents a protocol decoder.
    /// </summary>
    public interface IProtocol 
    {
        /// <summary>
        /// Decode raw data.
        /// </summary>
        /// <param name="canPackage">The raw data with time and id.</param>
        /// <param name="error">Returns an array of errors of the analyzes</param>
        /// <returns></returns>
        IPackage Analyze(ICommPackage canPackage, out IError[] error);
    }
}
