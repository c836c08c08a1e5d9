using System;

namespace CommBase
{
	/// <summary>
	/// Provides a read only interface to the log file
	/// </summary>
	public interface IReadonlyCommLog : IDisposable
	{
        /// <summary>
        /// Get the number of entries in the logfile
        /// </summary>
		uint Count { get;}

        /// <summary>
        /// Get an arbitrary amount of CommPackages from the Log
        /// </summary>
        /// <param name="start">Start index</param>
        /// <param name="count">Amount of CommPackages to be collected</param>
        /// <returns>Returns an array of CommPackages with the lenght &lt; count</returns>
		ICommPackage[] Get(uint start, int count);
	}
}
