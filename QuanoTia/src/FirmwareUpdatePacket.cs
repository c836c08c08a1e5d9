/*
 * Splits a firmware file into numbered 32-byte chunks, each carried in a packet. A packet holds a
 * 16-bit part number at offset 3, the count of valid bytes at offset 5, a fixed 32-byte data area
 * from offset 7 and the checksum at offsets 39 and 40. CreateUpdatePackets builds the queue in
 * file order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Tools;

namespace QuanoTia
{
  /// <summary>
  /// Telegram layout:
  /// 
  /// +--------+------------------------------"Header"----------------------------------------+----------32 * 8 bit----------+-------------+-------------+
  /// |VERSION |TELEGRAMTYPE |COUNTER |PARTNO |DATALENGTH |DATA1|DATA2|...|DATA32 |CHECKSUM LSB |CHECKSUM MSB |
  /// +--------+-------------+--------+-------+-----------+-----------------------+-------------+-------------+
  ///  byte       byte        byte     uint16  uint16      byte                    byte          byte
  ///  0          1           2        3       5           7..38                   39            40
  /// 
  /// PARTNO:     gives the order of firmware packets, starts at 0x0001.
  /// DATALENGTH: number of valid data bytes in the packet, at most 32.
  /// </summary>
  ///
  public class FirmwareUpdatePacket : ValbeVanPacket, IHaveCheckSum, INeedAcknowledge
  {
    public const int FirmwareChunkLength = 32;

    public ushort PartNo
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 3); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 3, value); }
    }
    public ushort FirmwareDataLength
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 5); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 5, value); }
    }
    public byte[] FirmwareData
    {
      // Always returns all 32 bytes of the data area, including those beyond FirmwareDataLength.
      get { return data.Skip(7).Take(FirmwareChunkLength).ToArray(); }
      set
      {
        if (value == null)
        {
          // Null zeroes the whole 32-byte data area.
          Array.Clear(data, 7, FirmwareChunkLength);
          return;
        }

        // The given bytes are written in order starting at offset 7.
        int counter = 0;
        foreach (var b in value)
        {
          data[7 + counter++] = b;
          if (counter > FirmwareChunkLength + 6)
            break;
        }
      }
    }
    public UInt16 CheckSum
    {
      get { return EndianHelpers.GetUInt16LittleEndian(data, 7 + FirmwareChunkLength); }
      set { EndianHelpers.SetUInt16LittleEndian(data, 7 + FirmwareChunkLength, value); }
    }

    public FirmwareUpdatePacket()
      : base(PacketType.FirmwareUpdate)
    {
    }

    public void SetFirmwareDataByte(int index, byte value)
    {
      // Indexes above 31 are ignored.
      if (index > FirmwareChunkLength-1)
        return;
      data[7 + index] = value;
    }

    public static Queue<FirmwareUpdatePacket> CreateUpdatePackets(string pathToFile)
    {
      Queue<FirmwareUpdatePacket> res = new Queue<FirmwareUpdatePacket>();
      try
      {
        using (FileStream fs = File.Open(pathToFile, FileMode.Open, FileAccess.Read))
        {
          // Part numbers start at 1. For example, a 70-byte file yields parts 1, 2 and 3 carrying
          // 32, 32 and 6 bytes.
          ushort partNo = 1;
          var data = new byte[FirmwareChunkLength];
          int readBytes = 0;
          while ((readBytes = fs.Read(data, 0, FirmwareChunkLength)) > 0)
          {
            var packet = new FirmwareUpdatePacket();
            packet.PartNo = partNo++;
            packet.FirmwareDataLength = (ushort)readBytes;
            // The read buffer is reused for every chunk. This works because the setter copies the
            // bytes into the packet's own array.
            packet.FirmwareData = data;
            res.Enqueue(packet);
          }
        }
      }
      catch (Exception)
      {
      }
      // An exception while opening or reading ends the loop, and the packets built so far are
      // returned. If the file could not be opened, the queue is empty.
      return res;
    }
  }
}
