namespace CanOpenProtocol
{
  /// <summary>
  /// Class for handling a complete SDO transfer.
  /// </summary>
  internal interface ISdoProperty : ISdoPackage
  {
    /// <summary>
    /// Get a text on the status of SDO communication
    /// </summary>
    string    GetStatusText         ();
    /// <summary>
    /// The number of bytes transfered until now.
    /// </summary>
    int       TransferedBytes       { get; }
    /// <summary>
    /// The number of bytes we are to transfer.
    /// </summary>
    int       ExpectedBytes         { get; }

    /// <summary>
    /// Returns the transferred data; it has no doc comment, unlike the other members.
    /// TransferedBytes and ExpectedBytes give the transfer progress.
    /// </summary>
    byte[] GetData                 ();
  }
}
