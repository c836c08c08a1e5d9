/*
 * Carries a control command to the coupler. It holds a device selector at byte 3, a command at
 * byte 4 and a 32-bit little-endian value at bytes 5 to 8, followed by the checksum at bytes 9 and
 * 10. The raw byte properties and the enum properties are two views of the same bytes.
 */
using System;

using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"-----------------------------+-------+-------+-------------+-------------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |DEVICE NOTE |CTRLFUNCTION |FUNCTIONVALUE |CHECKSUM LSB |CHECKSUM MSB |
  /// +--------+-------------+--------+------------+-------------+--------------+-------------+-------------+
  ///  byte       byte        byte     byte         byte          uint32         byte          byte
  ///  0          1           2        3            4             5..8           9             10
  /// 
  /// DEVICENOTE - see CanControllerInfoEnum
  /// CTRLFUNCTION - see ControlEnum
  /// </summary>
  public class ControlCanCouplerPacket : ValbeVanPacket, IHaveCheckSum, INeedAcknowledge
  {
    public byte _Device
    {
      get { return data[3]; }
      set { data[3] = value; }
    }
    public CanControllerInfoEnum Device
    {
      // The byte is cast without validation, so undefined values pass through as unnamed enum
      // values.
      get { return (CanControllerInfoEnum)_Device; }
      set { _Device = (byte)value; }
    }

    public byte _Control
    {
      get { return data[4]; }
      set { data[4] = value; }
    }
    public ControlEnum Control
    {
      // Like Device, this cast performs no range check.
      get { return (ControlEnum)_Control; }
      set { _Control = (byte)value; }
    }

    public UInt32 Value
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 5); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 5, value); }
    }

    public UInt16 CheckSum
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 9); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 9, value); }
    }

    public ControlCanCouplerPacket()
      : base(PacketType.ControlCanCoupler)
    {
    }
  }
}
