namespace CommBase
{
	/// <summary>
	/// Provides an interface for a CommPackage for displaying errors
	/// </summary>
	public interface ICommOutgoingErr: IOutgoingCommPackage
	{
        /// <summary>
        /// Get the associated error of this CommPackage
        /// </summary>
		ICommException Error { get;}

	}
}
