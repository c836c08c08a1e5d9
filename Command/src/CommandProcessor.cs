namespace Command
{
  /// <summary>
  /// The CommandProcessor class is the default implementation of the Command Processor.
  /// </summary>
  public class CommandProcessor : ICommandProcessor
  {
    /// <summary>
    /// Done runs oldest to newest, so its last element is the next to undo. Undone's last element
    /// is the most recently undone, so it is the next to redo.
    /// </summary>
    private System.Collections.ArrayList Done = new System.Collections.ArrayList();
    private System.Collections.ArrayList Undone = new System.Collections.ArrayList();

    private void Clear()
    {
      Done.Clear();
      Undone.Clear();
    }

    /// <summary>
    /// Creates a standard CommandProcessor.
    /// </summary>
    public CommandProcessor()
    {
    }
    /// <summary>
    /// Gets an array of all the commands in the UndoStack.
    /// </summary>
    public ICommand[] UndoStack
    {
      get
      {
        return (ICommand[])Done.ToArray(typeof(ICommand));
      }
    }
    /// <summary>
    /// Gets an array of all the commands in the RedoStack.
    /// </summary>
    public ICommand[] RedoStack
    {
      get
      {
        return (ICommand[])Undone.ToArray(typeof(ICommand));
      }
    }
    /// <summary>
    /// Executes a command.
    /// </summary>
    /// <param name="command">The command to execute. If the Do method of the command returns false, the command will be ignored.
    /// </param>
    /// <returns>True if the command could be executed, false otherwise</returns>

    public bool Do(ICommand command)
    {
        if(!command.Do()) return false;
        // A new reversible command empties the redo list, because those entries were undone from a
        // state that no longer exists. A non-reversible command wipes all history, because nothing
        // before it can be undone across it.
        if(command.Reversible)
        {
          Done.Add(command);
          Undone.Clear();
        }
      else
        Clear();
      return true;
    }
    /// <summary>
    /// Undoes a certain number of commands.
    /// </summary>
    /// <param name="commands">The number of commands to undo.</param>
    /// <returns>Array of undone commands.</returns>
    public ICommand[] Undo(int commands)
    {
      if(commands==0) 
        return new ICommand[0];

      System.Collections.ArrayList undo = new System.Collections.ArrayList();

      // A zero or negative count returns an empty array. A count larger than the stack stops early
      // and returns what was undone.
      for(int i=0; i<commands; i++)
      {
        if(Done.Count<=0)
        {
          return (ICommand[])undo.ToArray(typeof(ICommand));
        }


        ICommand command = (ICommand) Done[Done.Count-1];
        
        // A failed Undo empties both lists. The next pass then finds Done empty and returns only
        // the commands undone before the failure.
        if(command.Undo()) 
        {
          undo.Add(command);
          Done.RemoveAt(Done.Count-1);
          Undone.Add(command);
        }
        else
          Clear();

      }
      return (ICommand[])undo.ToArray(typeof(ICommand));

    }
    /// <summary>
    /// Redoes a certain number of commands.
    /// </summary>
    /// <param name="commands">The number of commands to redo.</param>
    /// <returns>An array of redone commands</returns>
    public ICommand[] Redo(int commands)
    {
      if(commands==0) 
        return new ICommand[0];

      System.Collections.ArrayList redo = new System.Collections.ArrayList();

      for(int i=0; i<commands; i++)
      {
        if(Undone.Count<=0) 
        {
          return (ICommand[])redo.ToArray(typeof(ICommand));
        }
        ICommand command = (ICommand) Undone[Undone.Count-1];
        // Redo runs Do again and moves the command back onto Done. A failure clears both lists, as
        // in Undo.
        if(command.Do())
        {
          redo.Add(command);
          Undone.RemoveAt(Undone.Count-1);
          Done.Add(command);
        }
        else
          Clear();
      }
      return (ICommand[])redo.ToArray(typeof(ICommand));

    }
  }
}
