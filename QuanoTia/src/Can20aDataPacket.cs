/*
 * Gives typed access to CAN 2.0A (11-bit) and CAN 2.0B (29-bit) frames stored in a fixed byte
 * buffer. The two classes differ in the width of the identifier word and in where the data bytes
 * and length start. Identifier, RTR and error share one little-endian word at offset 6. Each
 * setter reads that word, changes only its own bits and writes it back, so setting one field
 * leaves the others intact.
 */
using System;

using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"-----------------------------+-------+-------+-------+----------------+--------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |TIMESTAMP |INFO |ID LSB |ID MSB |CAN DATA1..8    |DATALEN |
  /// +--------+-------------+--------+----------+-----+-------+-------+----------------+--------+
  ///  byte       byte        byte     uint16     byte  byte    byte    8 * byte         byte
  ///  0          1           2        3          5     6       7       8..15            16
  /// 
  /// ID: bits 0-10 CAN identifier, bit 13 error, bit 14 RTR
  /// 
  /// The INFO Field is used as follows:
  ///   bit 0: CAN channel 0
  ///   bit 1: CAN channel 1
  ///   bit 2: serial channel
  ///   bit 7: TX echo
  /// </summary>
  public class Can20aDataPacket : CanDataPacket
  {
    public override uint CobId
    {
      // The low 11 bits of the word are the identifier, so the flag bits 13 and 14 are masked out
      // of the result.
      get { return (UInt16)(EndianHelpers.GetUInt16LittleEndian(data, 6) & 0x7FF); }
      set
      {
        UInt16 idLsb = EndianHelpers.GetUInt16LittleEndian(data, 6);
        // Keeping bits 11 to 15 preserves the error and RTR flags. For example, a word of 0x4005
        // set to 0x123 becomes 0x4123, and a value of 0x912 is cut to 0x112.
        idLsb &= 0xF800;
        idLsb |= (UInt16)(value & 0x7FF);
        EndianHelpers.SetUInt16LittleEndian(data, 6, idLsb);
      }
    }
    public override bool RTR
    {
      get { return (EndianHelpers.GetUInt16LittleEndian(data, 6) & 0x4000) > 0; }
      set
      {
        UInt16 idLsb = EndianHelpers.GetUInt16LittleEndian(data, 6);
        // 0xBFFF clears only bit 14, so RTR can be reset without touching the identifier or the
        // error bit.
        idLsb = (value) ? (UInt16)(idLsb | 0x4000) : (UInt16)(idLsb & 0xBFFF);
        EndianHelpers.SetUInt16LittleEndian(data, 6, idLsb);
      }
    }
    public bool Error
    {
      get { return (EndianHelpers.GetUInt16LittleEndian(data, 6) & 0x2000) > 0; }
      set
      {
        UInt16 idLsb = EndianHelpers.GetUInt16LittleEndian(data, 6);
        // 0xDFFF clears only bit 13.
        idLsb = (value) ? (UInt16)(idLsb | 0x2000) : (UInt16)(idLsb & 0xDFFF);
        EndianHelpers.SetUInt16LittleEndian(data, 6, idLsb);
      }
    }
    public override byte[] CanData
    {
      get
      {
        // The getter returns a fresh 8-byte copy, so changing the returned array does not change
        // the packet.
        byte[] res = new byte[8];
        Buffer.BlockCopy(data, 8, res, 0, 8);
        return res;
      }
      set
      {
        if (value == null)
        {
          // Null zeroes all eight data bytes.
          Array.Clear(data, 8, 8);
          return;
        }
        // At most eight bytes are copied. A shorter array overwrites only its own length and
        // leaves the bytes after it unchanged, and CanDataLen is not updated.
        Array.Copy(value, 0, data, 8, (value.Length > 8) ? 8 : value.Length);
      }
    }
    public override byte CanDataLen
    {
      get { return data[16]; }
      set { data[16] = value; }
    }

    public Can20aDataPacket()
      : base(PacketType.Can20aData)
    {
    }

    public override string ToString()
    {
      string _canData = string.Empty;
      // Only the first CanDataLen bytes are printed, in hex without padding, so 0x05 shows as "5".
      for (int i = 0; i < CanDataLen; i++)
        _canData = _canData + (CanData[i]).ToString("X") + " ";
      return string.Format("Can20aDataPacketV01({0}) CobID: {1} Data({2}): {3}", Header.Counter, CobId.ToString("X"), CanDataLen, _canData);
    }
  }


  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"-----------------------------+-------+---------+----------------+--------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |TIMESTAMP |INFO |ID (4 bytes) |CAN DATA1..8    |DATALEN |
  /// +--------+-------------+--------+----------+-----+-------------+----------------+--------+
  ///  byte       byte        byte     uint16     byte  uint32        8 * byte         byte
  ///  0          1           2        3          5     6             10..17           18
  /// 
  /// ID: bits 0-28 CAN identifier, bit 29 error, bit 30 RTR
  /// 
  /// The INFO Field is used as follows: see Can20aDataPacket!
  /// </summary>
  public class Can20bDataPacket : CanDataPacket
  {
    public override uint CobId
    {
      // The low 29 bits are the extended identifier, and bits 29 to 31 hold the flags.
      get { return EndianHelpers.GetUInt32LittleEndian(data, 6) & 0x1fffffff; }
      set
      {
        uint idLsb = EndianHelpers.GetUInt32LittleEndian(data, 6);
        // Keeping the top three bits preserves the error and RTR flags while the 29-bit identifier
        // is replaced. For example, 0x40000000 set to 0x1ABCDEF becomes 0x41ABCDEF.
        idLsb &= 0xE0000000;
        idLsb |= (UInt32)(value & 0x1FFFFFFF);
        EndianHelpers.SetUInt32LittleEndian(data, 6, idLsb);
      }
    }
    public override bool RTR
    {
      get { return (EndianHelpers.GetUInt32LittleEndian(data, 6) & 0x40000000) != 0; }
      set
      {
        UInt32 idLsb = EndianHelpers.GetUInt32LittleEndian(data, 6);
        idLsb = (value) ? (UInt32)(idLsb | 0x40000000) : (UInt32)(idLsb & 0xBFFFFFFF);
        EndianHelpers.SetUInt32LittleEndian(data, 6, idLsb);
      }
    }
    public bool Error
    {
      get { return (EndianHelpers.GetUInt32LittleEndian(data, 6) & 0x20000000) != 0; }
      set
      {
        UInt32 idLsb = EndianHelpers.GetUInt32LittleEndian(data, 6);
        idLsb = (value) ? (UInt32)(idLsb | 0x20000000) : (UInt32)(idLsb & 0xDFFFFFFF);
        EndianHelpers.SetUInt32LittleEndian(data, 6, idLsb);
      }
    }
    public override byte[] CanData
    {
      get
      {
        byte[] res = new byte[8];
        // Data starts at offset 10 here, two bytes later than in the 2.0A layout, because the
        // identifier is four bytes wide.
        Buffer.BlockCopy(data, 10, res, 0, 8);
        return res;
      }
      set
      {
        if (value == null)
        {
          Array.Clear(data, 10, 8);
          return;
        }
        Array.Copy(value, 0, data, 10, (value.Length > 8) ? 8 : value.Length);
      }
    }
    public override byte CanDataLen
    {
      get { return data[18]; }
      set { data[18] = value; }
    }

    public Can20bDataPacket()
      : base(PacketType.Can20bData)
    {
    }
  }
}
