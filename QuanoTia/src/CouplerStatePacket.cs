/*
 * Reports coupler status. Bytes 3 to 6 hold the device note, controller state, bus load and input
 * bits. Nine 32-bit little-endian counters follow at 4-byte steps from offset 7 to offset 39, and
 * a 16-bit checksum follows at offset 43.
 */
using System;
using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// +--------+------------------------------"Header"-----------------------------+-------+---------+-------+-------+-------------+-------------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |DEVICE NOTE |STATUS |BUSLOAD |INPUTDATA |PASSIVE STATE|WARNING STATE|BUSOFF STATE |BIT STUFF ERR|FORM ERR |ACK ERR |BIT0 ERR |BIT1 ERR |CRC ERR |CHECKSUM LSB |CHECKSUM MSB |
  /// +--------+-------------+--------+------------+-------+--------+----------+-------------+-------------+-------------+-------------+---------+--------+---------+---------+--------+-------------+-------------+
  ///  byte       byte        byte     byte         byte    byte     byte       uint32        uint32        uint32        uint32        uint32    uint32   uint32    uint32    uint32   byte          byte
  ///  0          1           2        3            4       5        6          7             11            15            19            23        27       31        35        39       43            44
  /// 
  /// DEVICENOTE - see CanControllerInfoEnum, bit 7 set: device mode active
  /// STATUS     - see ControllerStates
  /// </summary>
  public class CouplerStatePacket : ValbeVanPacket, IHaveCheckSum
  {
    public enum InputDataEnum : int
    {
      Input1    = 0x01,
      Input2    = 0x02,
      DipSwitch = 0x04,
    }

    public byte _Info
    {
      get { return data[3]; }
      set { data[3] = value; }
    }
    public CanControllerInfoEnum Info
    {
      // The whole byte is cast, including bit 7, so while device mode is active the enum value
      // carries 0x80 as well.
      get { return (CanControllerInfoEnum)_Info; }
      set { _Info = (byte)value; }
    }
    public bool DeviceModeActive 
    {
      // Device mode is bit 7 of the same byte that Info reads.
      get { return ((_Info & 0x80) > 0); }
      set
      {
        if (value)
          _Info |= 0x80;
        else
          _Info &= 0x7F;
      }
    }


    public byte _ControllerState
    {
      get { return data[4]; }
      set { data[4] = value; }
    }
    public ControllerStates ControllerState
    {
      get { return (ControllerStates)_ControllerState; }
      set { _ControllerState = (byte)value; }
    }
    public byte Busload
    {
      get { return data[5]; }
      set { data[5] = value; }
    }
    public byte _InputData
    {
      get { return data[6]; }
      set { data[6] = value; }
    }
    public InputDataEnum InputData
    {
      // The cast does no validation, so several input bits can be set at once, for example 0x03
      // for both inputs.
      get { return (InputDataEnum)_InputData; }
      set { _InputData = (byte)value; }
    }
    public UInt32 PassiveState
    {
      // From here on, each counter occupies four bytes starting at its own offset: 7, 11, 15, 19,
      // 23, 27, 31, 35 and 39.
      get { return EndianHelpers.GetUInt32LittleEndian(data, 7); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 7, value); }
    }
    public UInt32 WarningState
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 11); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 11, value); }
    }
    public UInt32 BusoffState
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 15); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 15, value); }
    }
    public UInt32 StuffError
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 19); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 19, value); }
    }
    public UInt32 FormError
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 23); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 23, value); }
    }
    public UInt32 AckError
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 27); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 27, value); }
    }
    public UInt32 Bit0Error
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 31); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 31, value); }
    }
    public UInt32 Bit1Error
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 35); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 35, value); }
    }
    public UInt32 CrcError
    {
      get { return EndianHelpers.GetUInt32LittleEndian(data, 39); }
      set { EndianHelpers.SetUInt32LittleEndian(data, 39, value); }
    }
    public UInt16 CheckSum
    {
      // The checksum follows the last counter, which ends at byte 42.
      get { return EndianHelpers.GetUInt16LittleEndian(data, 43); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 43, value); }
    }

    public CouplerStatePacket()
      : base(PacketType.CouplerState)
    {
    }
    public CouplerStatePacket(ValbeVanPacket originalPacket)
      : this()
    {
    }
  }
}
