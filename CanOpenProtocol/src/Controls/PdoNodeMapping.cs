using System;
using System.ComponentModel;
using System.Globalization;
using CommBase.Protocol;

namespace CanOpenProtocol.Controls {
  /// <summary>
  /// What one node maps into a PDO package, as the node receives (consumer) or transmits
  /// (producer) it. Its TypeConverter expands into one row per mapped object with its value.
  /// </summary>
  public class PdoNodeMapping {
    private int node;
    private Pdo package;
    private IBusInfo busInfo;
    private bool consumer;

    public PdoNodeMapping(int node, Pdo package, IBusInfo busInfo, bool consumer) {
      this.node = node;
      this.package = package;
      this.busInfo = busInfo;
      this.consumer = consumer;
    }

    /// <summary>
    /// The mapped fields of the node, or null when the node has no mapping for this PDO.
    /// </summary>
    private IPdoField[] GetFields() {
      // The node mappings are indexed in parallel with GetDeviceInfos().
      IDeviceInfo[] devices = busInfo.GetDeviceInfos();
      IPdoNodePackageMapping[] maps = consumer ? ((IPdoPackage)package).ReceiveNodeMapping : ((IPdoPackage)package).TransmitNodeMapping;
      for (int i = 0; i < devices.Length && i < maps.Length; i++)
        if (devices[i].Node == node && maps[i] != null)
          return maps[i].GetFields();
      return null;
    }

    public override string ToString() {
      return string.Format(RM.GetString("nodeNo"), node);
    }

    /// <summary>
    /// Shows the node and expands into its mapped objects (read only).
    /// </summary>
    public class TypeConverter : ExpandableObjectConverter {
      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
        if (destinationType == typeof(string) && value is PdoNodeMapping)
          return value.ToString();
        return base.ConvertTo(context, culture, value, destinationType);
      }

      public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
        return true;
      }

      public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
        PropertyDescriptorCollection col = new PropertyDescriptorCollection(null);
        PdoNodeMapping mapping = value as PdoNodeMapping;
        IPdoField[] fields = mapping == null ? null : mapping.GetFields();
        if (fields != null) {
          int i = 0;
          foreach (IPdoField field in fields)
            col.Add(new FieldDescriptor(field, i++));
        }
        return col;
      }
    }

    /// <summary>
    /// One mapped object as a read-only row: "index sub name" and its value in hex.
    /// </summary>
    private class FieldDescriptor : PropertyDescriptor {
      private IPdoField pdoField;

      public FieldDescriptor(IPdoField field, int position)
        : base(string.Format("{0} {1:X4}sub{2:X2} {3}", position, field.Index, field.SubIndex, field.Name), null) {
        pdoField = field;
      }

      public override string Description { get { return pdoField.Description; } }
      public override Type ComponentType { get { return typeof(PdoNodeMapping); } }
      public override bool IsReadOnly { get { return true; } }
      public override Type PropertyType { get { return typeof(string); } }
      public override bool CanResetValue(object component) { return false; }
      public override object GetValue(object component) { return pdoField.Value; }
      public override void ResetValue(object component) { }
      public override void SetValue(object component, object value) { }
      public override bool ShouldSerializeValue(object component) { return false; }
    }
  }
}
