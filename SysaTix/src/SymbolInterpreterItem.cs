/*
 * Decodes one symbol from CAN packages and keeps its state for a list view entry and a curve.
 * ShowPackage filters packages by COB-ID. InterpretData extracts the symbol's bits and scales them
 * with Factor and Offset, and AssignData counts the hit and formats Value according to the
 * symbol's view mode. Symbols are looked up by raising the static EnumerateSymbolNames event with
 * the command tree, and its handlers fill the list. The nested PropertyBag and SymbolNameConverter
 * expose the name, symbol, enabled flag, COB-ID and axis for editing. Load and Save store these as
 * attributes of one XML element.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Tools;
using CanComm;
using CommBase;
using Curve;
using System.Collections.Generic;
using System.Xml.Linq;
using ControlsBase;

namespace SysaTix
{
  using CANOpenTree;

  [Serializable]
  internal class SymbolInterpreterItem : IHaveProperties
  {
    /// <summary>
    /// Static, so one subscriber serves every item; handlers add symbols to the list carried in the
    /// event args. With no subscriber the list stays empty and every FindSymbol returns null.
    /// </summary>
    public static event EventHandler<SymbolListEventArgs> EnumerateSymbolNames;

    public CCAxis CurveAxis { get; private set; }
    public CCValues CurveValues { get; private set; }

    /// <summary>
    /// Element name that both Load and Save depend on.
    /// </summary>
    public static string XmlSectionName
    {
      get  { return "symbolInterpreter"; }
    }

    #region IHaveProperties implementation

    public CanPropertyBag Property
    {
      get { return propertyBag; }
    }

    /// <summary>
    /// Properties are keyed by localized display names from RM, and OnGetValue and OnSetValue
    /// compare e.Property.Name with the same resource strings. A key changed here must therefore
    /// also change in both handlers.
    /// </summary>
    public class PropertyBag : CanPropertyBag
    {
      public SymbolInterpreterItem SymbolInterpreterEntry { get; private set; }

      public PropertyBag(SymbolInterpreterItem symbolEntry)
      {
        SymbolInterpreterEntry = symbolEntry;

        Properties.Add(new PropertySpec(RM.GetString("properties.name")
                                      , typeof(string)
                                      , RM.GetString("properties.misc")
                                      , RM.GetString("properties.desc.name")));

        // This property is read as the whole item; SymbolNameConverter turns it into the symbol
        // name and supplies the selectable names.
        PropertySpec propSpec = new PropertySpec(RM.GetString("properties.symbol")
                                      , typeof(string)
                                      , RM.GetString("properties.misc")
                                      , RM.GetString("properties.desc.symbol"));
        propSpec.ConverterTypeName = typeof(SymbolNameConverter).AssemblyQualifiedName;
        Properties.Add(propSpec);

        Properties.Add(new PropertySpec(RM.GetString("properties.enabled")
                                      , typeof(bool)
                                      , RM.GetString("properties.misc")
                                      , RM.GetString("properties.desc.enabled")));


        Properties.Add(new PropertySpec(RM.GetString("properties.COBID")
                                      , typeof(string)
                                      , RM.GetString("properties.misc")
                                      , RM.GetString("properties.desc.COBID")));

        PropertySpec propSpecAxis;
        // Declared as CCAxis, but read and written as the axis name string.
        PropertySpec propSpecAxisLoc = new PropertySpec(RM.GetString("ccpb.properties.axis.name")
                                               , typeof(CCAxis)
                                               , RM.GetString("ccpb.properties.axis.category")
                                               , RM.GetString("ccpb.properties.axis.description"));
        propSpecAxisLoc.ConverterTypeName = typeof(SymbolInterpreterItemConverter).AssemblyQualifiedName;
        propSpecAxis = propSpecAxisLoc;

        Properties.Add(propSpecAxis);
      }

      /// <summary>
      /// Returns the text of the first DescriptionAttribute on the member, or null if there is
      /// none.
      /// </summary>
      string GetComment(MemberInfo member)
      {
        object[] attribs = member.GetCustomAttributes(true);
        if (attribs != null)
        {
          foreach (object o in attribs)
            if (o is DescriptionAttribute)
              return ((DescriptionAttribute)o).Description;
        }

        return null;
      }

      /// <summary>
      /// Only the first TypeConverterAttribute counts; its type name is instantiated through
      /// GetAssemblyQualifiedName.
      /// </summary>
      TypeConverter GetConverter(MemberInfo member)
      {
        object[] attribs = member.GetCustomAttributes(true);
        if (attribs != null)
        {
          foreach (object o in attribs)
            if (o is TypeConverterAttribute)
            {
              var converter = ((TypeConverterAttribute)o).ConverterTypeName;

              return GetAssemblyQualifiedName(member, converter);
            }
        }

        return null;
      }

      /// <summary>
      /// Tries the declaring type's assembly first, then the calling assembly.
      /// Assembly.CreateInstance returns null when the type is not found there, so null comes back
      /// if neither assembly has it.
      /// </summary>
      TypeConverter GetAssemblyQualifiedName(MemberInfo member, string converter)
      {
        Assembly refAssembly = member.DeclaringType.Assembly;
        object inst = refAssembly.CreateInstance(converter);
        if (inst == null)
        {
          refAssembly = Assembly.GetCallingAssembly();
          inst = refAssembly.CreateInstance(converter);
        }

        return inst == null ? null : (TypeConverter)inst;
      }

      protected override void OnGetValue(PropertySpecEventArgs e)
      {
        string propertyName = e.Property.Name;

        // Names that match no branch leave e.Value unchanged before the base class runs.
        if (propertyName == RM.GetString("properties.name"))
        {
          e.Value = SymbolInterpreterEntry.Name;
        }

        else if (propertyName == RM.GetString("properties.symbol"))
        {
          e.Value = SymbolInterpreterEntry;
        }

        else if (propertyName == RM.GetString("properties.enabled"))
        {
          e.Value = SymbolInterpreterEntry.Enabled;
        }

        else if (propertyName == RM.GetString("properties.COBID"))
        {
          // Uppercase hex without a prefix, e.g. COB-ID 385 is shown as 181.
          e.Value = SymbolInterpreterEntry.CobID.ToString("X");
        }

        else if (propertyName == RM.GetString("ccpb.properties.axis.name"))
        {
          e.Value = SymbolInterpreterEntry.CurveValues.Axis.Name;
        }

        else
        {
        }

        base.OnGetValue(e);
      }
      protected override void OnSetValue(PropertySpecEventArgs e)
      {
        string propertyName = e.Property.Name;
        if (propertyName == RM.GetString("properties.name"))
        {
          SymbolInterpreterEntry.Name = e.Value as string;
        }

        else if (propertyName == RM.GetString("properties.symbol"))
        {
          // The picked name is resolved against the current symbol list; an unknown name sets
          // Symbol to null.
          SymbolInterpreterEntry.Symbol = SymbolInterpreterEntry.FindSymbol(e.Value as string);
        }

        else if (propertyName == RM.GetString("properties.enabled"))
        {
          SymbolInterpreterEntry.Enabled = (bool)e.Value;
        }

        else if (propertyName == RM.GetString("properties.COBID"))
        {
          // Parsed as hex without a 0x prefix, e.g. 181 gives 385; text that is not hex throws
          // FormatException.
          SymbolInterpreterEntry.CobID = int.Parse((string)e.Value, NumberStyles.HexNumber);
        }

        else if (propertyName == RM.GetString("ccpb.properties.axis.name"))
        {
          // The axis collection is refreshed first so the check sees the names used by other
          // items. A known name reuses that item's CCAxis object, so both curves share one axis; a
          // new name creates a separate axis.
          SymbolInterpreterEntry.ListView.UpdateAxisCollection();
          if (SymbolInterpreterEntry.ListView.AxisCollection.Contains((string)e.Value))
          { 
            SymbolInterpreterEntry.RecreateValues(FindAxis((string)e.Value));
          }
          else
          {
            SymbolInterpreterEntry.RecreateValues(new CCAxis((string)e.Value));

          }
        }

        else
        {
        }
        base.OnSetValue(e);
      }

      public override void SetColumnValue(int column, string text)
      {
      }

      /// <summary>
      /// Scans the list view items in order and returns the axis of the first curve with that name,
      /// or null.
      /// </summary>
      CCAxis FindAxis(string axisName)
      {
        foreach (var element in SymbolInterpreterEntry.ListView.Items)
        {
          var item = element as SymbolInterpreterListViewItem;
          if (item.SymbolInterpreter.CurveValues.Axis.Name == axisName)
          {
            return item.SymbolInterpreter.CurveValues.Axis;
          }
        }
        return null;
      }
    }
    #endregion

    public event EventHandler<System.ComponentModel.PropertyChangedEventArgs> Changed;
    public SymbolInterpreterListView ListView { get; private set; }

    public string Name
    {
      get
      {
        // Falls back to the symbol's name while no name of its own is set.
        return !string.IsNullOrEmpty(name) ? name : symbol?.Name;
      }
      set
      {
        if (name != value)
        {
          name = value;
          OnChanged();
        }
        // Runs even when the name is unchanged, so any assignment refreshes the curve label from
        // the effective name.
        CurveValues.Name = Name;
      }
    }

    public CANOpenTree.Symbol Symbol
    {
      get { return symbol; }
      set
      {
        // The handler moves from the old symbol to the new one, so unit changes are followed for
        // the current symbol only.
        if (symbol != value)
        {
          if (symbol != null)
          {
            symbol.PropertyChanged -= Symbol_PropertyChanged;
          }
          symbol = value;
          if (symbol != null)
          {
            symbol.PropertyChanged += Symbol_PropertyChanged;
          }
          OnChanged();
          // Self-assignment refreshes the curve name. With no name set, the getter yields the
          // symbol's name, which differs from the field and is then stored. For example, an empty
          // name with symbol Speed stays Speed even after a later symbol change.
          Name = Name;
          if (CurveAxis != null && Symbol != null)
          {
            CurveAxis.Style.Unit = Symbol.Unit;
          }
        }
      }
    }

    /// <summary>
    /// Counts every matching package passed to AssignData, including those that cannot be
    /// interpreted; Clear resets it.
    /// </summary>
    public int Hits { get; private set; }
    public string Value { get; private set; }

    /// <summary>
    /// Gets or sets whether this interpreter is enabled or not.
    /// </summary>
    public bool Enabled
    {
      get { return enabled; }
      set
      {
        if (enabled != value)
        {
          enabled = value;
          OnChanged();
        }
      }
    }

    public int CobID
    {
      get { return cobID; }
      set
      {
        if (cobID != value)
        {
          cobID = value;
          OnChanged();
        }
      }
    }

    /// <summary>
    /// Gets the data strored in this entry.
    /// </summary>
    public List<double?> Data { get; } = new List<double?>();

    /// <summary>
    /// The curve starts with a single value of 0 and a GapSpan of one second. notifyChanges keeps
    /// its default of false, so Changed stays silent until ToggleChangeNotification(true) is
    /// called.
    /// </summary>
    public SymbolInterpreterItem(SymbolInterpreterListView listView, CANOpenTree.CommandTree commandTree, CCAxis axis)
    {
      ListView = listView;
      this.commandTree = commandTree;
      propertyBag = new PropertyBag(this);
      Value = "";
      CurveAxis = axis;
      List<double?> values = new List<double?> { 0d };
      CurveValues = new CCValues(values.ToArray(), CurveAxis, false);
      CurveValues.Name = Name;
      CurveValues.Style.GapSpan = new TimeSpan(0, 0, 0, 1);
      CurveValues.Style.Changed += Style_Changed;
    }

    /// <summary>
    /// Toggles the Changed event
    /// </summary>
    /// <param name="enable">True enables OnChanged, false disables OnChanged</param>
    public void ToggleChangeNotification(bool enable)
    {
      notifyChanges = enable;
    }

    /// <summary>
    /// Clears the currently stored values in this entry.
    /// </summary>
    public void Clear()
    {
      Data.Clear();
      Hits = 0;
    }
    
    /// <summary>
    /// Processes a new CAN package that - if it is the CAN package we are
    /// interested in - will be interpreted.
    /// </summary>
    /// <param name="package">CAN package to be interpreted.</param>
    public void ShowPackage(CanComm.ICanPackage package)
    {
      // A package is dropped when it is null, when its COB-ID differs from CobID, or when no
      // symbol is set; Enabled plays no part in this check.
      if (package == null || package.COBID != CobID || Symbol == null)
        return;

      AssignData(package.Data);
    }

    /// <summary>
    /// Interprets the raw byte array (e.g. CAN data package) with the
    /// help of the information given by the <see cref="Symbol"/>.
    /// </summary>
    /// <param name="data"></param>
    /// <returns>Scaled value or <see langword="null"/> if the interpretation was
    /// not possible (e.g. because the byte array was to small with respect to
    /// the data type of the symbol.</returns>
    /// <remarks>The byte array is not altered.</remarks>
    public Nullable<double> InterpretData(byte[] data)
    {
      // Returns null when the symbol's bits run past the array. For example, an 8-byte package has
      // 64 bits, so BitStart 56 with BitLength 16 reaches 72 and fails.
      if (data == null || Symbol == null)
        return null;

      // cater for 8-bit signed
      long intValue = 0;

      //additional information needed to choose the correct interpretation
      //of the data in the buffer.
      if (Symbol.BitStart + Symbol.BitLength > data.Length * 8)
        return null;

      // The bit length must cover the full width of the data type, e.g. Int16 with BitLength 12
      // returns null.
      if ((Symbol.DataType == EndianHelpers.DataType.Int8 || Symbol.DataType == EndianHelpers.DataType.UInt8) &&
        Symbol.BitLength < 8)
        return null;

      if ((Symbol.DataType == EndianHelpers.DataType.Int16 || Symbol.DataType == EndianHelpers.DataType.UInt16) &&
        Symbol.BitLength < 16)
        return null;

      if ((Symbol.DataType == EndianHelpers.DataType.Int32 || Symbol.DataType == EndianHelpers.DataType.UInt32) &&
        Symbol.BitLength < 32)
        return null;

      // With a nonzero BitStart the data passes through BitHelpers.SHL, and decoding then reads
      // from index 0; with BitStart 0 the original array is read directly.
      byte[] buffer = Symbol.BitStart > 0 ? (BitHelpers.SHL(data, Symbol.BitStart)) : data;

      // A data type that matches no case leaves intValue at 0, so the result is just Offset.
      switch (Symbol.DataType)
      {
        case EndianHelpers.DataType.Int8:
          // Signed cast, e.g. byte 0xFB becomes -5.
          intValue = (sbyte)(buffer[0]);
          break;
        case EndianHelpers.DataType.Int16:
          intValue = EndianHelpers.GetInt16(Symbol.Endian, buffer, 0);
          break;
        case EndianHelpers.DataType.Int32:
          intValue = (int)(EndianHelpers.GetInt32(Symbol.Endian, buffer, 0));
          break;
        case EndianHelpers.DataType.UInt8:
          intValue = (byte)(buffer[0]);
          break;
        case EndianHelpers.DataType.UInt16:
          intValue = EndianHelpers.GetUInt16(Symbol.Endian, buffer, 0);
          break;
        case EndianHelpers.DataType.UInt32:
          // Kept unsigned in the long, e.g. all 32 bits set gives 4294967295 rather than -1.
          intValue = (uint)(EndianHelpers.GetUInt32(Symbol.Endian, buffer, 0));
          break;
      }

      // Linear scaling, e.g. raw 1000 with Factor 0.1 and Offset -40 gives 60.
      return (double)intValue * Symbol.Factor + Symbol.Offset;
    }

    private void AssignData(byte[] canPackageData)
    {
      Hits++;

      Nullable<double> intValue = InterpretData(canPackageData);

      if (intValue == null)
      {
        // Marks a package that matched but could not be interpreted.
        Value = "-x-";
        return;
      }

      string s = "";
      switch (Symbol.Mode)
      {
        case Symbol.ViewMode.Decimal:
          // Formatted with the current culture's number format.
          s = intValue.ToString();
          break;
        case Symbol.ViewMode.Hex:
          // The scaled value is truncated to long and padded to BitLength/4 digits, e.g. 255 with
          // BitLength 16 gives 0x00FF. A negative value prints all 16 digits of its two's
          // complement.
          s = "0x" + ((long)intValue.Value).ToString("X").PadLeft(Symbol.BitLength / 4, '0');
          break;
        case Symbol.ViewMode.Binary:
          // For example, 5 with BitLength 8 gives 00000101b.
          s = System.Convert.ToString((long)intValue.Value, 2).PadLeft(Symbol.BitLength, '0') + 'b';
          break;
        default:
          s = "-^-";
          break;
      }

      Value = s + " " + Symbol.Unit;
    }

    #region ConverterClass for display and editing the symbol names

    /// <summary>
    /// Expands the list of available symbols columns based on <see cref="StringConverter"/>
    /// </summary>
    /// <remarks>
    /// If not a single item is dded to the StandardValuesCollection. .Net seems to
    /// decides to assume the information obtained through the code existed as pure
    /// text beforehand. Therefore, falls back to showing everything as pure text, 
    /// e.g. no dropdown with (selectable) StandardValues is provided in the UI.
    /// </remarks>
    public class SymbolNameConverter : StringConverter
    {

      /// <summary>
      /// symbolEntry is the item last passed to ConvertTo and is cleared by other non-string
      /// values. cachedSvc is static and shared by every converter and every item.
      /// </summary>
      private SymbolInterpreterItem symbolEntry;
      private static StringConverter.StandardValuesCollection cachedSvc;

      // Implement the ConvertTo method to support the conversion of the property value or values to a string for 
      // display at design time.
      public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
      {
        if (destinationType == typeof(string) && value is SymbolInterpreterItem)
        {
          symbolEntry = (SymbolInterpreterItem)value;
          // The name list is built here only on the first conversion; GetStandardValues rebuilds
          // it later.
          if (cachedSvc == null)
            cachedSvc = new StandardValuesCollection(symbolEntry.OnEnumerateSymbols.Select(s => s.Name).ToArray());
          return symbolEntry.Symbol?.Name;
        }

        // Strings keep the current symbolEntry, so converting text back does not lose the item.
        if (destinationType == typeof(string) && value is string)
        {
          // nothing to be done (fuer Deserializing)
        }
        else
          symbolEntry = null;

        return base.ConvertTo(context, culture, value, destinationType);
      }

      // Implement the GetStandardValuesSupported and GetStandardValuesExclusive and GetStandardValues methods of StandardValuesCollection 
      // to enable the display of a list from which a standard value can be picked.
      public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
      {
        // A dropdown is offered once an item has been converted or a list has been cached.
        if (symbolEntry == null && cachedSvc == null)
          return false;
        return true;
      }

      public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
      {
        if (symbolEntry == null)
          return cachedSvc;

        // While an item is known, the list is read from the current symbols on every call and
        // replaces the cache.
        cachedSvc = new StandardValuesCollection(symbolEntry.OnEnumerateSymbols.Select(s => s.Name).ToArray());
        return cachedSvc;
      }

      public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
      {
        // Only names from the list can be chosen.
        return true;
      }


    }

    #endregion
    #region Private members

    CANOpenTree.CommandTree commandTree;

    /// <summary>
    /// Raises the event again on each read with a new empty list, so every FindSymbol call
    /// enumerates the symbols afresh.
    /// </summary>
    protected virtual IEnumerable<CANOpenTree.Symbol> OnEnumerateSymbols
    {
      get
      {
        var args = new SymbolListEventArgs(new List<CANOpenTree.Symbol>(), commandTree);
        EnumerateSymbolNames?.Invoke(this, args);
        return args.SymbolList;
      }
    }

    /// <summary>
    /// Returns the first symbol with an equal name, or null; with duplicate names the first one
    /// listed wins.
    /// </summary>
    public CANOpenTree.Symbol FindSymbol(string name)
    {
      return (from s in OnEnumerateSymbols
              where s.Name == name
              select s).FirstOrDefault();
    }

    /// <summary>
    /// Same lookup by ID; Load uses it.
    /// </summary>
    public CANOpenTree.Symbol FindSymbol(int id)
    {
      return (from s in OnEnumerateSymbols
              where s.ID == id
              select s).FirstOrDefault();
    }

    protected virtual void OnChanged([CallerMemberName] string propertyName = "")
    {
      // CallerMemberName supplies the calling property's name, e.g. Enabled.
      if (!notifyChanges)
        return;
      Changed?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    private void Style_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Style edits on the curve are reported as a change to Style.
      OnChanged("Style");
    }

    #region Properties
    private string name;
    private CanPropertyBag propertyBag;
    private bool enabled = false;
    private int cobID;
    private Symbol symbol;
    private bool notifyChanges;
    #endregion

    #region persistence

    public void Load(XmlReader reader)
    {
      // IsStartElement moves to content and returns false unless the current element is
      // symbolInterpreter; in that case nothing is read.
      if (reader.IsStartElement(XmlSectionName) == false)
        return;

      // Written straight to the field, so no Changed event or curve rename happens here; the
      // Symbol assignment below can still fill an empty name from the symbol.
      name = reader["name"];
      // A missing or unparsable symbolId leaves Symbol as it was.
      if (int.TryParse(reader["symbolId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
      {
        Symbol = FindSymbol(id);
      }

      // Case-insensitive comparison with True, which matches what Save writes through
      // bool.ToString.
      Enabled = (reader["enabled"].ToLower() == Boolean.TrueString.ToLower());

      // A missing or non-numeric cobid becomes 0.
      if (!int.TryParse(reader["cobid"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int cobid))
        cobid = 0;
      CobID = cobid;

      string axisName = reader["axis"];
      CurveAxis.Name = axisName;
      // If a list view item's curve uses an axis with this name, that axis object is adopted and
      // the values are rebuilt on it; otherwise the item's own axis simply takes the name.
      foreach (var item in ListView.Items)
      {
        var sILvItem = item as SymbolInterpreterListViewItem;
        if (sILvItem.SymbolInterpreter.CurveValues.Axis.Name == axisName)
        {
          CurveAxis = sILvItem.SymbolInterpreter.CurveValues.Axis;
          RecreateValues(CurveAxis);
          break;
        }
      }
    }

    public void Save(XmlWriter writer)
    {
      // Items without a symbol cannot be written, because only the symbol ID is stored.
      if (Symbol == null) throw new InvalidDataException($"no symbol in interpreter {name} defined");

      writer.WriteStartElement(XmlSectionName);
      writer.WriteAttributeString("name", name);
      writer.WriteAttributeString("symbolId", Symbol.ID.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("enabled", Enabled.ToString());
      writer.WriteAttributeString("cobid", CobID.ToString(CultureInfo.InvariantCulture));
      // These attribute names must match the ones Load reads.
      writer.WriteAttributeString("axis", CurveAxis.Name);
      writer.WriteEndElement();
    }

    #endregion

    /// <summary>
    /// Replaces the curve values with a new series on newAxis that keeps only Name and Visible. It
    /// hooks the new style so its edits still raise Changed.
    /// </summary>
    public void RecreateValues(CCAxis newAxis)
    {
      CurveAxis = newAxis;
      var oldValues = CurveValues;
      CurveValues = new CCValues(newAxis)
      {
        Name = oldValues.Name,
        Visible = oldValues.Visible
      };
      CurveValues.Style.Changed += Style_Changed;
      // Carries the symbol's unit over to the new axis.
      if (Symbol != null) newAxis.Style.Unit = Symbol.Unit;
    }

    private void Symbol_PropertyChanged(object sender, CANOpenTree.PropertyChangedEventArgs e)
    {
      // Only Unit changes are followed; each one is copied to the current axis.
      if (e.PropertyName == "Unit")
      {
        if (CurveAxis != null)
        {
          CurveAxis.Style.Unit = Symbol.Unit;
        }
      }
    }
    #endregion
  }
}
