namespace Command
{
  /// <summary>
  /// The CompoundCommand ia a default implementation for a compound command.
  /// </summary>
  public class CompoundCommand : ICommand
  {
    /// <summary>
    /// Children run in the order they were added. Subclasses may override Do and Undo over this
    /// list.
    /// </summary>
    protected System.Collections.ArrayList commands = new System.Collections.ArrayList();
    private string name;
    
    /// <summary>
    /// Creates the compound command.
    /// </summary>
    /// <param name="name">The name of the command.</param>
    public CompoundCommand(string name)
    {
      this.name=name;
    }
    /// <summary>
    /// Adds a command to the sequence of commands.
    /// </summary>
    /// <param name="command">The command to add.</param>
    public void Add(ICommand command)
    {
      commands.Add(command);
    }
    /// <summary>
    /// Gets whether or not this is a reversible command.
    /// </summary>
    public bool Reversible
    {
      get
      {
        // An empty compound counts as reversible. One non-reversible child makes the whole group
        // non-reversible, so the processor drops its history after running it.
        foreach(ICommand command in commands)
          if(!command.Reversible) return false;
        return true;
      }
    }
    /// <summary>
    /// Gets the name of this command.
    /// </summary>
    public string Name
    {
      get
      {
        return name;
      }
    }

    /// <summary>
    /// Executes the contained commands in sequence.
    /// </summary>
    /// <returns>False if any of the contained commands could not be executed.</returns>
    public virtual bool Do()
    {
      // Stops at the first failing child. Children that already ran stay applied.
      foreach(ICommand command in commands)
        if(!command.Do()) return false;
      return true;
    }
    /// <summary>
    /// Undoes the contained commands in reverse sequence.
    /// </summary>
    /// <returns>False if any of the contained commands could not be undone.</returns>
    public virtual bool Undo()
    {
      // Undoes from last to first, so each child is reversed against the state it left behind.
      for(int i=commands.Count-1; i>=0; i--)
        if(!((ICommand)(commands[i])).Undo()) return false;
      return true;
    }
  }
}
