/*
 * Exchanges framed packets over one UDP socket, using a background reader thread and a background
 * sender thread that Init starts. Outgoing packets go into one of two queues. Plain packets are
 * batched several to a datagram. Packets marked INeedAcknowledge go out one at a time and are
 * resent until a matching AcknowledgePacket arrives or the retries run out. The reader feeds each
 * datagram into a PacketFactory, whose callback releases the pending send, answers incoming
 * packets that need an acknowledgement and raises PacketReceived. Datagrams go to the host set by
 * Connect, or otherwise to the peer most recently heard from; call Init before anything is sent or
 * received.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuanoTia;
using SelveRel.Tools.EventHandling;

namespace ValbeVanCommunication
{
    public class Communicator : IDisposable
    {
        /// <summary>
        /// Raised for decoded packets after acknowledgement handling, CanDataPacket instances
        /// included; an AcknowledgePacket that arrives while nothing is pending returns early and
        /// is not raised.
        /// </summary>
        public event EventHandler<ValbeVanPacketEventArgs> PacketReceived;

        /// <summary>
        /// Raised when a packet needing acknowledgement has been sent four times without a matching
        /// AcknowledgePacket.
        /// </summary>
        public event EventHandler<ValbeVanPacketEventArgs> PacketTimedout;

        public bool IsDisposing { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// "amount to be sent out" - counts on a send base even if some errors happen
        /// </summary>
        public int BytesSent { get; private set; }
        /// <summary>
        /// "amount to be received" - counts on a receive base even if some errors happen
        /// </summary>
        public int BytesReceived { get; private set; }

        /// <summary>
        /// Upper bound on one outgoing datagram. Each packet takes its raw length plus two sync
        /// bytes, so four 100-byte packets (4 × 102 = 408) fit, while a fifth (510) waits for the
        /// next frame. This value also sizes the buffer that acknowledged packets are copied into.
        /// </summary>
        private const int MaxBytesToSendInOneFrame = 500;
        
        private readonly UdpClient udpClient;
        private Thread readThread;
        private volatile bool readThreadRunning;
        private volatile bool readThreadEnabled;

        /// <summary>
        /// Reply targets when no host is set. ReadProc replaces the list with the newest unknown
        /// sender, so it holds at most one entry. Guarded by sendLocker.
        /// </summary>
        private readonly List<IPEndPoint> lastClients = new List<IPEndPoint>();
        /// <summary>
        /// In milliseconds, this is both the longest idle wait of the sender thread and the time an
        /// acknowledgement may take before a resend.
        /// </summary>
        private int timeoutForSentPackets = 1000; // 1s

        private ConcurrentQueue<ValbeVanPacket> packetsToSend = new ConcurrentQueue<ValbeVanPacket>();
        private ConcurrentQueue<ValbeVanPacket> packetsWithAckToSend = new ConcurrentQueue<ValbeVanPacket>();
        /// <summary>
        /// Wakes SendProc early; it is created signalled, so the first pass does not wait.
        /// </summary>
        private readonly AutoResetEvent senderWait = new AutoResetEvent(true);

        private Thread sendThread;
        private bool sendThreadRunning;
        private bool sendThreadEnabled;
        private PacketFactory packetFactory;
        private int receivePort;
        private string hostToSentTo;
        private int portToSentTo;
        private readonly object packetWaitingForAckLocker = new object();
        private int sentPacketsNotAcked;
        private DateTime lastPacketSent;
        /// <summary>
        /// The one acknowledged packet in flight; while it is set, further such packets stay in
        /// packetsWithAckToSend. A matching acknowledgement or the timeout path in SendProc clears
        /// it, both under packetWaitingForAckLocker.
        /// </summary>
        private ValbeVanPacket packetWaitingForAck;
        /// <summary>
        /// Serialises socket sends from the sender thread, acknowledgement replies and Connect, and
        /// guards lastClients against ReadProc.
        /// </summary>
        private readonly object sendLocker = new object();
        /// <summary>
        /// Resends of packetWaitingForAck so far; reset to 0 with each first transmission.
        /// </summary>
        private int sendRetryCount;

        public Communicator(int port)
        {
            this.receivePort = port;
            // Binds the IPv4 receive socket at construction, so the port is taken even before Init
            // runs.
            this.udpClient = new UdpClient(port, AddressFamily.InterNetwork);
        }

        public void Init()
        {
            // The factory and its handler must exist before the read thread starts, because
            // ReadProc pushes every datagram into the factory.
            this.packetFactory = new PacketFactory("Communicator");
            this.packetFactory.PacketReceived += this.PacketFactory_PacketReceived;
            this.readThreadEnabled = true;
            this.readThreadRunning = true;
            ThreadStart threadStart = this.ReadProc;
            this.readThread = new Thread(threadStart);
            this.readThread.IsBackground = true;
            this.readThread.Name = "ValbeVanCommunication ReadThread";
            this.readThread.Priority = ThreadPriority.AboveNormal;
            this.readThread.Start();

            this.sendThreadEnabled = true;
            this.sendThreadRunning = true;
            threadStart = this.SendProc;
            this.sendThread = new Thread(threadStart);
            this.sendThread.IsBackground = true;
            this.sendThread.Name = "ValbeVanCommunication SendThread";
            this.sendThread.Priority = ThreadPriority.AboveNormal;
            this.sendThread.Start();
        }
        
        /// <summary>
        /// In milliseconds; it takes effect at the next wait or deadline check in SendProc.
        /// </summary>
        public void SetTimeout(int timeoutForSentPackets)
        {
            this.timeoutForSentPackets = timeoutForSentPackets;
        }

        public void Connect(String hostname, int port)
        {
            // Once a host is set, every datagram goes to it instead of to lastClients.
            this.hostToSentTo = hostname;
            this.portToSentTo = port;
            //send empty packet to trigger everything (renew subscription)
            this.Send(new byte[1], 1);
        }

        public void Disconnect()
        {
            // An empty host makes later datagrams go back to the peer recorded by ReadProc.
            this.hostToSentTo = String.Empty;
            this.portToSentTo = 0;
        }

        /// <summary>
        /// Raw datagram send used by both threads and by acknowledgement replies; data must already
        /// carry the sync bytes. Exceptions are caught here, so a failed send does not end the
        /// calling thread.
        /// </summary>
        private void Send(byte[] data, int dataLength)
        {
            lock (this.sendLocker)
            {
                if (!String.IsNullOrEmpty(this.hostToSentTo))
                {
                    try
                    {
                        int sent = this.udpClient.Send(data, dataLength, this.hostToSentTo, this.portToSentTo);
                        this.BytesSent += sent;
                    }
                    catch (Exception exception)
                    {
                    }
                }
                else
                {
                    bool restart = true;
                    // Removing a failing peer inside foreach would invalidate the enumerator, so
                    // the loop breaks and starts again over the shortened list until a pass ends
                    // without error.
                    while (restart)
                    {
                        restart = false;
                        foreach (var client in this.lastClients)
                        {
                            try
                            {
                                int retValue = this.udpClient.Send(data, dataLength, client);
                            }
                            catch (Exception ex)
                            {
                                this.lastClients.Remove(client);
                                restart = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only checksums and queues the packet; the sender thread performs the write.
        /// </summary>
        public void Send(ValbeVanPacket packet)
        {
            var hasCrc16 = packet as IHaveCheckSum;
            if (hasCrc16 != null)
            {
                // The checksum is computed over all raw bytes except the last two.
                hasCrc16.CheckSum = Crc.CalcCrc16(packet.RawData, packet.RawData.Length - 2);
            }

            if (packet is INeedAcknowledge)
            {
                this.packetsWithAckToSend.Enqueue(packet);
                // While an acknowledged packet is in flight, waking the sender gains nothing; the
                // new packet is taken after the acknowledgement arrives or the final timeout.
                if (this.packetWaitingForAck == null)
                {
                    this.senderWait.Set();
                }
            }
            else
            {
                this.packetsToSend.Enqueue(packet);
                this.senderWait.Set();
            }
        }

        private void SendProc()
        {
            // One buffer, filled only by this thread, reused for every frame.
            byte[] data = new byte[MaxBytesToSendInOneFrame];
            int used = 0;

            while (this.sendThreadRunning)
            {
                try
                {
                    if (this.sendThreadEnabled)
                    {
                        // Waits at most timeoutForSentPackets, or less if Send, a matching
                        // acknowledgement or Dispose signals senderWait.
                        if (this.packetsToSend.Count == 0)
                            this.senderWait.WaitOne(this.timeoutForSentPackets);

                        /* get all packets [that fit] in the [regular] sendQueue */
                        used = 0;
                        while (this.packetsToSend.Count > 0)
                        {
                            // Peeks without removing, so a packet too big for the rest of the
                            // frame stays first in the queue for the next pass.
                            ValbeVanPacket nextPacket = this.packetsToSend.ElementAt(0);

                            /* add packet only if there is enough space for it */
                            if (used + nextPacket.RawData.Length + 2 > MaxBytesToSendInOneFrame)
                                break;

                            if (!this.packetsToSend.TryDequeue(out nextPacket))
                            {
                                Console.WriteLine("Error while dequeuing packet!");
                                break;
                            }
                            // Each packet in the frame is preceded by the two sync bytes 0xAF
                            // 0xFE.
                            data[used++] = 0xAF;
                            data[used++] = 0xFE;
                            nextPacket.RawData.CopyTo(data, used);
                            used += nextPacket.RawData.Length;
                        }

                        if (used > 0)
                        {
                            this.Send(data, used);
                        }

                        /* take care of sending packets that require acknowledgments */
                        if (this.packetWaitingForAck != null)
                        {
                            // The deadline counts from the last send of the acknowledged packet
                            // only.
                            if ((DateTime.Now - this.lastPacketSent).TotalMilliseconds < this.timeoutForSentPackets)
                            {
                                // Still within the deadline, so the acknowledged path is skipped
                                // and the loop goes back to waiting.
                                continue;
                            }
                        }

                        lock (this.packetWaitingForAckLocker)
                        {
                            // Entered when nothing is in flight or the pending packet has been
                            // resent three times. With a 1000 ms timeout, the first send at 0 has
                            // count 0, and resends near 1, 2 and 3 s raise the count to 1, 2 and
                            // 3. Near 4 s the count exceeds 2, so PacketTimedout fires and the
                            // next queued packet is taken.
                            if (this.packetWaitingForAck == null ||
                                (this.packetWaitingForAck != null && this.sendRetryCount > 2))
                            {
                                if (this.packetWaitingForAck != null)
                                {
                                    this.OnPacketTimedout(this.packetWaitingForAck);
                                    this.sentPacketsNotAcked++;
                                    this.packetWaitingForAck = null;
                                }

                                if (this.packetsWithAckToSend.Count == 0)
                                    continue; //no other packet in the queue

                                // TryDequeue writes straight into packetWaitingForAck, leaving it
                                // null if nothing was dequeued.
                                if (!this.packetsWithAckToSend.TryDequeue(out this.packetWaitingForAck))
                                    continue; //no other packet in the queue

                                this.sendRetryCount = 0;
                            }
                            else
                            {
                                this.sendRetryCount++;
                            }

                            // An acknowledged packet travels alone in its own datagram, reusing
                            // the buffer after the batched send above.
                            data[0] = 0xAF;
                            data[1] = 0xFE;
                            this.packetWaitingForAck.RawData.CopyTo(data, 2);
                            this.Send(data, this.packetWaitingForAck.RawData.Length + 2);
                            // Starts the deadline checked at the top of the next pass.
                            this.lastPacketSent = DateTime.Now;
                            if (!(this.packetWaitingForAck is INeedAcknowledge))
                            {
                                this.packetWaitingForAck = null;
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
        
        private void ReadProc()
        {
            while (this.readThreadRunning)
            {
                try
                {
                    if (this.readThreadEnabled)
                    {
                        IPEndPoint client = null;
                        // Blocks until a datagram arrives; closing udpClient in Dispose makes this
                        // throw a SocketException.
                        var receiveBuffer = this.udpClient.Receive(ref client);

                        // sendLocker keeps Send from enumerating lastClients while the list is
                        // being replaced.
                        lock (this.sendLocker)
                        {
                            var knownClient =
                                this.lastClients.Any(
                                    c => c.Address.Equals(client.Address) && c.Port == client.Port);
                            // A datagram from a new address or port makes that sender the only
                            // reply target.
                            if (!knownClient)
                            {
                                this.lastClients.Clear();
                                this.lastClients.Add(client);
                            }
                        }

                        this.packetFactory.Push(receiveBuffer);
                        // Counts the whole datagram after the factory has taken it.
                        this.BytesReceived += receiveBuffer.Length;
                    }
                }
                catch (SocketException socketException)
                {
                    //happens if host gets shut down normally or due to an error (like unplugging the network cable)
                    if (this.IsDisposing || this.IsDisposed)
                        break;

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
        /// Runs for each decoded packet. CanDataPacket instances skip both acknowledgement steps
        /// and go straight to PacketReceived.
        /// </summary>
        private void PacketFactory_PacketReceived(object sender, ValbeVanPacketEventArgs e)
        {
            if (!(e.Packet is CanDataPacket))
            {
                var acknowledgePacket = e.Packet as AcknowledgePacket;
                if (acknowledgePacket != null)
                {
                    lock (this.packetWaitingForAckLocker)
                    {
                        if (this.packetWaitingForAck == null)
                            return;
                        // An acknowledgement matches by the telegram type and version it echoes;
                        // any other acknowledgement leaves the pending packet to be resent or to
                        // time out.
                        if (acknowledgePacket.TelegramTypeOriginal == this.packetWaitingForAck.Header.TelegramType &&
                            acknowledgePacket.TelegramVersionOriginal == this.packetWaitingForAck.Header.Version)
                        {
                            this.packetWaitingForAck = null;
                            //send next packet immediately
                            this.senderWait.Set();
                        }
                    }
                }

                if (e.Packet is INeedAcknowledge)
                {
                    //Acknowledge
                    var ackPacket = new AcknowledgePacket(e.Packet);
                    // The checksum covers all raw bytes except the last two, as in Send.
                    ackPacket.CheckSum = Crc.CalcCrc16(ackPacket.RawData, ackPacket.RawData.Length - 2);
                    byte[] data = new byte[ackPacket.RawData.Length + 2];
                    data[0] = 0xAF;
                    data[1] = 0xFE;
                    ackPacket.RawData.CopyTo(data, 2);
                    // Written through the socket directly, bypassing both queues, so the reply
                    // does not wait behind queued packets.
                    this.Send(data, data.Length);
                }
            }
            this.OnPacketReceived(e.Packet);
        }

        protected virtual void OnPacketReceived(ValbeVanPacket packet)
        {
            EventHelpers<ValbeVanPacketEventArgs>.SignalEventAsync(this.PacketReceived, this, new ValbeVanPacketEventArgs(packet));
        }

        protected virtual void OnPacketTimedout(ValbeVanPacket packet)
        {
            EventHelpers<ValbeVanPacketEventArgs>.SignalEventAsync(this.PacketTimedout, this, new ValbeVanPacketEventArgs(packet));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Set first, so ReadProc treats the SocketException caused by closing the socket as
            // shutdown.
            this.IsDisposing = true;
            if (disposing)
            {
                // Closing the socket unblocks Receive in ReadProc.
                this.udpClient?.Close();

                this.Disconnect();

                this.readThreadEnabled = false;
                this.readThreadRunning = false;
                // Each thread gets 100 ms to leave its loop after the interrupt before it is
                // aborted.
                this.readThread.Interrupt();
                this.readThread.Join(100);
                if (this.readThread.IsAlive)
                    this.readThread.Abort();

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
            this.IsDisposing = false;
            this.IsDisposed = true;
        }
    }
}
