namespace Command
{
  /// <summary>
  /// The ICommand interface is used to enforce that a command is represented as an object that can be stored, as well as being used for another Command Pattern, namely the Command Processor.
  /// </summary>
  public interface ICommand
  {

    /// <summary>
    /// Gets whether or not this command is reversible. If a command is not reversible, it has to be excluded from the undo stack when it is used in the Command Processor Patter (this can be done appropriately by the Processor).
    /// </summary>
    bool Reversible { get; } 

    /// <summary>
    /// Gets the name of this command. This can be used to keep a list of user selected commands. For instance, the command pattern provides a dropdown list displaying the last commands by their names.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Performs the command (initially and on re-doing).
    /// </summary>
    bool Do();

    /// <summary>
    /// Undoes the command.
    /// </summary>
    bool Undo();
  }
}
