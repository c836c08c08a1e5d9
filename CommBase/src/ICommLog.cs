namespace CommBase
{
	/// <summary>
	/// Provides the interface for a CommLog
	/// </summary>
	public interface ICommLog : System.IDisposable,IReadonlyCommLog
	{
        /// <summary>
        /// Delegate that should be called if a package was sent
        /// </summary>
        /// <param name="package">The package that was sent</param>
		void Sent(IOutgoingCommPackage package);

        /// <summary>
        /// Delegate that should be called if packages were received
        /// </summary>
        /// <param name="packages">The packages that were received</param>
		void Received(IIncomingCommPackage[] packages);
	}
}
