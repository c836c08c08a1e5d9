namespace CommBase.Protocol
{
    /// <summary>
    /// Represents the view of an error of a <see cref="IPackage"/>.
    /// </summary>
    /// <seealso cref="IPackage"/><seealso cref="IStream"/>
    public enum ErrorLevel
    {
        /// <summary>
        /// A protocol error: the packet does not comply with a norm.
        /// </summary>
        Error,
        /// <summary>
        /// A warning: the package does comply with the norm, but the contents
        /// is likely to produce errors.
        /// </summary>
        Warning,
        /// <summary>
        /// The package is unsafe. It could be misinterpreted or the package may crash
        /// another devices, but is is no violation of the norm.
        /// </summary>
        Unsafe,
        /// <summary>
        /// Some unknow error level.
        /// </summary>
        Unknown,
        /// <summary>
        /// Just a text description of the package.
        /// </summary>
        Description,
        OK,
        Interpretation,
        Fatal,
        Information
    }

    /// <summary>
    /// Represents an error of a <see cref="IPackage"/> or a whole <see cref="IStream"/>.
    /// </summary>
    /// <seealso cref="IPackage"/><seealso cref="IStream"/>
    public interface IError
    {
        /// <summary>
        /// The package the error was found in.
        /// </summary>
        IPackage Package { get; }
        /// <summary>
        /// The stream the error belongs to, for errors that concern a whole stream, not a single
        /// package.
        /// </summary>
        IStream Stream { get; }
        string Description { get; }
        string Name { get; }
        /// <summary>
        /// Ranges from protocol violations (Error) down to plain descriptive text (Description).
        /// </summary>
        ErrorLevel Level { get; }
    }
}
