/*
 * Holds the three header bytes (version, telegram type and counter) in their own array, separate
 * from the packet's data buffer.
 */
using System;

namespace QuanoTia
{

  /// <summary>
  /// Header of every telegram:
  /// 
  ///  byte 0   version
  ///  byte 1   telegram type (see PacketType)
  ///  byte 2   counter
  /// </summary>
  public class ValbeVanHeader
  {
    byte[] rawData;
    public byte[] RawData { get { return rawData; } }
    public byte Version
    {
      get { return rawData[0]; }
      set { rawData[0] = value; }
    }
    public byte TelegramType
    {
      get { return rawData[1]; }
      set { rawData[1] = value; }
    }
    public byte Counter
    {
      get { return rawData[2]; }
      set { rawData[2] = value; }
    }

    public ValbeVanHeader()
    {
      // All three bytes start at zero.
      rawData = new byte[3];
    }

    public void Fill(byte[] data)
    {
      // Null resets the header to zeros.
      if (data == null)
      {
        Array.Clear(rawData, 0, 3);
        return;
      }
      // Only the first three bytes are copied, so the source array must have at least three bytes.
      Buffer.BlockCopy(data, 0, rawData, 0, 3);
    }
  }
}
