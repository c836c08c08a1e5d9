using System;

namespace CommBase
{
    /// <summary>
    /// This is the interface returned by <see cref="ICommOutgoingErr"/>.
    /// </summary>
	public interface ICommException
	{
        /// <summary>
        /// String representation of the exception.
        /// </summary>
		string Message { get;}
	}
}
