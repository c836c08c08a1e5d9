namespace CommBase
{
    /// <summary>
    /// Represents a package sent via <see cref="ICommInterface"/>.
    /// </summary>
	public interface IOutgoingCommPackage : ICommPackage
	{
        /// <summary>
        /// Name of the outgoing package for identification.
        /// </summary>
		string Name { get;}
	}

	public interface IIncomingCommPackage : ICommPackage
	{
	}
}
