using CommBase.Protocol;

namespace CanOpenProtocol
{
  /// <summary>
  /// Interface to a SDO transfer.
  /// </summary>
  public interface ISdoPackage : ICanOpenPackage, IPackage
  {
    /// <summary>
    /// SDO number (0 or 1).
    /// </summary>
    int   SdoNumber       { get; }
    /// <summary>
    /// Index for data to transfer.
    /// </summary>
    int   Index           { get;}
    /// <summary>
    /// Subindex for data to transfer.
    /// </summary>
    int   Subindex        { get; }
    /// <summary>
    /// Get the x value (0 or 1).
    /// </summary>
    int   X               { get; }
  }
}
