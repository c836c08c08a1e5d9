/*
 * Builds the tree row for a CAN model object, and before that hooks the owning command tree's
 * handlers to the object's change events. Commands and folders are recognized through their cast
 * methods; anything else is treated as a symbol. Each row also subscribes its own handlers in its
 * constructor, so a change reaches both the tree and the row.
 */
using System;

namespace SysaTix.CANOpenTree
{ // *********************************************
  // *                                           *
  // *           Command Tree Item Factory       *
  // *                                           *
  // *********************************************
  public class CommandTreeItemFactory
  {
    private CommandTree commandTree;
    public CommandTreeItemFactory(CommandTree commandTree)
    {
      this.commandTree = commandTree;
    }

    public ICTBase Create(ICANBase canBase)
    {
      //**** CAN Command
      if (canBase.castCANCommand() != null)
      {
        CANCommand commandItem = canBase.castCANCommand();

        commandItem.CycleTimeChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_CycleTimeChanged);
        commandItem.DataChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_DataChanged);
        commandItem.DLCChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_DLCChanged);
        commandItem.NameChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_NameChanged);
        commandItem.TypeChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_TypeChanged);
        commandItem.SendActionChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_SendActionChanged);
        commandItem.CobIdChanged += new CANCommand.CANCommandDelegate(commandTree.canCommand_CobIdChanged);

        CTCommand inCommand = new CTCommand(commandItem, commandTree.ASCIIColumn);
        return inCommand;
      }
      //**** CAN Folder
      else if (canBase.castCANFolder() != null)
      {
        CANFolder canFolder = canBase.castCANFolder();
        canFolder.ItemAdded += new CANFolder.CANFolderDelegate(commandTree.canFolder_ItemAdded);
        canFolder.ItemRemoved += new CANFolder.CANFolderDelegate(commandTree.canFolder_ItemRemoved);
        canFolder.NameChanged += new CANFolder.CANFolderDelegate(commandTree.canFolder_NameChanged);

        CTFolder inFolder = new CTFolder(canFolder);
        return inFolder;
      }
      //**** Symbol
      else
      {
        // Anything that is neither a command nor a folder must be a symbol, because castSymbol's
        // result is used without a check.
        Symbol symbol = canBase.castSymbol();
        symbol.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(commandTree.Symbol_PropertyChanged);

        CTSymbol inSymbol = new CTSymbol(symbol);
        return inSymbol;
      }
    }
  }

}
