/*
 * Lets a property grid edit a vendor as text. The constructor collects every vendor in
 * VendorDB.Instance as a display string, sorts the list, and offers it as a drop-down that is not
 * exclusive. ConvertFrom maps a display string, a hex ID string or a uint ID back to a
 * VendorDB.Vendor, and ConvertTo turns a vendor into its display text or its ID. The constructor
 * relies on the ConvertTo override, because base.ConvertTo(value, type) dispatches to the virtual
 * overload.
 */
using System;
using System.Collections;
using System.Globalization;
using CommBase;
using DeviceNetObjectLibrary;
using Eds;
using Eds.ObjDir;

namespace CanOpenProtocol
{
  public class VendorIDTypeConverter : System.ComponentModel.StringConverter 
  {
    System.ComponentModel.TypeConverter.StandardValuesCollection svc;
    
    public VendorIDTypeConverter() : base()
    {
      System.Collections.ArrayList al = new System.Collections.ArrayList();

      // Each entry is built by this class's ConvertTo override, so the entries match exactly what
      // ConvertFrom compares against.
      foreach(VendorDB.Vendor v in VendorDB.Instance)
        al.Add(base.ConvertTo(v, typeof(string)));

      al.Sort();

      svc = new System.ComponentModel.TypeConverter.StandardValuesCollection(al);
    }

    public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
    {
      return true;
    }

    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
    {
      return svc;
    }

    public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
    {
      // Returning false lets the user type a value that is not in the list, such as a hex vendor
      // ID.
      return false;
    }

    public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
    {
      if(         sourceType == typeof(string) 
        ||  (sourceType == typeof(uint))
        ||  (sourceType == typeof(VendorDB.Vendor))
        )
        return true;
      return base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
    {
      if (destinationType == typeof(string) || destinationType == typeof(int))
        return true;
      return base.CanConvertTo (context, destinationType);
    }
    public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      // An exact display-name match wins. Only after that is the text tried as a hex ID, so "1A"
      // becomes 26. Parse failures are swallowed and the value stays the unchanged string.
      if (value is string)
      {
        foreach(VendorDB.Vendor v in VendorDB.Instance)
          if (((string)base.ConvertTo(v, typeof(string))) == ((string)value))
            return v;

        try	
        { 
          if	(value is string)	value = Convert.ToUInt32((string)value, 16); 
        }
        catch{}
      }

      // Looks up the ID by a linear scan. If no vendor has that ID, the uint is passed on to the
      // base StringConverter.
      if (value is uint)
      {
        foreach(VendorDB.Vendor v in VendorDB.Instance)
          if (v.ID == (uint)value)
          return v;
      }
      else if (value is VendorDB.Vendor)
        return value;
      return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      if (value is VendorDB.Vendor)
      {
        if (destinationType == typeof(uint))
        {
          return ((VendorDB.Vendor)value).ID;
        }
        else if (destinationType == typeof(string))
        {
          VendorDB.Vendor v = (VendorDB.Vendor) value;
          
          // A vendor with a non-empty department is shown as "Name - Department"; otherwise it is
          // shown as the name alone.
          if (v.Department.Length > 0)
            return v.Name + " - " + v.Department;
          else
            return v.Name;
        }
      }

      return base.ConvertTo (context, culture, value, destinationType);
    }
  }
}
