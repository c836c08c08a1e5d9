/*
 * Picks the property-bag class for a CAN model object and defines the event arguments that carry
 * the name of a changed property.
 */
using ControlsBase;
using System;
using SysaTix.CANOpenTree;

namespace SysaTix.CANOpenTree
{
  public class PropertyBagFactory
  {
    public static ControlsBase.CanPropertyBag Create(ICANBase canBase)
    {
      // Folder
      if (canBase is CANFolder)
        return new FolderPropertyBag((CANFolder)canBase);
      //Symboltable entry
      else if (canBase is Symbol)
        return new SymbolPropertyBag((Symbol)canBase);
      // Command
      else
      {
        // Determine type
        CANCommand command = (CANCommand)canBase;
        // Raw and RTR commands get their own bags, and any other command type falls back to the
        // Raw bag; so CTCommand swaps bags only when a type change crosses between RTR and the
        // rest.
        switch (command.Type)
        {
          case CANCommand.CMDType.Raw:
            return new RawCommandPropertyBag(command);
          case CANCommand.CMDType.RTR:
            return new RTRCommandPropertyBag(command);
          default:     // Command type not found -> default: create Raw command
            return new RawCommandPropertyBag(command);
        }
      }
    }
  }

  /// <summary>
  /// CTSymbol compares PropertyName with "Name" to decide whether to refresh its text.
  /// </summary>
  public class PropertyChangedEventArgs : EventArgs
  {
    public string PropertyName { get; private set; }

    public PropertyChangedEventArgs(string propertyName )
    {
      PropertyName = propertyName;
    }
  }
}
