using CommBase.Protocol;

namespace CanOpenProtocol
{
  /// <summary>
  /// A decoded CANopen message.
  /// </summary>
  public interface ICanOpenPackage : IPackage
  {
    CanUserFilter.CanOpenInfo.KindOf KindOf { get; }
  }

  /// <summary>
  /// An SDO transfer with the COB-IDs of its request and response.
  /// </summary>
  public interface ISdo : IPackage
  {
    int RSdoID { get; }
    int TSdoID { get; }
  }

  /// <summary>
  /// A PDO with the mappings of the devices transmitting and receiving it.
  /// </summary>
  public interface IPdoPackage : IPackage
  {
    /// <summary>
    /// One slot per device of the bus; null for devices that do not transmit the PDO.
    /// </summary>
    IPdoNodePackageMapping[] TransmitNodeMapping { get; }
    /// <summary>
    /// One slot per device of the bus; null for devices that do not receive the PDO.
    /// </summary>
    IPdoNodePackageMapping[] ReceiveNodeMapping { get; }
  }

  /// <summary>
  /// The mapping of one device for one PDO.
  /// </summary>
  public interface IPdoNodePackageMapping
  {
    IPdoField[] GetFields();
  }

  /// <summary>
  /// One mapped object within a PDO's data.
  /// </summary>
  public interface IPdoField : IField
  {
    int Index { get; }
    int SubIndex { get; }
  }

  /// <summary>
  /// A message with the nodes that produce and consume it.
  /// </summary>
  public interface IProducerConsumer
  {
    int[] ConsumerNodes { get; }
    int[] ProducerNodes { get; }
  }
}
