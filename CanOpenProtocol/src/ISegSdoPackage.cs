namespace CanOpenProtocol
{
  /// <summary>
  /// Interface to all SDO package, that has a toggle bit.
  /// </summary>
  internal interface ISegSdoPackage : ISdoPackage
  {
    /// <summary>
    /// Toggle bit.
    /// </summary>
    bool    T       { get; }
  }
}
