using System;

namespace CanOpenProtocol
{
  /// <summary>
  /// The devices known on a bus.
  /// </summary>
  public interface IBusInfo
  {
    /// <summary>
    /// All devices, sorted by node number.
    /// </summary>
    IDeviceInfo[] GetDeviceInfos();
  }

  /// <summary>
  /// Called when an edit of a device produced a modified copy of the bus.
  /// </summary>
  public delegate void BusInfoEventHandler(BusInfo modified, BusInfo.Device original);

  /// <summary>
  /// Communication settings of one CANopen device: node, COB-IDs of its SDOs, PDOs, EMCY, SYNC and
  /// TIME, its PDO mappings and object directory. Numbers are zero-based; -1 means none.
  /// </summary>
  public interface IDeviceInfo
  {
    int Node { get; }

    bool UseSdoBlockTransfer { get; }
    int SdoBlockTransferSize { get; }
    bool UseSdoBlockTransferFallback { get; }

    int GetRSdoFromCobID(int cobID);
    int GetTSdoFromCobID(int cobID);
    int GetRPdoFromCobID(int cobID);
    int GetTPdoFromCobID(int cobID);

    int GetCobIDForRSdo(int sdoNumber);
    int GetCobIDForTSdo(int sdoNumber);
    int GetCobIDForRPdo(int pdoNumber);
    int GetCobIDForTPdo(int pdoNumber);

    int Emcy { get; }
    int Sync { get; }
    int Time { get; }

    IMapping[] GetRPdoMapping();
    IMapping[] GetTPdoMapping();

    IObjectDirectory ObjectDirectory { get; }
  }

  /// <summary>
  /// A device whose communication settings can be changed.
  /// </summary>
  public interface IDeviceWritable : IDeviceInfo, ICloneable
  {
    new int Node { set; }
    new int Emcy { set; }
    new int Time { set; }
    new int Sync { set; }
    new bool UseSdoBlockTransfer { set; }
    new int SdoBlockTransferSize { set; }
    new bool UseSdoBlockTransferFallback { set; }

    bool AddRSdo(int cobID, int sdoNumber);
    bool AddTSdo(int cobID, int sdoNumber);
    bool AddRPdo(int cobID, int pdoNumber);
    bool AddTPdo(int cobID, int pdoNumber);

    bool AddRPdoMapEntry(int pdo, byte entry, byte bits, ushort index, byte sub);
    bool AddTPdoMapEntry(int pdo, byte entry, byte bits, ushort index, byte sub);
    void UpdateRPdoMapping();
    void UpdateTPdoMapping();
    void SetRPdoMapEnabled(int pdo, int enabledEntries);
    void SetTPdoMapEnabled(int pdo, int enabledEntries);

    /// <summary>
    /// Suspends rebuilding the mappings until EndUpdate.
    /// </summary>
    void BeginUpdate();
    void EndUpdate();
  }

  /// <summary>
  /// One PDO mapping: its entries and how many of them are enabled (sub 0).
  /// </summary>
  public interface IMapping
  {
    IMappingEntry[] Entries { get; }
    int EnabledEntries { get; }
  }

  /// <summary>
  /// One mapped object of a PDO.
  /// </summary>
  public interface IMappingEntry
  {
    ushort Index { get; }
    byte Subindex { get; }
    byte Bits { get; }
    string Name { get; }
    string Comment { get; }
  }

  /// <summary>
  /// Object directory of a device.
  /// </summary>
  public interface IObjectDirectory : ICloneable
  {
    /// <summary>
    /// The object at an index, or null.
    /// </summary>
    IIndex this[int index] { get; }

    /// <summary>
    /// Create a subindex. The type is implicitly derived from index/subindex.
    /// </summary>
    bool CreateSubIdx(int index, byte sub);
  }

  /// <summary>
  /// Object directory whose values can be written.
  /// </summary>
  public interface IObjectDirectoryWriteable : IObjectDirectory
  {
    IIndexWriteable GetIndexWriteable(int index);
  }

  /// <summary>
  /// One object of an object directory.
  /// </summary>
  public interface IIndex
  {
    ISubIndex this[byte sub] { get; }
    int Length { get; }
    string Name { get; }
    ushort DataType { get; }
    string Description { get; }
  }

  /// <summary>
  /// Object whose subindexes can be written.
  /// </summary>
  public interface IIndexWriteable : IIndex
  {
    ISubIndexWriteable GetSubIndexWriteable(byte sub);
  }
}
