/*
 * Base for CAN frame packets. It decodes the shared timestamp at bytes 3 and 4 and the INFO byte
 * at offset 5, whose low three bits select the channel and whose bit 7 marks a TX echo.
 */
using System;
using Tools;

namespace QuanoTia
{
  public abstract class CanDataPacket : ValbeVanPacket
  {
    [Flags]
    public enum DataChannels : int
    {
      None    = 0x00,
      Can0    = 1 << 0,
      Can1    = 1 << 1,
      Serial  = 1 << 2,
      TxEcho  = 1 << 7,
    }

    // packet content properties

    public virtual uint CobId { get; set; }
    public virtual bool RTR { get; set; }
    public virtual byte[] CanData { get; set; }
    public virtual byte CanDataLen { get; set; }
    public UInt16 Timestamp { get { return EndianHelpers.GetUInt16LittleEndian(data, 3); } }
    public byte Info { get { return data[5]; } set { data[5] = value; } }
    public CanDataPacket.DataChannels Channel     
    {
      get
      {
        // Only the values 0, 1, 2 and 4 count as a valid channel. A combination such as INFO 0x83,
        // which masks to 3, reads as None.
        if (!Enum.IsDefined(typeof(DataChannels), Info & 0x07))
          return CanDataPacket.DataChannels.None;
        return (CanDataPacket.DataChannels)(Info & 0x07); 
      }
      set
      {
        // Clearing bits 0 to 2 first keeps the TX echo bit and other high bits while the channel
        // is replaced.
        Info &= 0xF8;
        Info |= (byte)value;
      }
    }
    /// <summary>
    /// Bit 7 is handled on its own, independently of Channel. 0x7F clears only this bit.
    /// </summary>
    public bool IsTxEcho { get { return (data[5] & (1 << 7)) > 0;} set { if (value) data[5] |= (1 << 7); else data[5] &= 0x7F; } }

    protected CanDataPacket(PacketType packetType)
      : base(packetType)
    {
    }
  }
}
