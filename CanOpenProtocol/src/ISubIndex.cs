namespace CanOpenProtocol
{
  /// <summary>
  /// Interface to a subindex.
  /// </summary>
  public interface ISubIndex
  {
    /// <summary>
    /// Gte the value of the subindex.
    /// </summary>
    int       Value             { get; }
    /// <summary>
    /// Gte the name of the subindex.
    /// </summary>
    string    Name              { get; }
    /// <summary>
    /// The data type of the subindex.
    /// </summary>
    ushort    DataType          { get; }
    /// <summary>
    /// Get the description of the subindex.
    /// </summary>
    string    Description       { get; }
    /// <summary>
    /// Indicator that the subindex is read only.
    /// </summary>
    bool      ReadOnly          { get; }
  }
  
  /// <summary>
  /// Interface to a subindex, that can be both written and read.
  /// </summary>
  public interface ISubIndexWriteable : ISubIndex
  {
    /// <summary>
    /// Value of the subindex.
    /// </summary>
    new int Value { get; set; }
  }
}
