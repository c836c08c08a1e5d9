using System;

namespace CommBase
{
    /// <summary>
    /// Represents a package send or received via a <see cref="ICommInterface"/>.
    /// </summary>
	public interface ICommPackage : ICloneable
	{
        /// <summary>
        /// Get the unique ID for this package
        /// </summary>
		uint ID { get;set;}

        /// <summary>
        /// Get the payload data of the package
        /// </summary>
        byte[] Data { get;}

        /// <summary>
        /// Get the time stample
        /// </summary>
        DateTime Time { get;set;}

        /// <summary>
        /// Returns true if the Time is really the
        /// timestamp of the system time when the data is received.
        /// Some driver don't provide correct timestamps.
        /// In this case false has to be returned.
        /// </summary>
        bool TimeValid { get;}

        /// <summary>
        /// Gets and stets the brush number which should be used for display.
        /// To be used if the display doesn't distinguish.
        /// </summary>
        int BrushIndex { get; set;}

	}
}
