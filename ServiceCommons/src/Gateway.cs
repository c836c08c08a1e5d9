/*
 * Connects a serial port to code that sends and receives packets. Settings come from constructor
 * defaults, a hardware id or an XML element, and GetElement writes the same fields back. Init must
 * open the port before Start launches a read thread and a write thread that both use it. Writers
 * append framed bytes to the shared writeBytes queue under writeLocker and signal
 * writeBufferEvent, and the write thread drains that queue in blocks of up to 512 bytes. The read
 * thread raises DataReceived with a copy of each chunk, IsEnabled gates both loops, and Dispose
 * stops the threads before closing the port.
 */
namespace ServiceCommons;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Xml.Linq;
using QuanoTia;
using QuanoTia.V03;
using SelveRel.Tools.EventHandling;

public class Gateway : IDisposable
{
    #region > Fields <

    /// <summary>
    /// Applied to the port in Init; the read thread also sizes its receive array with
    /// ReadBufferSize and asks for up to that many bytes per Read.
    /// </summary>
    private const int ReadBufferSize = 131072;
    private const int WriteBufferSize = 131072;

    /// <summary>
    /// Milliseconds. The short read timeout makes the read loop return regularly to recheck its
    /// flags, and the write timeout also sets the sleep and join intervals in Dispose.
    /// </summary>
    private const int SerialPortReadTimeout = 250;
    private const int SerialPortWriteTimeout = 500;

    /// <summary>
    /// Upper bound for one serial write: a 1300-byte backlog goes out as 512, 512 and 276 bytes
    /// over three loop passes.
    /// </summary>
    private const int WriteBlockSize = 512;

    private SafeSerialPort serialPort;

    private Thread readThread;
    private Thread writeThread;

    /// <summary>
    /// Loop conditions for the two worker threads; Start sets them and Dispose clears them to end
    /// the loops.
    /// </summary>
    private bool readThreadRunning;
    private bool writeThreadRunning;

    /// <summary>
    /// writeLocker guards writeBytes, counter and port writes, and readLocker guards port reads.
    /// Init and Dispose take both locks, writeLocker first, so the port is never replaced or closed
    /// while either thread is using it.
    /// </summary>
    private readonly object writeLocker = new();
    private readonly object readLocker = new();

    /// <summary>
    /// Packet sequence number; because it is a byte, it wraps from 255 back to 0.
    /// </summary>
    private byte counter;

    private CouplerStatePacket couplerStateCan0;
    private CouplerStatePacket couplerStateCan1;
    private SidStatePacket couplerStateSid;

    /// <summary>
    /// FIFO of framed bytes waiting to be sent: producers append at the end and the write thread
    /// removes from the front.
    /// </summary>
    private readonly List<byte> writeBytes = new();
    private readonly AutoResetEvent writeBufferEvent = new(false);

    public object CouplerStateAccessLocker = new();

    /// <summary>
    /// Set by GetWeakWriteBufferLock. While it is true, Write, WriteRaw and ClearWriteBuffer return
    /// without doing anything unless their ignoreWeakLock argument is true. It is only a flag and
    /// never blocks a caller.
    /// </summary>
    private volatile bool isWeakLocked;

    #endregion

    #region > Event <
    /// <summary>
    /// Raised on the read thread for each nonempty chunk, and each handler call gets its own array.
    /// A chunk is whatever a single Read returned; no packet framing is done here.
    /// </summary>
    internal event EventHandler<GatewayDataEventArgs> DataReceived;

    public event EventHandler<EventArgs> CouplerStateCan0Updated;
    public event EventHandler<EventArgs> CouplerStateCan1Updated;
    public event EventHandler<EventArgs> CouplerStateSidUpdated;
    #endregion

    /// <summary>
    /// Defaults that both public constructors start from before overriding. LastDataReceived stays
    /// at DateTime.MinValue until the read thread first receives data.
    /// </summary>
    private Gateway()
    {
        this.Nr = 0;
        this.Title = "Title";
        this.Port = "Port";
        this.Baudrate = 115200;
        this.Parity = Parity.None;
        this.DataBits = 8;
        this.StopBits = StopBits.One;

        this.IsEnabled = false;

        this.LastDataReceived = DateTime.MinValue;

        this.Channel1Port = 50000;
        this.Channel2Port = 50001;
    }

    public Gateway(HardwareIdEnum hardwareId) : this()
    {
        // Other hardware ids keep the defaults; EtherCat changes only Channel1Port, so
        // Channel2Port stays 50001.
        switch (hardwareId)
        {
            case HardwareIdEnum.CouplerProfinet:
                this.Channel1Port = 50000;
                this.Channel2Port = 50001;
                break;
            case HardwareIdEnum.CouplerEtherCat:
                this.Channel1Port = 50002;
                break;
        }
    }

    public Gateway(XElement element) : this()
    {
        // An element with any other name leaves every default in place and raises no error.
        if (element.Name != "Gateway")
        {
            return;
        }

        // Fields are parsed in order and any failure, such as a missing child or a bad number or
        // enum name, is swallowed. Properties set before the failing one keep their parsed values
        // and the rest keep defaults: a missing Baudrate leaves Nr, Title and Port set but
        // Baudrate at 115200 and IsEnabled false.
        try
        {
            this.Nr = int.Parse(element.Element("Nr").Value, CultureInfo.InvariantCulture);
            this.Title = element.Element("Title").Value;
            this.Port = element.Element("Port").Value;
            this.Baudrate = int.Parse(element.Element("Baudrate").Value);
            this.Parity = (Parity)Enum.Parse(typeof(Parity), element.Element("Parity").Value);
            this.DataBits = int.Parse(element.Element("DataBits").Value);
            this.StopBits = (StopBits)Enum.Parse(typeof(StopBits), element.Element("StopBits").Value);
            this.Channel1Port = int.Parse(element.Element("Channel1Port").Value);
            this.Channel2Port = int.Parse(element.Element("Channel2Port").Value);
            this.IsEnabled = bool.Parse(element.Element("IsEnabled").Value);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Writes the same ten children the XML constructor reads, using invariant culture and enum
    /// names so the output can be parsed back by that constructor.
    /// </summary>
    public XElement GetElement()
    {
        var e = new XElement("Gateway");

        e.Add(new XElement("Nr", this.Nr.ToString(CultureInfo.InvariantCulture)));
        e.Add(new XElement("Title", this.Title));
        e.Add(new XElement("Port", this.Port));
        e.Add(new XElement("Baudrate", this.Baudrate.ToString(CultureInfo.InvariantCulture)));
        e.Add(new XElement("Parity", Enum.GetName(typeof(Parity), this.Parity)));
        e.Add(new XElement("DataBits", this.DataBits.ToString(CultureInfo.InvariantCulture)));
        e.Add(new XElement("StopBits", Enum.GetName(typeof(StopBits), this.StopBits)));
        e.Add(new XElement("Channel1Port", this.Channel1Port.ToString(CultureInfo.InvariantCulture)));
        e.Add(new XElement("Channel2Port", this.Channel2Port.ToString(CultureInfo.InvariantCulture)));
        e.Add(new XElement("IsEnabled", this.IsEnabled.ToString(CultureInfo.InvariantCulture)));

        return e;
    }

    /// <summary>
    /// Closes any previous port and opens a new one from the current settings while holding both
    /// locks, so neither worker thread touches the port in between. If Open throws, the exception
    /// reaches the caller and HasError is not cleared.
    /// </summary>
    public void Init()
    {
        lock (this.writeLocker)
            lock (this.readLocker)
            {
                // Failures while closing the old port are ignored so that they cannot prevent
                // reopening.
                try
                {
                    if (this.serialPort != null)
                    {
                        this.serialPort.Close();
                        this.serialPort.Dispose();
                    }
                }
                catch (Exception)
                {
                }

                this.serialPort = new SafeSerialPort(this.Port, this.Baudrate, this.Parity, this.DataBits, this.StopBits)
                {
                    ReadBufferSize = ReadBufferSize,
                    WriteBufferSize = WriteBufferSize,
                    ReadTimeout = SerialPortReadTimeout,
                    WriteTimeout = SerialPortWriteTimeout
                };

                this.serialPort.Open();

                this.HasError = false;
            }
    }

    /// <summary>
    /// Sets IsEnabled and starts both worker threads only on the first call; later calls just
    /// re-enable the running loops. Both loops use serialPort directly, so Init is expected to have
    /// opened it first.
    /// </summary>
    public void Start()
    {
        this.IsEnabled = true;

        if (this.readThreadRunning)
            return;

        // Background threads do not keep the process alive.
        this.readThreadRunning = true;
        this.readThread = new Thread(this.ReadProc)
        {
            IsBackground = true,
            Name = "ValbeVanService PortManager (read): " + this.Port,
            Priority = ThreadPriority.Highest
        };
        this.readThread.Start();

        this.writeThreadRunning = true;
        this.writeThread = new Thread(this.WriteProc)
        {
            IsBackground = true,
            Name = "ValbeVanService PortManager (write): " + this.Port,
            Priority = ThreadPriority.Highest
        };
        this.writeThread.Start();
    }

    /// <summary>
    /// Only clears IsEnabled: the threads keep looping but skip port work, and Start resumes them
    /// without creating new threads. Bytes queued in the meantime stay in writeBytes.
    /// </summary>
    public void Stop()
    {
        this.IsEnabled = false;
    }

    /// <summary>
    /// Write-thread loop: when the queue is empty it waits up to 10 ms for a signal, then takes up
    /// to WriteBlockSize bytes from the front under writeLocker and writes them to the port.
    /// </summary>
    private void WriteProc()
    {
        var sendBytes = new byte[WriteBlockSize];

        while (this.writeThreadRunning)
            try
            {
                if (this.writeBytes.Count == 0)
                    this.writeBufferEvent.WaitOne(10);

                if (!this.IsEnabled)
                    continue;

                try
                {
                    lock (this.writeLocker)
                    {
                        var bytesToSend = this.writeBytes.Count > WriteBlockSize
                            ? WriteBlockSize
                            : this.writeBytes.Count;

                        if (bytesToSend == 0)
                            continue;

                        this.writeBytes.CopyTo(0, sendBytes, 0, bytesToSend);

                        // Bytes can froze in buffer => bytes are removed in advance, adding bytes to buffer later (but before the next other bytes)

                        this.writeBytes.RemoveRange(0, bytesToSend);

                        try
                        {
                            // The write runs while writeLocker is held, so producers block until
                            // it completes or times out.
                            this.serialPort.Write(sendBytes, 0, bytesToSend);

                            this.NettoBytesSentToPort += (uint)bytesToSend;
                        }
                        catch (TimeoutException exception)
                        {
                            Log.Exception(exception);

                            // Puts the block back at the front in its original order. Inserting
                            // each byte at position 0 from the last index down turns A B C into C,
                            // then B C, then A B C, ahead of anything queued later.
                            for (var i = bytesToSend - 1; i >= 0; i--)
                            {
                                this.writeBytes.Insert(0, sendBytes[i]);
                            }
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // Interrupt and abort exceptions are passed to the outer handler, which
                    // swallows them, so the loop goes on to recheck writeThreadRunning.
                    throw;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    // For any other failure the exception is logged and the removed block is not
                    // put back.
                    Log.Exception(exception);
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                Log.Exception(exception);
            }
    }

    /// <summary>
    /// Frames a packet and queues it. It assigns the next counter unless the telegram type is 5 or
    /// setWriteCounter is false, fills the checksum for IHaveCheckSum packets, and puts the two
    /// bytes 0xAF 0xFE in front of RawData. Nothing is queued when the weak lock is set (without
    /// ignoreWeakLock) or the packet is null, and any exception while framing is swallowed.
    /// </summary>
    public void Write(ValbeVanPacket packet, bool setWriteCounter = true, bool ignoreWeakLock = false)
    {
        if (!ignoreWeakLock && this.isWeakLocked)
            return;

        if (packet == null)
            return;

        try
        {
            lock (this.writeLocker)
            {
                if (packet.Header.TelegramType != 5 && setWriteCounter)
                    packet.Header.Counter = ++this.counter;

                // The CRC covers all of RawData except its last two bytes; for a 10-byte packet
                // that is bytes 0 to 7.
                if (packet is IHaveCheckSum value)
                    value.CheckSum = Crc.CalcCrc16(packet.RawData, packet.RawData.Length - 2);

                // The frame is two bytes longer than RawData: a 10-byte packet becomes 12 bytes,
                // with RawData at offsets 2 to 11.
                var sendData = new byte[packet.RawData.Length + 2];

                sendData[0] = 0xAF;
                sendData[1] = 0xFE;

                packet.RawData.CopyTo(sendData, 2);

                this.writeBytes.AddRange(sendData);
            }

            // Signalled after the lock is released, to end the write thread's 10 ms wait early.
            this.writeBufferEvent.Set();
        }
        catch
        {
            // Do nothing.
        }
    }

    /// <summary>
    /// The weak lock is a single flag, not a counter, so one release undoes any number of gets.
    /// </summary>
    public void GetWeakWriteBufferLock()
    {
        this.isWeakLocked = true;
    }

    public void ReleaseWeakWriteBufferLock()
    {
        this.isWeakLocked = false;
    }

    /// <summary>
    /// Discards every byte still queued. Because it takes writeLocker, it first waits for any block
    /// write already in progress.
    /// </summary>
    public void ClearWriteBuffer(bool ignoreWeakLock = false)
    {
        if(!ignoreWeakLock && this.isWeakLocked)
           return;

        lock (this.writeLocker)
        {
            this.writeBytes.Clear();
        }
    }

    /// <summary>
    /// Queues the bytes as given, with no header, counter or checksum, under the same weak-lock
    /// rule as Write.
    /// </summary>
    public void WriteRaw(IEnumerable<byte> bytes, bool ignoreWeakLock = false)
    {
        if (!ignoreWeakLock && this.isWeakLocked)
            return;

        lock (this.writeLocker)
        {
            this.writeBytes.AddRange(bytes);
        }

        this.writeBufferEvent.Set();
    }

    /// <summary>
    /// Single-byte form of WriteRaw, with the same weak-lock rule and wake-up signal.
    /// </summary>
    public void WriteRaw(byte bytes, bool ignoreWeakLock = false)
    {
        if (!ignoreWeakLock && this.isWeakLocked)
            return;

        lock (this.writeLocker)
        {
            this.writeBytes.Add(bytes);
        }

        this.writeBufferEvent.Set();
    }

    /// <summary>
    /// Read-thread loop: under readLocker it reads whatever the port has, up to ReadBufferSize
    /// bytes, and on a timeout simply loops again.
    /// </summary>
    private void ReadProc()
    {
        var bytes = new byte[ReadBufferSize];
        var bytesLength = 0;

        while (this.readThreadRunning)
            try
            {
                // While disabled the port is not read, so incoming data is left in the port's own
                // buffer.
                if (!this.IsEnabled)
                    continue;

                try
                {
                    lock (this.readLocker)
                    {
                        try
                        {
                            bytesLength = this.serialPort.Read(bytes, 0, ReadBufferSize);
                        }
                        catch (TimeoutException)
                        {
                            continue;
                        }
                    }

                    // Checked after the lock is released, so a read that returns after Dispose has
                    // cleared the flag is not passed on.
                    if (!this.readThreadRunning || bytesLength == 0)
                        continue;

                    // UTC time of the last nonempty read. The received-byte counter is a uint and
                    // wraps after 4294967295 bytes.
                    this.LastDataReceived = DateTime.UtcNow;

                    this.NettoBytesReceivedFromPort += (uint)bytesLength;

                    // A new array is needed because bytes is reused by the next Read; a 37-byte
                    // read gives a 37-byte array.
                    var framgentedBytes = new byte[bytesLength];

                    Array.Copy(bytes, 0, framgentedBytes, 0, bytesLength);

                    this.OnDataReceived(framgentedBytes);
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception)
                {
                    // Every exception goes to the outer handler, which logs it and lets the loop
                    // continue.
                    throw;
                }
            }
            catch (ThreadInterruptedException ex)
            {
                Log.Exception(ex);
            }
            catch (ThreadAbortException ex)
            {
                Log.Exception(ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine("3: " + ex.Message);
                Log.Exception(ex);
            }
    }

    /// <summary>
    /// Produces a summary such as "1 Main: COM3(115200, None, 8, One)".
    /// </summary>
    public override string ToString()
    {
        return this.Nr + " " + this.Title + ": " + this.Port + "(" + this.Baudrate.ToString(CultureInfo.InvariantCulture) + ", " + Enum.GetName(typeof(Parity), this.Parity) + ", " + this.DataBits.ToString(CultureInfo.InvariantCulture) + ", " + Enum.GetName(typeof(StopBits), this.StopBits) + ")";
    }

    #region > Properties <
    public int Nr
    {
        get; set;
    }

    public string Title
    {
        get; set;
    }

    public string Port
    {
        get; set;
    }

    public int Baudrate
    {
        get; set;
    }

    public int DataBits
    {
        get; set;
    }

    public Parity Parity
    {
        get; set;
    }

    public StopBits StopBits
    {
        get; set;
    }

    public int Channel1Port
    {
        get; set;
    }

    public int Channel2Port
    {
        get; set;
    }

    public bool IsEnabled
    {
        get; set;
    }

    /// <summary>
    /// Updated only by the worker threads, after each nonempty read or each successful block write.
    /// </summary>
    public uint NettoBytesReceivedFromPort
    {
        get; private set;
    }

    public uint NettoBytesSentToPort
    {
        get; private set;
    }

    public bool HasError
    {
        get; private set;
    }

    /// <summary>
    /// Each assignment raises CouplerStateCan0Updated, even when the same packet is assigned again.
    /// </summary>
    public CouplerStatePacket CouplerStateCan0
    {
        get
        {
            return this.couplerStateCan0;
        }
        set
        {
            this.couplerStateCan0 = value;
            this.OnCouplerStateCan0Updated();
        }
    }

    public CouplerStatePacket CouplerStateCan1
    {
        get
        {
            return this.couplerStateCan1;
        }
        set
        {
            this.couplerStateCan1 = value;
            this.OnCouplerStateCan1Updated();
        }
    }

    public SidStatePacket SidStatePacket
    {
        get
        {
            return this.couplerStateSid;
        }
        set
        {
            this.couplerStateSid = value;
            this.OnCouplerStateSidUpdated();
        }
    }

    public DateTime LastDataReceived
    {
        get; private set;
    }
    #endregion

    #region > Events <
    /// <summary>
    /// Runs on the read thread, so a slow subscriber delays the next port read.
    /// </summary>
    protected virtual void OnDataReceived(IEnumerable<byte> data)
    {
        this.DataReceived?.Invoke(this, new GatewayDataEventArgs(data));
    }

    /// <summary>
    /// The three Updated events are passed to EventHelpers.SignalEventAsync with this gateway as
    /// sender.
    /// </summary>
    protected virtual void OnCouplerStateCan0Updated()
    {
        EventHelpers<EventArgs>.SignalEventAsync(this.CouplerStateCan0Updated, this);
    }

    protected virtual void OnCouplerStateCan1Updated()
    {
        EventHelpers<EventArgs>.SignalEventAsync(this.CouplerStateCan1Updated, this);
    }

    protected virtual void OnCouplerStateSidUpdated()
    {
        EventHelpers<EventArgs>.SignalEventAsync(this.CouplerStateSidUpdated, this);
    }
    #endregion

    #region > IDisposable <

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Releases the threads and the serial port.</summary>
    /// <param name="disposing">True if disposing.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Threads are stopped before the event and port are disposed, so neither loop uses them
        // afterwards. Each thread has its flag cleared, gets a 500 ms grace period and an
        // Interrupt to break a blocking wait, then a further 500 ms Join, and Abort is used only
        // if it is still alive. Any exception escaping this sequence is logged.
        try
        {
            if (disposing)
            {
                this.IsEnabled = false;

                if (this.readThread != null)
                {
                    this.readThreadRunning = false;

                    Thread.Sleep(SerialPortWriteTimeout);

                    this.readThread.Interrupt();
                    this.readThread.Join(SerialPortWriteTimeout);

                    if(this.readThread.IsAlive)
                        this.readThread.Abort();
                }

                if (this.writeThread != null)
                {
                    this.writeThreadRunning = false;

                    // Ends the write thread's 10 ms wait so it sees the cleared flag sooner.
                    if (this.writeBufferEvent != null)
                        this.writeBufferEvent.Set();

                    Thread.Sleep(SerialPortWriteTimeout);

                    this.writeThread.Interrupt();
                    this.writeThread.Join(SerialPortWriteTimeout);

                    if (this.writeThread.IsAlive)
                        this.writeThread.Abort();
                }

                if (this.writeBufferEvent != null)
                    this.writeBufferEvent.Dispose();

                // Takes both locks in the same order as Init, so the port is closed only when no
                // read or write holds it.
                lock (this.writeLocker)
                  lock (this.readLocker)
                  {
                        if (this.serialPort != null)
                        {
                            try
                            {
                                this.serialPort.Close();
                                this.serialPort.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                  }
            }
        }
        catch (Exception exception)
        {
            Log.Exception(exception);
        }
    }
    #endregion
}
