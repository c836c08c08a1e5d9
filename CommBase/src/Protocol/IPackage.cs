using System;

namespace CommBase.Protocol
{
    /// <summary>
    /// A status of an <see cref="IStream"/>.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Stream is incomplete, more packages expected.
        /// </summary>
        Open,
        /// <summary>
        /// Stream is complete, no more packages expected.
        /// </summary>
        Complete,
        /// <summary>
        /// Stream has timed out.
        /// </summary>
        Timeout,
        /// <summary>
        /// Stream has been aborted.
        /// </summary>
        Abort,
        Error,
        None = Open, Pending = Open, Waiting = Open,
        Completed = Complete, Received = Complete,
        Timeover = Timeout, Timeouted = Timeout,
        Aborted = Abort
    }

    /// <summary>
    /// Represents a package of an <see cref="IStream"/>
    /// created by an <see cref="IProtocol"/> instance.
    /// </summary>
    /// <seealso cref="IProtocol"/><seealso cref="IStream"/>
    public interface IPackage
    {
        /// <summary>
        /// Get the <see cref="IStream"/> this package belongs to.
        /// </summary>
        IStream Stream { get;}
        /// <summary>
        /// Get the <see cref="ICommPackage"/> this package was constructed from.
        /// </summary>
        ICommPackage CommPackage { get;}
        /// <summary>
        /// Get the node that send this package. (0-127)
        /// </summary>
        int Node { get;}
        /// <summary>
        /// Get the general (usally short) string identifining the type of the object contained in the package.
        /// </summary>
        string Object { get;}
        /// <summary>
        /// Get a full description of the contained data. May contain help and stuff
        /// like that.
        /// </summary>
        string Description { get;}
        /// <summary>
        /// Get all fields of this package. May contain multiple elements due to more
        /// complex types of objects.
        /// </summary>
        /// <returns>An array of <see cref="IField"/> instances</returns>
        IField[] GetFields();
        /// <summary>
        /// Get and set protocol specific properties.
        /// </summary>
        object Properties { get;}
    }
}
