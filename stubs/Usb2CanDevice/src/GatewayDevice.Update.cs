// Part of the USB-to-CAN gateway device stand-in (see Program.cs): firmware reception. A write of
// 1 to index 4 sub 1 starts the boot loader, which receives the image by XModem-1K with CRC
// ('C', STX blocks of 1024 bytes, ACK/NAK/CAN, EOT; ESC ends update mode), checks it (image
// type at 8, info block at 0x300 with size, hardware id, variant and version) and takes its
// version as the new boot loader, system or application version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Tools;

namespace Usb2CanDevice
{
    internal partial class GatewayDevice
    {
        private const ushort FirmwareUpdateIndex = 4;
        private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18, ESC = 0x1B;

        private readonly List<byte> xmodemBuffer = new List<byte>();
        private List<byte> image;
        private byte expectedBlock;
        private bool blockSeen;
        private bool eotSeen;
        private Timer requestTimer;

        /// <summary>The boot loader runs: no telegrams, the CAN controller is off.</summary>
        private volatile bool bootloader;

        /// <summary>Where received firmware images are kept (null: nowhere).</summary>
        public string FirmwareFolder;

        /// <summary>The last image taken: file name and version.</summary>
        public event Action<string, ushort> FirmwareTaken;

        private void EnterFirmwareUpdate()
        {
            lock (xmodemBuffer)
            {
                if (rawSink != null)
                    return;
                xmodemBuffer.Clear();
                image = new List<byte>();
                expectedBlock = 1;
                blockSeen = false;
                eotSeen = false;
                bootloader = true;
                rawSink = XModemBytes;
            }
            // the receiver asks for a CRC transfer until the first block comes
            requestTimer = new Timer(_ => Guard(() =>
            {
                if (!blockSeen && rawSink != null)
                    link.WriteRaw(new[] { (byte)'C' });
            }), null, 0, 1000);
        }

        private void LeaveFirmwareUpdate()
        {
            requestTimer?.Dispose();
            requestTimer = null;
            rawSink = null;
            bootloader = false;
        }

        private void XModemBytes(byte[] data)
        {
            lock (xmodemBuffer)
            {
                xmodemBuffer.AddRange(data);
                while (xmodemBuffer.Count > 0)
                {
                    if (!blockSeen)
                    {
                        // before the first block the service still repeats its request telegram:
                        // wait for a block header "STX 01 FE"
                        int at = FindFirstBlock();
                        if (at < 0)
                        {
                            if (xmodemBuffer.Count > 2)
                                xmodemBuffer.RemoveRange(0, xmodemBuffer.Count - 2);
                            return;
                        }
                        xmodemBuffer.RemoveRange(0, at);
                        blockSeen = true;
                    }
                    byte head = xmodemBuffer[0];
                    if (head == EOT)
                    {
                        xmodemBuffer.RemoveAt(0);
                        eotSeen = true;
                        link.WriteRaw(new[] { ACK });
                        continue;
                    }
                    if (head == ESC)
                    {
                        xmodemBuffer.Clear();
                        FinishImage();
                        LeaveFirmwareUpdate();
                        // the gateway restarts with the new firmware
                        lock (locker)
                            ResetController();
                        CheckRecorderConfiguration();
                        return;
                    }
                    if (head == CAN)
                    {
                        xmodemBuffer.Clear();
                        LeaveFirmwareUpdate();
                        return;
                    }
                    if (head != STX && head != SOH)
                    {
                        xmodemBuffer.RemoveAt(0);
                        continue;
                    }
                    int size = head == STX ? 1024 : 128;
                    if (xmodemBuffer.Count < size + 5)
                        return;
                    byte[] block = xmodemBuffer.Take(size + 5).ToArray();
                    xmodemBuffer.RemoveRange(0, size + 5);
                    Block(block, size);
                    if (rawSink == null)
                    {
                        xmodemBuffer.Clear();
                        return;
                    }
                }
            }
        }

        private int FindFirstBlock()
        {
            for (int i = 0; i + 2 < xmodemBuffer.Count; i++)
            {
                if ((xmodemBuffer[i] == STX || xmodemBuffer[i] == SOH) && xmodemBuffer[i + 1] == 1 && xmodemBuffer[i + 2] == 0xFE)
                    return i;
            }
            return -1;
        }

        private void Block(byte[] block, int size)
        {
            byte seq = block[1];
            byte[] payload = block.Skip(3).Take(size).ToArray();
            ushort crc = (ushort)(block[3 + size] << 8 | block[4 + size]);
            if ((byte)~seq != block[2] || Tools.Crc.CalcCrc16(payload, 0, 0x1021) != crc)
            {
                link.WriteRaw(new[] { NAK });
                return;
            }
            if (seq == (byte)(expectedBlock - 1))
            {
                // the sender missed our acknowledge and repeats the block
                link.WriteRaw(new[] { ACK });
                return;
            }
            if (seq != expectedBlock)
            {
                link.WriteRaw(new[] { CAN, CAN });
                LeaveFirmwareUpdate();
                return;
            }
            image.AddRange(payload);
            expectedBlock++;
            if (image.Count >= 0x310)
            {
                ushort hwId = EndianHelpers.GetUInt16LittleEndian(image.ToArray(), 0x300 + 12);
                if (hwId != 0 && hwId != HardwareId)
                {
                    // an image for other hardware
                    link.WriteRaw(new[] { CAN, CAN });
                    LeaveFirmwareUpdate();
                    return;
                }
            }
            link.WriteRaw(new[] { ACK });
        }

        /// <summary>Takes the received image: its type says which part it replaces, its info block the version.</summary>
        private void FinishImage()
        {
            if (!eotSeen || image.Count < 0x316)
                return;
            byte[] data = image.ToArray();
            uint type = EndianHelpers.GetUInt32LittleEndian(data, 8);
            uint size = EndianHelpers.GetUInt32LittleEndian(data, 0x300 + 8);
            ushort version = EndianHelpers.GetUInt16LittleEndian(data, 0x300 + 16);
            if (size > 0 && size <= data.Length)
                data = data.Take((int)size).ToArray();
            string name;
            if (type >= 0x1B000000)
            {
                name = "Bootloader.bin";
                BootloaderVersion = version;
            }
            else if (type >= 0x1A040000)
            {
                name = "Application.bin";
                ApplicationVersion = version;
            }
            else if (type >= 0x1A000000)
            {
                name = "System.bin";
                SystemVersion = version;
            }
            else
            {
                return;
            }
            if (FirmwareFolder != null)
            {
                Directory.CreateDirectory(FirmwareFolder);
                File.WriteAllBytes(Path.Combine(FirmwareFolder, name), data);
            }
            FirmwareTaken?.Invoke(name, version);
        }
    }
}
