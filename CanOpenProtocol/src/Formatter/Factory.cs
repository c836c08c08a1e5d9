/*
 * Maps CANopen data type codes to value formatters that turn raw bytes into display text and parse
 * text back into bytes. Create switches over the data type enum and gives every unlisted type an
 * UnspecifiedType formatter. The Precise wrappers check the byte count against the type size and
 * return the error message as the display text instead of formatting. TIME_OF_DAY and
 * TIME_DIFFERENCE share one 6-byte layout: milliseconds in the low 28 bits, four reserved bits,
 * then a 16-bit day count.
 */
using System;
using DeviceNetObjectLibrary;
using Eds.ObjDir;

namespace CanOpenProtocol.Formatter {

  // ==================================================================
  public class Factory {
    public static IValueFormatter Create(ushort t) {
      // The cast is unchecked, so a code that matches no named member still reaches the switch and
      // falls to the default case.
      return Create((ObjectInfoBase.DataTypes) t);
    }

    // ==================================================================
    public static IValueFormatter Create(ObjectInfoBase.DataTypes type) {
      switch (type) {
        case ObjectInfoBase.DataTypes.Integer8:
          return new Int8Formatter();
        case ObjectInfoBase.DataTypes.Integer16:
          return new Int16Formatter();
        case ObjectInfoBase.DataTypes.Integer24:
          return new Int24Formatter();
        case ObjectInfoBase.DataTypes.Integer32:
          return new Int32Formatter();
        case ObjectInfoBase.DataTypes.Integer40:
          return new Int40Formatter();
        case ObjectInfoBase.DataTypes.Integer48:
          return new Int48Formatter();
        case ObjectInfoBase.DataTypes.Integer56:
          return new Int56Formatter();
        case ObjectInfoBase.DataTypes.Integer64:
          return new Int64Formatter();
        case ObjectInfoBase.DataTypes.Unsigned8:
          return new UInt8Formatter();
        case ObjectInfoBase.DataTypes.Unsigned16:
          return new UInt16Formatter();
        case ObjectInfoBase.DataTypes.Unsigned24:
          return new UInt24Formatter();
        case ObjectInfoBase.DataTypes.Unsigned32:
          return new UInt32Formatter();
        case ObjectInfoBase.DataTypes.Unsigned40:
          return new UInt40Formatter();
        case ObjectInfoBase.DataTypes.Unsigned48:
          return new UInt48Formatter();
        case ObjectInfoBase.DataTypes.Unsigned56:
          return new UInt56Formatter();
        case ObjectInfoBase.DataTypes.Unsigned64:
          return new UInt64Formatter();
        case ObjectInfoBase.DataTypes.REAL32:
          return new RealFormatter();
        case ObjectInfoBase.DataTypes.TIME_OF_DAY:
          return new TimeOfDayFormatter();
        case ObjectInfoBase.DataTypes.TIME_DIFFERENCE:
          return new TimeDifferenceFormatter();
        case ObjectInfoBase.DataTypes.BOOLEAN:
          return new BoolFormatter();
        case ObjectInfoBase.DataTypes.VISIBLE_STRING:
          return new StringFormatter();
        // -------------------------------------
        default:
          // Unlisted types keep their code so the formatter can report a name for it.
          return new UnspecifiedType(type);
      }
    }

    // ==================================================================
    private class FormatterUtil {
      // ------------------------------------------------------------------
      private FormatterUtil() {
      }

      // ------------------------------------------------------------------
      public static void CheckLength(int length, int expected) {
        // The localized message receives the actual length first and the expected length second.
        if (length != expected)
          throw new FormatException(string.Format(RM.GetString("formatter.wrongdatalength"), length, expected));
      }
    }

    // ==================================================================
    private class PreciseAnyIntFormatter : AnyIntFormatter {
      public PreciseAnyIntFormatter(byte bytes) : base(bytes) {
      }

      public override string ToString(byte[] data) {
        try {
          // A length mismatch becomes the returned text rather than an exception; for example, 3
          // bytes given to a 2-byte INTEGER16 yield the wrong-length message.
          FormatterUtil.CheckLength(data.Length, Size);
        }
        catch (Exception ex) {
          return ex.Message;
        }

        return base.ToString(data);
      }
    }

    // ==================================================================
    private class PreciseAnyUIntFormatter : AnyUIntFormatter {
      public PreciseAnyUIntFormatter(byte bytes) : base(bytes) {
      }

      public override string ToString(byte[] data) {
        try {
          FormatterUtil.CheckLength(data.Length, Size);
        }
        catch (Exception ex) {
          return ex.Message;
        }

        return base.ToString(data);
      }
    }


    // ==================================================================
    private class PreciseARealFormatter : ARealFormatter {
      public override string ToString(byte[] data) {
        try {
          // Same length check as the integer wrappers, against the Size of the real formatter.
          FormatterUtil.CheckLength(data.Length, Size);
        }
        catch (Exception ex) {
          return ex.Message;
        }

        return base.ToString(data);
      }
    }

    // ==================================================================
    class BoolFormatter : ABoolFormatter, IValueFormatter, INonameFormatter {
      public string Name {
        get { return "BOOLEAN"; }
      }
    }

    // ==================================================================
    class Int8Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      /// <summary>
      /// The integer formatters differ only in the byte width passed to the base constructor and
      /// the Name they report.
      /// </summary>
      public Int8Formatter()
        : base(1) {
      }

      public string Name {
        get { return "INTEGER8"; }
      }
    }

    // ==================================================================
    class Int16Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int16Formatter()
        : base(2) {
      }

      public string Name {
        get { return "INTEGER16"; }
      }
    }

    private class Int24Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int24Formatter() : base(3) {
      }

      public string Name {
        get { return "INTEGER24"; }
      }
    }

    // ==================================================================
    class Int32Formatter : AnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int32Formatter()
        : base(4) {
      }

      public string Name {
        get { return "INTEGER32"; }

      }

    }

    private class Int40Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int40Formatter() : base(5) {
      }

      public string Name {
        get { return "INTEGER40"; }
      }
    }

    private class Int48Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int48Formatter() : base(6) {
      }

      public string Name {
        get { return "INTEGER48"; }
      }
    }

    private class Int56Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int56Formatter() : base(7) {
      }

      public string Name {
        get { return "INTEGER56"; }
      }
    }

    // ------------------------------------------------------------------
    class Int64Formatter : PreciseAnyIntFormatter, IValueFormatter, INonameFormatter {
      public Int64Formatter()
        : base(8) {
      }

      public string Name {
        get { return "INTEGER64"; }
      }
    }

    // ==================================================================
    class UInt8Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt8Formatter()
        : base(1) {
      }

      public string Name {
        get { return "UNSIGNED8"; }
      }
    }

    // ==================================================================
    class UInt16Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt16Formatter()
        : base(2) {
      }

      public string Name {
        get { return "UNSIGNED16"; }
      }
    }

    private class UInt24Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt24Formatter() : base(3) {
      }

      public string Name {
        get { return "UNSIGNED24"; }
      }
    }

    // ==================================================================
    class UInt32Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt32Formatter()
        : base(4) {
      }

      public string Name {
        get { return "UNSIGNED32"; }

      }

    }

    private class UInt40Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt40Formatter() : base(5) {
      }

      public string Name {
        get { return "UNSIGNED40"; }
      }
    }

    private class UInt48Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt48Formatter() : base(6) {
      }

      public string Name {
        get { return "UNSIGNED48"; }
      }
    }

    private class UInt56Formatter : AnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt56Formatter() : base(7) {
      }

      public string Name {
        get { return "UNSIGNED56"; }
      }
    }

    // ==================================================================
    class UInt64Formatter : PreciseAnyUIntFormatter, IValueFormatter, INonameFormatter {
      public UInt64Formatter()
        : base(8) {
      }

      public string Name {
        get { return "UNSIGNED64"; }

      }

    }

    // ==================================================================
    class RealFormatter : PreciseARealFormatter, IValueFormatter, INonameFormatter {
      public string Name {
        get { return "REAL32"; }
      }
    }

    // ==================================================================
    class StringFormatter : AStringFormatter, IValueFormatter, INonameFormatter {
      public string Name {
        get { return "VisibleString"; }
      }
    }

    // ==================================================================
    class TimeOfDayFormatter : IValueFormatter, INonameFormatter {
      // 1984-01-01 00:00:00.000
      static DateTime start = new DateTime(1984, 1, 1, 0, 0, 0, 0);
      /// <summary>
      /// Separators are read from the current culture once, at type initialization. With "." and
      /// ":" the pattern is yyyy.MM.dd HH:mm:ss:fff, with milliseconds after a time separator
      /// rather than a dot.
      /// </summary>
      static string ds = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;
      static string ts = System.Globalization.DateTimeFormatInfo.CurrentInfo.TimeSeparator;

      static string myFormat = "yyyy" + ds + "MM" + ds + "dd HH" + ts + "mm" + ts + "ss" + ts + "fff";

      #region IValueFormatter Members

      public string Name {
        get { return "TIME_OF_DAY"; }
      }

      public byte[] Parse(string value) {
        DateTime time = DateTime.ParseExact(value, myFormat, new System.Globalization.DateTimeFormatInfo());
        // Splits the time since the epoch into whole days and the milliseconds left within the
        // last day. For example, 1984-01-02 00:00:01.500 gives days 1 and 1500 ms.
        TimeSpan difference = new TimeSpan(time.Ticks - start.Ticks);
        ulong days = (ulong) difference.TotalDays;
        difference -= new TimeSpan((int) days, 0, 0, 0);
        ulong milliSeconds = (ulong) difference.TotalMilliseconds;

        // Days must fit 16 bits and the remaining milliseconds must be under one day (86,400,000).
        if ((days > UInt16.MaxValue) || (milliSeconds >= 86400000))
          throw new OverflowException();

        // Days go above bit 32, so bytes 4 and 5 hold them and the reserved nibble of byte 3 stays
        // zero.
        ulong mask = milliSeconds | (days << 32);

        byte[] retVal = new byte[Size];
        // Written little-endian. In the example, 1500 ms and 1 day give DC 05 00 00 01 00.
        for (int i = 0; i < Size; i++)
          retVal[i] = (byte) (mask >> (i*8));
        return retVal;
      }

      public int Size {
        get { return 6; }
      }

      public string ToString(byte[] orig) {
        byte[] values = DeviceNetObjectLibrary.FormatterUtil.CopyTo(orig, Size);
        // Rebuilds the milliseconds from the low 28 bits; the upper nibble of byte 3 is reserved.
        int milliSeconds = values[0] + values[1]*0x100 + values[2]*0x10000 + (values[3] & 0x0f)*0x1000000;
        // Unlike the Precise wrappers, a bad value here throws instead of being returned as text.
        if (((values[3] & 0xf0) != 0) || (milliSeconds >= 86400000))
          throw new FormatException(RM.GetString("cao.analyze.error.reserved"));
        // Bytes 4 and 5 hold the day count, low byte first.
        int days = values[4] + values[5]*0x100;

        TimeSpan difference = new TimeSpan(days, 0, 0, 0, milliSeconds);
        return (start + difference).ToString(myFormat);
      }

      #endregion
    }

    // ==================================================================
    class TimeDifferenceFormatter : IValueFormatter, INonameFormatter {
      static string ts = System.Globalization.DateTimeFormatInfo.CurrentInfo.TimeSeparator;
      static string myFormat = "HH" + ts + "mm" + ts + "ss" + ts + "fff";

      #region IValueFormatter Members

      public string Name {
        get { return "TIME_DIFFERENCE"; }
      }

      public byte[] Parse(string value) {
        String trimmed = value.Trim();
        // An optional leading day count comes before the first space. For example, "2
        // 01:00:00:000" gives postfix 2 and the time text "01:00:00:000".
        int pos = trimmed.IndexOf(' ');
        // ===========================
        ulong postfix;
        if (pos != -1) {
          postfix = UInt64.Parse(trimmed.Substring(0, pos));
          trimmed = trimmed.Substring(pos + 1);
        }
        else
          postfix = 0;
        // Prefixing the first calendar day makes the parsed DateTime's Ticks equal the time of day
        // alone, because DateTime ticks count from 0001-01-01.
        trimmed = "0001.01.01 " + trimmed;
        DateTime date = DateTime.ParseExact(trimmed, "yyyy.MM.dd " + myFormat, null);
        TimeSpan ts = new TimeSpan(date.Ticks);

        // In the example, one hour gives 3,600,000 ms.
        ulong milliSeconds = (ulong) ts.TotalMilliseconds;

        // The day count must fit 16 bits and the time must be under one day.
        if ((postfix > UInt16.MaxValue) || (milliSeconds >= 86400000))
          throw new OverflowException();

        // Same packing as TIME_OF_DAY: milliseconds in the low bytes and the day count in bytes 4
        // and 5, written little-endian below.
        ulong mask = milliSeconds | (postfix << 32);

        byte[] retVal = new byte[Size];
        for (int i = 0; i < Size; i++)
          retVal[i] = (byte) (mask >> (i*8));
        return retVal;
      }

      public int Size {
        get { return 6; }
      }

      public string ToString(byte[] orig) {
        byte[] values = DeviceNetObjectLibrary.FormatterUtil.CopyTo(orig, Size);
        long milliSeconds = values[0] + values[1]*0x100 + values[2]*0x10000 + (values[3] & 0x0f)*0x1000000;

        // A set reserved nibble or a time of a full day or more is rejected with an exception.
        if (((values[3] & 0xf0) != 0) || (milliSeconds >= 86400000))
          throw new FormatException(RM.GetString("cao.analyze.error.reserved"));
        int days = values[4] + values[5]*0x100;

        // The milliseconds are added to DateTime.MinValue only to reuse its time formatting; the
        // result, e.g. "2 01:00:00:000", has the same shape Parse accepts.
        DateTime ts = DateTime.MinValue.AddMilliseconds(milliSeconds);
      
        return days + " " + ts.ToString(myFormat);
      }

      #endregion
    }

    // ==================================================================
    class UnspecifiedType : IValueFormatter, INonameFormatter {
      ObjectInfoBase.DataTypes type;
      /// <summary>
      /// Holds every defined member of the enum; Name uses it to tell named codes from unknown
      /// ones.
      /// </summary>
      Array vals = Enum.GetValues(typeof (ObjectInfoBase.DataTypes));

      // ------------------------------------------------------------------
      public UnspecifiedType(ObjectInfoBase.DataTypes t) {
        this.type = t;
      }

      #region IValueFormatter Members

      public string Name {
        get {
          // A defined code shows its enum member name; any other shows "Unknown Type" with the
          // number, e.g. "Unknown Type 99".
          int pos = Array.IndexOf(vals, type);
          if (pos != -1) {
            return Enum.GetName(type.GetType(), type);
          }
          return string.Format("Unknown Type {0}", (int) type);
        }
      }

      public int Size {
        // -1 stands for no fixed size for this formatter.
        get { return -1; }
      }

      public string ToString(byte[] data) {
        // Data of 256 bytes or more is summarized by its byte count instead of being rendered.
        if (data.Length >= 0x100)
          return string.Format(RM.GetString("formatter.unspecifiedtype.bytesofdata"), data.Length);
        return ControlsBase.StringToBinary.ToString(data);
      }

      public byte[] Parse(string value) {
        // Parsing is handed to the same converter used for display, so both directions share one
        // text form.
        return ControlsBase.StringToBinary.ToBinary(value);
      }

      #endregion
    }
  }
}
