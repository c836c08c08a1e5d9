/*
 * Base for every telegram. The header is kept in a separate object, and the full telegram bytes
 * live in data.
 */
using System;

namespace QuanoTia
{
  public abstract class ValbeVanPacket
  {
    private ValbeVanHeader header;
    protected byte[] data;

    public ValbeVanHeader Header
    {
      get { return this.header; }
      protected set { this.header = value; }
    }

    public byte[] RawData
    {
      get 
      { 
        // Header changes are copied into bytes 0 to 2 before the buffer is returned, so the result
        // reflects any header edits. The array returned is the packet's own buffer.
        Header.RawData.CopyTo(data, 0);
        return data; 
      }
    }

    /// <summary>
    /// sets header data and packet data length acc. to PacketFactory dictionary
    /// </summary>
    /// <param name="packetType"></param>
    protected ValbeVanPacket(PacketType packetType)
    {
      Header = new ValbeVanHeader() { Version = Constants.CurrentProtocolVersion, TelegramType = (byte)packetType, };
      // The buffer size comes from the entry registered for this type and version, so each
      // telegram has its fixed length from the start.
      var packet = PacketFactory.PacketTypes[Header.TelegramType][Header.Version];
      data = new byte[packet.Length];
    }

    public void Fill(byte[] data)
    {
      // The source must be at least as long as this packet's buffer. Longer input is cut to the
      // buffer's length.
      Buffer.BlockCopy(data, 0, this.data, 0, this.data.Length);
      // A new header is built from the copied bytes, replacing the one made by the constructor.
      Header = new ValbeVanHeader();
      Header.Fill(this.data);
    }
  }
}
