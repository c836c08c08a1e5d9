/*
 * Holds a DeviceNet service's class number, instance number and service ID, plus an optional name,
 * all set once by a constructor and exposed read-only.
 */
namespace DeviceNetProtocol.Communication
{
  /// <summary>
  /// A DeviceNet service
  /// </summary>
  public class Service
  {
    #region Private Attributes

    private int classID;
    private int instance;
    private int id;
    private string name;

    #endregion

    #region Public Properties

    public int Class => classID;
    public int Instance => instance;
    public int ID => id;
    /// <summary>
    /// The three-argument constructor leaves name null, so this falls back to an empty string and
    /// callers never receive null.
    /// </summary>
    public string Name => name == null ? string.Empty : name;

    #endregion

    #region Constructors

    public Service(int classID, int instance, int id)
    {
      this.classID = classID;
      this.instance = instance;
      this.id = id;
    }

    public Service(int classID, int instance, int id, string name)
    {
      this.classID = classID;
      this.instance = instance;
      this.id = id;
      this.name = name;
    }

    #endregion
  }
}
