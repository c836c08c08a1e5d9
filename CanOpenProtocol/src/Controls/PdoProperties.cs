using System;
using System.ComponentModel;
using System.Globalization;

namespace CanOpenProtocol.Controls {
  /// <summary>
  /// One PDO of a bus device as a property value: its COB-ID and its mapping entries.
  /// </summary>
  public class PdoProperties {
    private BusInfo.Device.PropertyBag bag;
    private int number;
    private bool rPdo;
    private DeviceInfoProxy deviceInfo;

    public PdoProperties(BusInfo.Device.PropertyBag bag, int number, bool rPdo, DeviceInfoProxy deviceInfo) {
      this.bag = bag;
      this.number = number;
      this.rPdo = rPdo;
      this.deviceInfo = deviceInfo;
    }

    private int CobId {
      // -1 stands for no COB-ID for this PDO number.
      get { return rPdo ? deviceInfo.GetCobIDForRPdo(number) : deviceInfo.GetCobIDForTPdo(number); }
    }

    private IMapping Mapping {
      get {
        IMapping[] maps = rPdo ? deviceInfo.GetRPdoMapping() : deviceInfo.GetTPdoMapping();
        // number indexes the mapping array from zero; a number past the device's mappings gives no
        // mapping.
        return (maps != null && number < maps.Length) ? maps[number] : null;
      }
    }

    /// <summary>
    /// A PDO is shown when the device has a COB-ID or a mapping for it.
    /// </summary>
    public bool IsVisible {
      get { return CobId != -1 || Mapping != null; }
    }

    public override string ToString() {
      // Hex without a prefix, for example 0x181 shows as "181"; no COB-ID shows blank.
      return CobId == -1 ? string.Empty : CobId.ToString("X");
    }

    /// <summary>
    /// Shows the COB-ID and expands into the mapping entries (read only).
    /// </summary>
    public class TypeConverter : ExpandableObjectConverter {
      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
        if (destinationType == typeof(string) && value is PdoProperties)
          return value.ToString();
        return base.ConvertTo(context, culture, value, destinationType);
      }

      public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
        return true;
      }

      public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) {
        PropertyDescriptorCollection col = new PropertyDescriptorCollection(null);
        PdoProperties pdo = value as PdoProperties;
        IMapping map = pdo == null ? null : pdo.Mapping;
        if (map != null && map.Entries != null) {
          for (int i = 0; i < map.Entries.Length; i++) {
            IMappingEntry e = map.Entries[i];
            // Null entries are skipped, but later rows keep their position number.
            if (e == null) continue;
            // Rows are numbered from 1, and entries at or past EnabledEntries get " -": 2 enabled
            // of 4 gives "1", "2", "3 -", "4 -". Index 0x6000, subindex 1, 8 bits reads "6000 01
            // 8".
            col.Add(new EntryDescriptor(string.Format("{0}{1}", i + 1, i < map.EnabledEntries ? string.Empty : " -"),
              string.Format("{0:X4} {1:X2} {2}", e.Index, e.Subindex, e.Bits), e.Name));
          }
        }
        return col;
      }
    }

    /// <summary>
    /// A read-only row: entry number (with " -" when not enabled) and "index subindex bits".
    /// </summary>
    private class EntryDescriptor : PropertyDescriptor {
      private string value;
      private string description;

      public EntryDescriptor(string name, string value, string description)
        : base(name, null) {
        this.value = value;
        this.description = description;
      }

      public override string Description { get { return description; } }
      public override Type ComponentType { get { return typeof(PdoProperties); } }
      public override bool IsReadOnly { get { return true; } }
      public override Type PropertyType { get { return typeof(string); } }
      public override bool CanResetValue(object component) { return false; }
      public override object GetValue(object component) { return value; }
      public override void ResetValue(object component) { }
      /// <summary>
      /// Rows are read only, so writes are ignored.
      /// </summary>
      public override void SetValue(object component, object value) { }
      public override bool ShouldSerializeValue(object component) { return false; }
    }
  }
}
