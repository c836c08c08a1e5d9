/*
 * Carries ControlPacket traffic over TCP in one of two roles. Built with a port, it acts as a host
 * that accepts clients. Built without one, it is a client that calls Connect to reach one host.
 * Each TcpClient added to tcpClients gets its own reader thread, started and aborted from the
 * CollectionChanged handler, and every reader pushes bytes into one shared PacketFactory. A single
 * sender thread takes packets from one queue strictly in order; a packet marked INeedAcknowledge
 * holds the queue until a matching AcknowledgePacket arrives or it times out after four
 * transmissions. Init must run before Connect or before clients are accepted, because readers push
 * into the factory Init creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using QuanoTia.ControlCommunication;
using SelveRel.Tools.EventHandling;

namespace ValbeVanCommunication
{
    public class ControlChannelCommunicator : IDisposable
    {
        /// <summary>
        /// initial value of the device is gone missing timeout in ms
        /// </summary>
        public const int InitialDeviceIsGoneMissingTimeout = 3000;

        /// <summary>
        /// indicates a received packet
        /// </summary>
        public event EventHandler<QuanoTia.ControlCommunication.ControlPacketEventArgs> PacketReceived;

        /// <summary>
        /// Raised when a packet needing acknowledgement has been sent four times without a matching
        /// AcknowledgePacket.
        /// </summary>
        public event EventHandler<QuanoTia.ControlCommunication.ControlPacketEventArgs> PacketTimedout;

        /// <summary>
        /// "amount to be sent out" - counts on a send base even if some errors happen
        /// </summary>
        public uint BytesSent
        {
            // Unsigned total that wraps past uint.MaxValue in the default unchecked context.
            get { return this.bytesSent; }
        }

        /// <summary>
        /// "amount to be received" - counts on a receive base even if some errors happen
        /// </summary>
        public uint BytesReceived
        {
            // Summed by every reader thread from the byte counts their reads return.
            get { return this.bytesReceived; }
        }


        /// <summary>
        /// Gets or sets the device is gone missing timeout.
        /// </summary>
        /// <value>
        /// The device is gone missing timeout in ms.
        /// </value>
        public double DeviceIsGoneMissingTimeout
        {
            get
            {
                // The lock keeps reads and writes of this double whole, since C# does not
                // guarantee atomic access for double fields.
                lock (this.deviceIsGoneMissingTimeoutAccessLocker)
                {
                    return this.deviceIsGoneMissingTimeout;
                }
            }
            set
            {
                lock (this.deviceIsGoneMissingTimeoutAccessLocker)
                {
                    this.deviceIsGoneMissingTimeout = value;
                }
            }
        }
        
        private TcpListener tcpListener;
        private TcpClient tcpClient;
        private Thread tcpClientAccepterThread;
        /// <summary>
        /// Every connection in use, whether accepted or connected; adding or removing an entry
        /// starts or aborts its reader through TcpClientsOnCollectionChanged. Send, ReadProc, the
        /// accepter and Dispose use it under tcpClientsLocker.
        /// </summary>
        private readonly ObservableCollection<TcpClient> tcpClients = new ObservableCollection<TcpClient>();
        private readonly object tcpClientsLocker = new object();
        private List<Thread> readThreads = new List<Thread>();
        /// <summary>
        /// Maps each connection to its reader, so removing a connection aborts the right thread.
        /// </summary>
        private Dictionary<TcpClient, Thread> readThreadsDictionary = new Dictionary<TcpClient, Thread>();

        /// <summary>
        /// One queue for all outgoing packets, acknowledged or not, so they leave in the order
        /// given to Send.
        /// </summary>
        private ConcurrentQueue<ControlPacket> packetsToSend = new ConcurrentQueue<ControlPacket>();
                
        private readonly AutoResetEvent senderWait = new AutoResetEvent(true);

        private Thread sendThread;
        private bool sendThreadRunning;
        private bool sendThreadEnabled;
        private bool tcpClientAccepterThreadRunning;
        private bool tcpClientAccepterThreadEnabled;
        private PacketFactory packetFactory;
        private readonly object packetWaitingForAckLocker = new object();
        private int sentPacketsNotAcked;
        /// <summary>
        /// The packet last sent, kept while waitingForAck is true. waitingForAck is volatile, so
        /// Send and the ack handler can test it without taking packetWaitingForAckLocker.
        /// </summary>
        private ControlPacket packetWaitingForAck;
        private volatile bool waitingForAck;
        private readonly object sendLocker = new object();
        private int timeoutForSentPackets = 1000; // 1s
        private int sendRetryCount;
        private DateTime lastPacketSent;
        private uint bytesSent;
        private uint bytesReceived;
        private string hostname;
        private int port;

        private double deviceIsGoneMissingTimeout = InitialDeviceIsGoneMissingTimeout;
        private readonly Object deviceIsGoneMissingTimeoutAccessLocker = new Object();
        /// <summary>
        /// Per-packet sequence number; byte arithmetic wraps 255 to 0.
        /// </summary>
        private byte counter;

        public ControlChannelCommunicator()
        {
            /* initialize with default value */
            DeviceIsGoneMissingTimeout = InitialDeviceIsGoneMissingTimeout;

            // Subscribing in the base constructor means every connection, including the first,
            // gets a reader.
            this.tcpClients.CollectionChanged += TcpClientsOnCollectionChanged;
        }


        public ControlChannelCommunicator(int port) : this()
        {
            // Host mode listens on all IPv4 addresses from construction; waiting connections are
            // only taken once Init starts the accepter thread.
            this.tcpListener = new TcpListener(IPAddress.Any, port);
            this.tcpListener.Start();
        }

        public void Init()
        {
            this.bytesReceived = 0;
            this.bytesSent = 0;
            // The factory name records whether this instance was built as host or client.
            this.packetFactory = new PacketFactory("ControlChannelCommunicator " + (this.tcpListener != null ? "Host" : "Client"));
            this.packetFactory.PacketReceived += this.PacketFactory_PacketReceived;

            this.sendThreadEnabled = true;
            this.sendThreadRunning = true;
            ThreadStart threadStart = this.SendProc;
            this.sendThread = new Thread(threadStart);
            this.sendThread.IsBackground = true;
            this.sendThread.Name = "ValbeVanCommunication ControlChannel sender";
            this.sendThread.Priority = ThreadPriority.BelowNormal;
            this.sendThread.Start();

            // Only host mode has a listener, so only host mode needs an accepter thread.
            if (this.tcpListener != null)
            {
                this.tcpClientAccepterThreadEnabled = true;
                this.tcpClientAccepterThreadRunning = true;
                threadStart = this.TcpClientAccepterProc;
                this.tcpClientAccepterThread = new Thread(threadStart);
                this.tcpClientAccepterThread.IsBackground = true;
                this.tcpClientAccepterThread.Name = "ValbeVanCommunication ControlChannel tcpClientAccepter";
                this.tcpClientAccepterThread.Priority = ThreadPriority.BelowNormal;
                this.tcpClientAccepterThread.Start();
            }
        }

        /// <summary>
        /// Runs on whichever thread changes tcpClients. It starts a reader for each added client
        /// and aborts the reader of each removed one.
        /// </summary>
        private void TcpClientsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var o in e.NewItems)
                {
                    // ReadProc receives the client as its thread parameter.
                    var thread = new Thread(this.ReadProc);
                    thread.IsBackground = true;
                    thread.Name = "ValbeVanCommunication ControlChannelCommunicator reader";
                    thread.Priority = ThreadPriority.AboveNormal;
                    this.readThreadsDictionary.Add(o as TcpClient, thread);
                    thread.Start(o);
                    this.readThreads.Add(thread);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var o in e.OldItems)
                {
                    var client = o as TcpClient;
                    if (client != null && this.readThreadsDictionary.ContainsKey(client))
                    {
                        var thread = readThreadsDictionary[client];
                        this.readThreadsDictionary.Remove(client);
                        // The reader is aborted, not joined, and stays in readThreads until
                        // Dispose.
                        thread.Abort();
                    }
                }
            }
        }
        
        public void SetTimeout(int timeoutForSentPackets)
        {
            // In milliseconds; it is used by the next wait in SendProc.
            this.timeoutForSentPackets = timeoutForSentPackets;
        }

        public void Connect(String hostname, int port)
        {
            this.hostname = hostname;
            this.port = port;
            // The TcpClient constructor connects synchronously and throws if the host cannot be
            // reached; adding the client to tcpClients then starts its reader.
            this.tcpClient = new TcpClient(hostname, port);
            this.tcpClients.Add(this.tcpClient);
        }

        public void Disconnect()
        {
            // Afterwards tcpClient is null, so Send writes to whatever entries remain in
            // tcpClients instead.
            this.tcpClient.Client.Disconnect(true);
            this.tcpClient.Dispose();
            this.tcpClient = null;
        }

        /// <summary>
        /// Prefixes the packet with the 0xAF 0xFE sync bytes and writes it at once, bypassing the
        /// queue.
        /// </summary>
        private void SendPacket(ControlPacket packet)
        {
            var packetRawDataWithSync = new byte[packet.RawData.Length + 2];
            packetRawDataWithSync[0] = 0xAF;
            packetRawDataWithSync[1] = 0xFE;
            packet.RawData.CopyTo(packetRawDataWithSync, 2);

            this.Send(packetRawDataWithSync, packetRawDataWithSync.Length);
        }

        private void Send(byte[] data, int dataLength)
        {
            lock (this.sendLocker)
            {
                // Counted before the write, so failed writes are included.
                this.bytesSent += (uint) dataLength;
                if (this.tcpClient != null)
                {
                    try
                    {
                        this.tcpClient.GetStream().Write(data, 0, dataLength);
                    }
                    catch (Exception ex)
                    {
                        // Only a dropped connection is rebuilt. The old client is removed, which
                        // aborts its reader, and Connect opens a new one with the saved host and
                        // port; the failed data is not written again.
                        if (!this.tcpClient.Connected)
                        {
                            try
                            {
                                lock (this.tcpClientsLocker)
                                {
                                    this.tcpClients.Remove(this.tcpClient);
                                    this.Connect(this.hostname, this.port);
                                }
                            }
                            catch
                            {
                                //not reconnected
                            }
                        }
                    }
                }
                else
                {
                    // In host mode, every accepted client gets the same bytes.
                    bool restart = true;
                    while (restart)
                    {
                        restart = false;
                        lock (this.tcpClientsLocker)
                        {
                            foreach (var client in this.tcpClients)
                            {
                                try
                                {
                                    client.GetStream().Write(data, 0, dataLength);
                                }
                                catch (SocketException ex)
                                {
                                    // A SocketException leaves the client in the list; only other
                                    // exceptions remove it.
                                    Console.WriteLine(String.Format("SocketException: <{0}> ErrorCode: {1} ({2})",
                                        ex.Message, ex.ErrorCode, ex.SocketErrorCode.ToString()));
                                }
                                catch (Exception exception)
                                {
                                    // NetworkStream.Write reports socket failures as IOException,
                                    // which reaches this catch. Removing inside foreach
                                    // invalidates the enumerator, so the pass breaks and restarts
                                    // over the remaining clients.
                                    this.tcpClients.Remove(client);
                                    restart = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Numbers, checksums and queues a packet; the sender thread performs the write.
        /// </summary>
        public void Send(ControlPacket packet, bool setWriteCounter = true)
        {
            // Locking the queue keeps counter order and queue order the same when several threads
            // send at once.
            lock (this.packetsToSend)
            {
                // Packets of telegram type 0x5, or any packet when setWriteCounter is false, keep
                // the counter they carry. For example, the first counted packet gets 1, and the
                // one after 255 gets 0.
                if (!(packet.Header.TelegramType == 0x5) && setWriteCounter)
                {
                    packet.Header.Counter = ++this.counter;
                }
            
                var hasCrc16 = packet as QuanoTia.IHaveCheckSum;
                if (hasCrc16 != null)
                {
                    // Computed after the counter is set, over all raw bytes except the last two.
                    hasCrc16.CheckSum = QuanoTia.Crc.CalcCrc16(packet.RawData, packet.RawData.Length - 2);
                }
                this.packetsToSend.Enqueue(packet);
            }

            /* shortcut to ensure that packets are usually send at once with the first command and without waiting for the sender thread to get a break */
            if (!this.waitingForAck)
            {
                this.senderWait.Set();
            }
        }

        /// <summary>
        /// Sends one packet per pass in queue order. A packet needing no acknowledgement is
        /// released right after its write and the event is set, so the next packet follows at once.
        /// </summary>
        private void SendProc()
        {
            while (this.sendThreadRunning)
            {
                try
                {
                    if (this.sendThreadEnabled)
                    {
                        if (this.packetsToSend.Count == 0)
                            this.senderWait.WaitOne(this.timeoutForSentPackets);

                        if (this.waitingForAck)
                        {
                            // Sleeps only for the rest of the deadline. With a 1000 ms timeout and
                            // a send 300 ms ago, the wait is 700 ms, clamped to at least 1 ms; a
                            // matching acknowledgement sets senderWait and ends it early.
                            if ((DateTime.Now - this.lastPacketSent).TotalMilliseconds < this.timeoutForSentPackets)
                            {
                                int delay = this.timeoutForSentPackets -
                                            (int) (DateTime.Now - this.lastPacketSent).TotalMilliseconds;
                                if (delay < 1)
                                    delay = 1;
                                this.senderWait.WaitOne(delay);
                                if (this.waitingForAck)
                                {
                                    if ((DateTime.Now - this.lastPacketSent).TotalMilliseconds <
                                        this.timeoutForSentPackets)
                                    {
                                        // Woken early but still unacknowledged and within the
                                        // deadline, so the loop goes round again.
                                        continue;
                                    }
                                }
                            }
                        }

                        lock (this.packetWaitingForAckLocker)
                        {
                            // With a 1000 ms timeout, the packet goes out at about 0, 1, 2 and 3 s
                            // with counts 0 to 3. Near 4 s the count exceeds 2, so PacketTimedout
                            // fires and the next packet is dequeued.
                            if (!this.waitingForAck || (this.waitingForAck && this.sendRetryCount > 2))
                            {
                                if (this.packetWaitingForAck != null)
                                {
                                    this.OnPacketTimedout(this.packetWaitingForAck);
                                    this.sentPacketsNotAcked++;
                                    this.packetWaitingForAck = null;
                                    this.waitingForAck = false;
                                }

                                // A failed dequeue leaves packetWaitingForAck null, matching the
                                // cleared waitingForAck.
                                if (!this.packetsToSend.TryDequeue(out this.packetWaitingForAck))
                                    continue; //no other packet in the queue

                                this.sendRetryCount = 0;
                            }
                            else
                            {
                                this.sendRetryCount++;
                            }

                            // Set before the write, so an acknowledgement that arrives during
                            // SendPacket is not discarded by the early return in the ack handler.
                            this.waitingForAck = this.packetWaitingForAck is QuanoTia.INeedAcknowledge;
                            this.SendPacket(this.packetWaitingForAck);
                            this.lastPacketSent = DateTime.Now;
                            if (!this.waitingForAck)
                            {
                                this.packetWaitingForAck = null;
                                //send next packet immediately
                                this.senderWait.Set();
                            }
                        }
                    }
                }
                catch (SocketException socketException)
                {
                    //happens if host gets shut down normally or due to an error (like unplugging the network cable)
                    Console.WriteLine(socketException.Message);
                }
                catch (ThreadInterruptedException interruptedException)
                {

                }
                catch (ThreadAbortException)
                {
                    //shutting down
                }
            }
        }
        
        /// <summary>
        /// Reader for one connection, running on its own thread until a read fails or the
        /// connection is found closed.
        /// </summary>
        private void ReadProc(object parameter)
        {
            if (parameter == null)
                return;

            TcpClient client = parameter as TcpClient;
            if (client == null)
                return;
            
            // Sized to the socket's receive buffer; each read passes on only the bytes it filled.
            byte[] receiveBuffer = new byte[client.ReceiveBufferSize];
            while(true)
            {
                try
                {
                    try
                    {
                        int recv;
                        // A zero-length read is checked against the operating system's TCP
                        // connection table before the reader gives up.
                        if ((recv = client.GetStream().Read(receiveBuffer, 0, receiveBuffer.Length)) == 0)
                        {
                            /* code to test if the tcp/ip connection is still alive */
                            var connections =
                                IPGlobalProperties.GetIPGlobalProperties()
                                    .GetActiveTcpConnections()
                                    .Where(
                                        x =>
                                            x.LocalEndPoint.Equals(client.Client.LocalEndPoint) &&
                                            x.RemoteEndPoint.Equals(client.Client.RemoteEndPoint))
                                    .ToList();
                            if (connections != null && connections.Any())
                            {
                                var connection = connections.First();
                                var state = connection.State;
                                // Only these states end the reader; if the connection is missing
                                // from the table or in any other state, the loop sleeps 1 ms and
                                // reads again.
                                if (state == TcpState.CloseWait || state == TcpState.Closing || state == TcpState.Closed)
                                {
                                    //this connection is dead - exiting the thread
                                    throw new Exception("connection is inactive - exiting thread");
                                }
                            }

                            System.Threading.Thread.Sleep(1);

                            continue;
                        }
                        this.bytesReceived += (uint) recv;
                        // Take(recv) limits the push to the bytes from this read.
                        this.packetFactory.Push(receiveBuffer.Take(recv));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        lock (this.tcpClientsLocker)
                        {
                            // Removing the client fires TcpClientsOnCollectionChanged, which drops
                            // it from readThreadsDictionary and aborts this thread.
                            this.tcpClients.Remove(client);
                        }
                        break;
                    }
                }
                catch (ThreadInterruptedException interruptedException)
                {

                }
                catch (ThreadAbortException)
                {
                    //shutting down
                }
            }
        }

        /// <summary>
        /// In host mode, waits for connections and adds each one to tcpClients, which starts its
        /// reader.
        /// </summary>
        private void TcpClientAccepterProc()
        {
            while (this.tcpClientAccepterThreadRunning)
            {
                try
                {
                    if (this.tcpClientAccepterThreadEnabled)
                    {
                        // Blocks until a client connects; stopping the listener in Dispose makes
                        // this throw, and the last catch absorbs it.
                        var client = this.tcpListener.AcceptTcpClient();
                        lock (this.tcpClientsLocker)
                        {
                            this.tcpClients.Add(client);
                        }
                        Thread.Sleep(10);
                    }
                }
                catch (ThreadInterruptedException interruptedException)
                {
                }
                catch (ThreadAbortException)
                {
                    //shutting down
                }
                catch (Exception exception)
                {
                }
            }
        }
        
        /// <summary>
        /// Handles each decoded packet. A matching acknowledgement releases the sender, and a
        /// packet needing acknowledgement is answered at once. Every packet, acknowledgements
        /// included, is then raised through PacketReceived.
        /// </summary>
        private void PacketFactory_PacketReceived(object sender, ControlPacketEventArgs e)
        {
            var acknowledgePacket = e.Packet as AcknowledgePacket;
            if (acknowledgePacket != null)
            {
                // Acknowledgements that arrive while nothing is pending are not passed on to
                // PacketReceived.
                if (!this.waitingForAck)
                {
                    return;
                }

                lock (this.packetWaitingForAckLocker)
                {
                    if (this.packetWaitingForAck == null)
                    {
                        return;
                    }

                    // Matched by the telegram type and version the acknowledgement echoes, not by
                    // the counter.
                    if (acknowledgePacket.TelegramTypeOriginal == this.packetWaitingForAck.Header.TelegramType &&
                        acknowledgePacket.TelegramVersionOriginal == this.packetWaitingForAck.Header.Version)
                    {
                        this.packetWaitingForAck = null;
                        this.waitingForAck = false;
                        // Wakes SendProc so the next queued packet goes out without waiting for
                        // the timeout.
                        this.senderWait.Set();
                    }
                    else
                    {
                        // A mismatched acknowledgement is only logged; the pending packet keeps
                        // its deadline.
                        Console.WriteLine("Ack for packet " + acknowledgePacket.TelegramTypeOriginal.ToString() +
                                          " received, but waiting for " +
                                          this.packetWaitingForAck.Header.TelegramType.ToString());
                    }
                }
            }

            if (e.Packet is QuanoTia.INeedAcknowledge)
            {
                var ackPacket = new AcknowledgePacket(e.Packet);
                ackPacket.CheckSum = QuanoTia.Crc.CalcCrc16(ackPacket.RawData, ackPacket.RawData.Length - 2);
                // Written directly, outside the queue and without a new counter, so it does not
                // wait behind a pending acknowledged packet.
                this.SendPacket(ackPacket);
            }

            this.OnPacketReceived(e.Packet);
        }

        protected virtual void OnPacketReceived(ControlPacket packet)
        {
            EventHelpers<ControlPacketEventArgs>.SignalEventAsync(this.PacketReceived, this, new ControlPacketEventArgs(packet));
        }

        protected virtual void OnPacketTimedout(ControlPacket packet)
        {
            EventHelpers<ControlPacketEventArgs>.SignalEventAsync(this.PacketTimedout, this, new ControlPacketEventArgs(packet));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposing = false;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposing = true;

                // The client-mode connection is closed first; its reader is stopped in the loop
                // below.
                this.tcpClient?.Dispose();

                // Stopping the listener unblocks AcceptTcpClient.
                this.tcpListener?.Stop();

                if (this.tcpClientAccepterThread != null)
                {
                    this.tcpClientAccepterThreadEnabled = false;
                    this.tcpClientAccepterThreadRunning = false;
                    this.tcpClientAccepterThread.Interrupt();
                    // Each thread gets 100 ms to leave its loop after the interrupt before it is
                    // aborted.
                    this.tcpClientAccepterThread.Join(100);
                    if (this.tcpClientAccepterThread.IsAlive)
                        this.tcpClientAccepterThread.Abort();
                }
                
                lock (this.tcpClientsLocker)
                {
                    // Disposing every connection makes blocked reads fail, so their readers can
                    // exit.
                    foreach (var tcpClient in this.tcpClients)
                    {
                        tcpClient.Dispose();
                    }
                }

                // readThreads also lists readers of clients removed earlier; joining a finished
                // thread returns at once.
                foreach (var thread in this.readThreads)
                {
                    thread.Interrupt();
                    thread.Join(100);
                    if (thread.IsAlive)
                        thread.Abort();
                }

                this.sendThreadEnabled = false;
                this.sendThreadRunning = false;
                // Wakes a sender blocked in WaitOne so it sees the cleared running flag.
                this.senderWait.Set();
                this.sendThread.Interrupt();
                this.sendThread.Join(100);
                if (this.sendThread.IsAlive)
                    this.sendThread.Abort();

                // Disposed only after the sender has stopped, since SendProc waits on it.
                this.senderWait.Dispose();

                this.packetFactory.Dispose();
            }
        }
    }
}
