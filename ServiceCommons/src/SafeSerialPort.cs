namespace ServiceCommons;

using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

/// <summary>
/// A serial port that survives the removal of its USB device: the port's stream is kept from the
/// finalizer while the port is open, because finalizing the stream of a vanished device throws
/// on the finalizer thread and ends the process.
/// Under Mono a pseudo terminal (as socat makes for a device stand-in) cannot be opened as a
/// serial port, because it has no modem lines to set; such a port is read and written as a file,
/// with the same read timeout.
/// </summary>
public class SafeSerialPort : SerialPort
{
    private FileStream terminal;

    public SafeSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        : base(portName, baudRate, parity, dataBits, stopBits)
    {
    }

    public new void Open()
    {
        try
        {
            base.Open();
            GC.SuppressFinalize(this.BaseStream);
        }
        catch (IOException) when (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            this.terminal = new FileStream(this.PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }
    }

    public new int Read(byte[] buffer, int offset, int count)
    {
        if (this.terminal == null)
            return base.Read(buffer, offset, count);

        var pollFd = new PollFd { Fd = this.terminal.SafeFileHandle.DangerousGetHandle().ToInt32(), Events = PollIn };
        if (poll(ref pollFd, 1, this.ReadTimeout) <= 0)
            throw new TimeoutException();
        return this.terminal.Read(buffer, offset, count);
    }

    public new void Write(byte[] buffer, int offset, int count)
    {
        if (this.terminal == null)
        {
            base.Write(buffer, offset, count);
            return;
        }

        this.terminal.Write(buffer, offset, count);
        this.terminal.Flush();
    }

    public new void Close()
    {
        if (this.terminal != null)
        {
            this.terminal.Dispose();
            this.terminal = null;
            return;
        }

        base.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.terminal != null)
        {
            this.terminal.Dispose();
            this.terminal = null;
        }
        else if (disposing && this.IsOpen)
        {
            GC.ReRegisterForFinalize(this.BaseStream);
        }

        base.Dispose(disposing);
    }

    private const short PollIn = 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int poll(ref PollFd fds, uint nfds, int timeout);
}
