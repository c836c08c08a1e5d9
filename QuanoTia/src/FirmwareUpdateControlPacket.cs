/*
 * Carries the firmware update handshake. It holds a one-byte control code at offset 3 and a 32-bit
 * detail code at offsets 4 to 7, followed by the checksum at bytes 8 and 9. Both enum properties
 * turn any value outside their enum into Invalid when reading and writing, so the wire never
 * carries an undefined code from this class.
 */
using System;
using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"------------------------------+--------+-------------+--------------+-------------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |CONTROL |CONTROL DATA |CHECKSUM LSB  |CHECKSUM MSB |
  /// +--------+-------------+--------+--------+-------------+--------------+-------------+
  ///  byte       byte        byte     byte     uint32        byte           byte
  ///  0          1           2        3        4..7          8              9
  /// 
  /// CONTROL:      see ControlEnum, undefined values are read as Invalid
  /// CONTROL DATA: see DataEnum, undefined values are read as Invalid
  /// </summary>
  public class FirmwareUpdateControlPacket : ValbeVanPacket, IHaveCheckSum, INeedAcknowledge
  {
    public enum ControlEnum : int
   {
     Invalid                = 0x00,
     FirmwareUpdateStart    = 0x01,
     FirmwareUpdateAbort    = 0x0f,
     FirmwareUpdateStarted  = 0x10,
     FirmwareUpdateEnd      = 0x20,
     FirmwareUpdateAborted  = 0x30,
     ErrorCodeInData        = 0xF0,
     /// <summary>
     /// These aliases share numeric values with the members above, so both names pass the
     /// defined-value checks.
     /// </summary>
     Start                  = FirmwareUpdateStart,
     Abort                  = FirmwareUpdateAbort,
     AckStart               = FirmwareUpdateStarted,
     AckDone                = FirmwareUpdateEnd,
     AckAbort               = FirmwareUpdateAborted,
     Error                  = ErrorCodeInData,
   }

    public enum DataEnum : int
    {
      Invalid              = 0x00,
      Timeout              = 0x10,
      WrongFirmwareSize    = 0x11,
      WrongPartNumber      = 0x12,
      WrongFirmwareLength  = 0x13,
      FlashError           = 0x20,
      FlashEraseError      = 0x21,
      Aborted              = 0x30,
    }

    public FirmwareUpdateControlPacket.ControlEnum Control
    {
      get 
      {
        byte val = data[3];
        // An undefined byte, such as 0x02, reads as Invalid instead of as an unnamed enum value.
        if (!Enum.IsDefined(typeof(ControlEnum), (int)val))
        {
          return ControlEnum.Invalid;
        }
        return (FirmwareUpdateControlPacket.ControlEnum)data[3]; 
      }
      // An undefined enum value is written as 0.
      set { data[3] = Enum.IsDefined(typeof(ControlEnum), value) ? (byte)value : (byte)ControlEnum.Invalid; }
    }
    public UInt32 _ControlData
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 4); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 4, value); }
    }
    public FirmwareUpdateControlPacket.DataEnum ControlData 
    {
      get
      {
        UInt32 val = _ControlData;
        // The cast to int makes values above int.MaxValue negative, and these then read as Invalid
        // along with every other undefined code.
        if (!Enum.IsDefined(typeof(FirmwareUpdateControlPacket.DataEnum), (int)val))
        {
          return FirmwareUpdateControlPacket.DataEnum.Invalid;
        }
        return (FirmwareUpdateControlPacket.DataEnum)val; 
      }
      // An undefined value is stored as 0, which clears all four bytes.
      set { _ControlData = (UInt32)(Enum.IsDefined(typeof(DataEnum), value) ? value : DataEnum.Invalid); }
    }
    public UInt16 CheckSum
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 8); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 8, value); }
    }

    public FirmwareUpdateControlPacket()
      : base(PacketType.FirmwareUpdateControlFromSysatix)
    {
    }
  }
}
