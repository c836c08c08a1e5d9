using System;

namespace CommBase.Protocol
{
    /// <summary>
    /// Represents a stream of packages.
    /// </summary>
    /// <remarks>
    /// <para>A stream is any kind of grouped message form.
    /// This may be a single message and an aknowledge
    /// for it or even many messages. Stream is volatile. A stream
    /// is removed by the protocol manager if it has been completed
    /// or has been timed out. Package are preserved until the
    /// protocol is reset.</para>
    /// <para>Another purpose is to track down interessting
    /// packages like datalog-transfers. Every package
    /// contains a reference for the above stream-manager.</para>
    /// </remarks>
    public interface IStream
    {
        /// <summary>
        /// Decodes one package that is part of this stream.
        /// </summary>
        /// <param name="canPackage">The raw data package.</param>
        /// <param name="error">An array of protocol errors</param>
        /// <returns></returns>
        IPackage StreamSegment(ICommPackage canPackage, out IError[] error);
        /// <summary>
        /// Get all packages of this stream.
        /// </summary>
        /// <returns></returns>
        IPackage[] GetPackages();

        /// <summary>
        /// Get number of packages of this stream.
        /// </summary>
        int PackageCount { get;}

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
        /// Get the current stream status.
        /// </summary>
        Status Status { get;}

        ICommPackage CommPackage { get;}
    }
}
