using System;

namespace CommBase
{
	/// <summary>
	/// Base interface for all drivers that have send and receive packages.
	/// </summary>
	public interface ICommInterface: IDisposable, ICloneable
	{
        /// <summary>
        /// Get the name of this interface.
        /// </summary>
		string Name { get;}

        /// <summary>
        /// Get the name of the manufacturer of this interface.
        /// </summary>
        string Manufacturer { get;}

        /// <summary>
        /// Get the info string about this interface.
        /// </summary>
        string Info { get;}

        /// <summary>
        /// Indicates if this interface is currently online.
        /// </summary>
		bool Online { get; set;}

        /// <summary>
        /// Allows <see cref="IInterfaceFactory"/> to save the whole interface state.
        /// </summary>
        /// <returns></returns>
        string Save();

        /// <summary>
        /// Allows <see cref="IInterfaceFactory"/> to load and restore a whole interface state.
        /// </summary>
        /// <param name="xmlString"></param>
        void Load(string xmlString);
    }
}
