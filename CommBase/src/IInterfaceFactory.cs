namespace CommBase
{
    /// <summary>
    /// Provides methods to handle interface loading.
    /// </summary>
    public interface IInterfaceFactory
    {
        /// <summary>
        /// Create a new <see cref="ICommInterface"/> or load from previous state.
        /// </summary>
        /// <returns>
        /// Either an <see cref="ICommInterface"/> that needs to be configured,
        /// and has no previous state or have loaded a state.
        /// Or anew <see cref="ICommInterface"/> that was created with an existing
        /// state and probably already connected to the specified resource and working.
        /// </returns>
        /// <seealso cref="ICommInterface.Save"/>
        /// <seealso cref="ICommInterface.Load"/>
        ICommInterface[] Create();
    }
}
