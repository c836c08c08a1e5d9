/*
 * Builds the reply to a received telegram. The reply records the received telegram's version and
 * type in payload bytes 3 and 4 and reuses its counter. The two-byte checksum sits little-endian
 * at bytes 5 and 6.
 */
using System;
using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"-----------------------------+--+--+--+--+--+
  /// |VERSION |TELEGRAMTYPE |COUNTER |ORIGINAL VERSION |ORIGINAL TYPE |CHECKSUM LSB |CHECKSUM MSB |
  /// +--------+-------------+--------+-----------------+--------------+-------------+-------------+
  ///  byte       byte        byte     byte              byte           byte          byte
  ///  0          1           2        3                 4              5             6
  /// </summary>
  public class AcknowledgePacket : ValbeVanPacket, IHaveCheckSum
  {
    public byte TelegramVersionOriginal
    {
      get { return data[3]; }
      set { data[3] = value; }
    }
    public byte TelegramTypeOriginal
    {
      get { return data[4]; }
      set { data[4] = value; }
    }
    public UInt16 CheckSum
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 5); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 5, value); }
    }

    /// <summary>
    /// The packet's own version comes from Constants.CurrentProtocolVersion, and its type is
    /// Acknowledge.
    /// </summary>
    public AcknowledgePacket()
      : base(PacketType.Acknowledge)
    {
    }
    public AcknowledgePacket(ValbeVanPacket originalPacket)
      : this()
    {
      // With a null original, the packet keeps its zeroed payload and its own header counter.
      if (originalPacket == null)
      {
        return;
      }
      TelegramTypeOriginal = originalPacket.Header.TelegramType;
      TelegramVersionOriginal = originalPacket.Header.Version;
      // The acknowledgement takes the original's counter, so a receiver can match the reply to the
      // telegram it answers.
      Header.Counter = originalPacket.Header.Counter;
    }
  }
}
