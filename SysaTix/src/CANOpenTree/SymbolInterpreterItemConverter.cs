/*
 * Supplies the drop-down values a property grid shows for symbol interpreter properties.
 */
using System;
using System.ComponentModel;
using SysaTix.CANOpenTree;
using Curve;

namespace SysaTix.CANOpenTree
{
  /// <summary>
  /// Converter class for Symbol
  /// </summary>
  public class SymbolInterpreterItemConverter : StringConverter
  {
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
      // The property whose name matches the localized axis-name text also accepts typed values not
      // in the list; every other property is limited to the list.
      if ( context.PropertyDescriptor.Name == RM.GetString("ccpb.properties.axis.name") )
      {
        return false;
      }

      return true;
    }

    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      // Values are chosen by the property's type name: for Curve.CCAxis the axis list of the
      // entry's view is refreshed and offered, and otherwise fixed placeholder lists are returned.
      switch (context.PropertyDescriptor.PropertyType.FullName)
      {
        case "Curve.CCAxis":
          SymbolInterpreterItem.PropertyBag propertyBag = context.Instance as SymbolInterpreterItem.PropertyBag;
          if ( propertyBag != null )
          {
            propertyBag.SymbolInterpreterEntry.ListView.UpdateAxisCollection();
            return new TypeConverter.StandardValuesCollection(propertyBag.SymbolInterpreterEntry.ListView.AxisCollection);
          }
          return new TypeConverter.StandardValuesCollection(new string[] { "xxxx" });
        default:
          return new TypeConverter.StandardValuesCollection(new string[] { "Error" });
      }
    }
  }
}
