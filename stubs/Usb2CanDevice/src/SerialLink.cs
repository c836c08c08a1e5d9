// Part of the USB-to-CAN gateway device stand-in (see Program.cs): the device's end of the serial
// line (the pseudo terminal socat links to the service's port), framing telegrams as the device
// does: 0xAF 0xFE, then the telegram with its counter and CRC-16.
using System;
using System.IO;
using System.Threading;
using QuanoTia;

namespace Usb2CanDevice
{
    internal class SerialLink
    {
        private readonly FileStream input;
        private readonly FileStream output;
        private readonly object writeLocker = new object();
        private readonly Thread reader;
        private byte counter;

        /// <summary>Bytes as they arrive (called on the read thread).</summary>
        public event Action<byte[]> Received;

        /// <summary>The line was hung up (the other end went away).</summary>
        public event Action Closed;

        public SerialLink(string path)
        {
            // a pseudo terminal has no modem lines, so it is opened as a file: one stream for each
            // direction, so the blocking read never meets a write
            input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            reader = new Thread(ReadProc) { IsBackground = true, Name = "serial read" };
        }

        public void Start()
        {
            reader.Start();
        }

        private void ReadProc()
        {
            var buffer = new byte[4096];
            while (true)
            {
                int n;
                try
                {
                    n = input.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    n = 0;
                }
                if (n <= 0)
                {
                    Closed?.Invoke();
                    return;
                }
                var chunk = new byte[n];
                Array.Copy(buffer, chunk, n);
                Received?.Invoke(chunk);
            }
        }

        /// <summary>The next telegram counter (wraps from 255 to 0).</summary>
        public byte NextCounter()
        {
            lock (writeLocker)
                return ++counter;
        }


        /// <summary>Frames and sends a telegram; its counter is set unless told otherwise, then its checksum.</summary>
        public void Write(ValbeVanPacket packet, bool setCounter = true)
        {
            Write(packet, new byte[0], setCounter);
        }

        /// <summary>A telegram directly followed by raw bytes (a stream), with nothing between them.</summary>
        public void Write(ValbeVanPacket packet, byte[] stream, bool setCounter = true)
        {
            if (setCounter)
                packet.Header.Counter = NextCounter();
            var withCheckSum = packet as IHaveCheckSum;
            if (withCheckSum != null)
                withCheckSum.CheckSum = QuanoTia.Crc.CalcCrc16(packet.RawData, packet.RawData.Length - 2);
            byte[] raw = packet.RawData;
            var frame = new byte[raw.Length + 2 + stream.Length];
            frame[0] = 0xAF;
            frame[1] = 0xFE;
            raw.CopyTo(frame, 2);
            stream.CopyTo(frame, raw.Length + 2);
            WriteRaw(frame);
        }

        /// <summary>Bytes as they are (XModem replies, file streams).</summary>
        public void WriteRaw(byte[] bytes)
        {
            lock (writeLocker)
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }
    }
}
