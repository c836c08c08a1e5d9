/*
 * Sends the host's output bits in a single byte at offset 3, followed by a little-endian checksum
 * at offsets 4 and 5.
 */
using System;
using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"-----------------------------+-------+-------------+-------------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |OUTPUTDATA |CHECKSUM LSB |CHECKSUM MSB |
  /// +--------+-------------+--------+-----------+-------------+-------------+
  ///  byte       byte        byte     byte        byte          byte
  ///  0          1           2        3           4             5
  /// 
  /// OUTPUTDATA:
  ///   Output0                 = 0x01,
  ///   Output1                 = 0x02,
  /// </summary>
  public class SysaTixStatePacket : ValbeVanPacket, IHaveCheckSum
  {
    /// <summary>
    /// Flags allow both outputs together, so the byte value 0x03 reads as Output0 | Output1.
    /// </summary>
    [Flags]
    public enum OutputDataEnum : int
    {
      Output0 = 0x01,
      Output1 = 0x02,
    }

    public byte _OutputData
    {
      get { return data[3]; }
      set { data[3] = value; }
    }
    public OutputDataEnum OutputData
    {
      // The cast performs no validation, so bits outside the two outputs are kept in the value.
      get { return (OutputDataEnum)_OutputData; }
      set { _OutputData = (byte)value; }
    }
    public UInt16 CheckSum
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 4); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 4, value); }
    }

    public SysaTixStatePacket()
      : base(PacketType.SysaTixState)
    {
    }
    public SysaTixStatePacket(ValbeVanPacket originalPacket)
      : this()
    {
    }
  }
}
