using CanComm;

namespace CanOpenProtocol
{
  /// <summary>
  /// Interface to classed that use a CAN Interface and also has a node number.
  /// </summary>
  public interface IUseCanInterface
  {
    /// <summary>
    /// The CAN interface used.
    /// </summary>
    ICanInterface   CanInterface  { get; }
    /// <summary>
    /// The node number assigned.
    /// </summary>
    int             NodeNumber    { get; set; }
  }
}
