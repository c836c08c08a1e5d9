namespace Command
{
  /// <summary>
  /// This interface has to be implemented by all Command Processors. The Command Processor pattern adds undo and redo to an application using the Command pattern. The application using the Command Processor must use the Do() method for all undoable operations.
  /// </summary>
  public interface ICommandProcessor
  {
    /// <summary>
    /// Gets an array of all the commands in the undo stack. The array should be in the order that the commands were done (oldest to newest).
    /// </summary>
    ICommand[] UndoStack { get; }

    /// <summary>
    /// Gets an array of all the commands in the redo stack.
    /// </summary>
    ICommand[] RedoStack { get; }
    
    /// <summary>
    /// Perform a command and add it to the command stack.
    /// </summary>
    /// <param name="command">The command to perform.</param>
    /// <returns>False, if the command could not be performed.</returns>
    bool Do(ICommand command);

    /// <summary>
    /// Undoes a certain number of commands.
    /// </summary>
    /// <param name="commands">The number of commands to undo.</param>
    /// <returns>Array of undone commands.</returns>
    ICommand[] Undo(int commands);
    /// <summary>
    /// Redoes a certain number of commands.
    /// </summary>
    /// <param name="commands">The number of commands to redo.</param>
    /// <returns>An array of redone commands</returns>
    ICommand[] Redo(int commands);
  }
}
