/*
 * Runs a DeviceNet bit-strobe I/O connection. On start, each node (0–63) enabled in the settings
 * is configured and allocated one at a time, and then a timer sends the bit-strobe command every
 * PackageRate milliseconds. Each cycle records which nodes must answer, and the CAN receive
 * handler matches responses to those nodes and ends the wait once all have replied; any node still
 * silent when the next tick arrives is reported as timed out. Results are queued per node and
 * delivered by a low-priority thread, so node handlers never run on the timer or receive threads.
 * Dispose shares a lock with the setup step, so the two never interleave.
 */
using System;
using System.Text;
using Can;
using Eds.DeviceNet;
using DeviceNetProtocol;
using DeviceNetProtocol.Communication;
using CanComm;
using CommBase;

namespace DeviceNetIOConnection
{
    internal class BitStrobeConnection : IConnection, IDisposable
    {
        /// <summary>
        /// One pending result for a node: either received response data or a timeout. It is created
        /// only through the two factory methods.
        /// </summary>
        private class NotifyNodeConnection
        {
            public enum NotifyType { Received, Timeout};
            public NotifyType Type;
            public NodeConnection Connection;
            public byte[] Data;

            private NotifyNodeConnection() { }

            static public NotifyNodeConnection CreateTimeout(NodeConnection connection)
            {
                NotifyNodeConnection noConn = new NotifyNodeConnection();
                noConn.Type = NotifyType.Timeout;
                noConn.Connection = connection;
                return noConn;
            }
            static public NotifyNodeConnection CreateReceived(NodeConnection connection, byte[] data)
            {
                NotifyNodeConnection noConn = new NotifyNodeConnection();
                noConn.Type = NotifyType.Received;
                noConn.Connection = connection;
                noConn.Data = data;
                return noConn;
            }
        }

        private const int ResponseTimeout = 1000;

        private CanComm.ActiveCanInterface canInterface;
        private IOConnectionSettings settings;
        private System.Timers.Timer bitStrobeTimer;

        /// <summary>
        /// Indexed by node address. A slot is filled only for nodes whose bit-strobe flag is set;
        /// other slots stay null.
        /// </summary>
        private NodeConnection[] nodeConnections = new NodeConnection[64];
        /// <summary>
        /// Copy of nodeConnections for the cycle in progress. A slot is cleared when that node
        /// answers, and the whole array becomes null once every node has answered or the cycle has
        /// timed out. Guarded by the notifyNodeConnections lock.
        /// </summary>
        private NodeConnection[] expResponses;

        System.Threading.Thread notificationThread;

        /// <summary>
        /// Used to stop and wait for expiration of any active timer.
        /// </summary>
        private int timeElapsedCount = 0;
        private object lockTimeElapsedCount = new object();
        /// <summary>
        /// Use to coordinate timeout and received data
        /// </summary>
        private object lockTimout = new object();
        /// <summary>
        /// Held by the timer handler for a whole cycle, so a second tick waits here until the
        /// previous cycle has ended.
        /// </summary>
        private object lockInProgress = new object();
        /// <summary>
        /// If timeouts pending
        /// </summary>
        private System.Threading.ManualResetEvent timeoutEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// No pending timeouts
        /// </summary>
        private System.Threading.ManualResetEvent noRespPending = new System.Threading.ManualResetEvent(true);

        /// <summary>
        /// One slot per node holding its latest undelivered result; a newer result overwrites one
        /// not yet picked up. The array also serves as the lock shared with expResponses.
        /// </summary>
        private NotifyNodeConnection[] notifyNodeConnections = new NotifyNodeConnection[64];
        /// <summary>
        /// Wakes the notification thread after one or more slots were filled.
        /// </summary>
        private System.Threading.AutoResetEvent sendNotifications = new System.Threading.AutoResetEvent(false);

        private bool disposed = false;

        /// <summary>
        /// Works from a clone of the settings. It creates a NodeConnection only for nodes whose
        /// bit-strobe flag is set and contacts no device yet.
        /// </summary>
        public BitStrobeConnection(CanComm.ActiveCanInterface canInterface, IOConnectionSettings settings)
        {
            this.canInterface = canInterface;
            this.settings = (IOConnectionSettings)settings.Clone();
            for (int i = 0; i < 64; i++)
            {
                if (!settings.GetBitStrobe(i))
                    continue;

                nodeConnections[i] = new NodeConnection(i, this, settings.GetBitStrobeNodeSettings(i));
            }
        }

        public NodeConnection GetNodeConnection(int node)
        {
            return nodeConnections[node];
        }

        public void Start()
        {
            // BeginInvoke runs StartCommunication on a thread-pool thread, so Start returns before
            // any node is configured; failures are reported only through Aborted.
            new PolledConnection.StartCommunicationDelegte(this.StartCommunication).BeginInvoke(null, null);
        }

        /// <summary>
        /// Configures nodes in ascending address order. The first failing node raises Aborted with
        /// its number and message and ends the method, so later nodes are never started and no
        /// timer runs.
        /// </summary>
        private void StartCommunication()
        {
            for (int i = 0; i < 64; i++)
            {
                if (nodeConnections[i] == null)
                    continue;

                try
                {
                    nodeConnections[i].Start();
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (DeviceNetProtocol.Communication.ErrorException ex)
                {
                    RaiseAborted(string.Format(RM.GetString("node"), i, ex.Message));
                    return;
                }
                catch (DeviceNetProtocol.Communication.TimeoutException)
                {
                    RaiseAborted(string.Format(RM.GetString("node"), i, RM.GetString("error.TimedOut")));
                    return;
                }
                catch (NodeConnectionException ex)
                {
                    // Uses the node number carried by the exception rather than the loop index.
                    RaiseAborted(string.Format(RM.GetString("node"), ex.Node, ex.Message));
                    return;
                }
                catch (Exception e)
                {
                    RaiseAborted(e.Message);
                    return;
                }
            }

            // Same lock as Dispose. If Dispose already ran, nothing is subscribed or started;
            // otherwise Dispose cannot begin until the timer and thread exist, so it will tear
            // them down.
            lock (lockTimeElapsedCount)
            {
                if (disposed)
                    return;
                canInterface.Active.PackageReceivedUnfiltered += new Can.Delegates.CanIncoming(Active_PackageReceivedUnfiltered);
                bitStrobeTimer = new System.Timers.Timer();
                // Each tick is one strobe cycle running on a pool thread; for example, an interval
                // of 100 ms gives ten cycles per second.
                bitStrobeTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimeElapsed);
                bitStrobeTimer.Interval = settings.PackageRate;
                bitStrobeTimer.Start();

                notificationThread = new System.Threading.Thread(new System.Threading.ThreadStart(NotificationThread));
                notificationThread.Name = "Bitstrobe UI-Update";
                notificationThread.Priority = System.Threading.ThreadPriority.Lowest;
                notificationThread.Start();
            }
        }

        public void SetOutputData(byte[] data)
        {
            //Data not allowed to be changed within a bitstrobe connection.
        }

        public event DataEventHandler OutputDataChanged;
        public event DataEventHandler ReceivedData;
        public event AbortEventHandler Aborted;
        
        private void RaiseAborted(string message)
        {
            if (this.Aborted != null)
                this.Aborted(this, new AbortEventArgs(message));
        }

        protected virtual void OnOutputDataChanged(DataEventArgs args)
        {
            if (this.OutputDataChanged != null)
                this.OutputDataChanged(this, args);
        }

        protected virtual void OnReceivedData(DataEventArgs args)
        {
            if (this.ReceivedData != null)
                this.ReceivedData(this, args);
        }

        #region "Notification Handling"
        /// <summary>
        /// Start timeout handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (disposed)
                return;
            // Lets at most two ticks run at once: one running its cycle and one queued behind it.
            // With a count of 0 or 1 a tick proceeds; at 2 it is dropped.
            lock (lockTimeElapsedCount)
            {
                if (disposed)
                    return;
                if (timeElapsedCount == 0 || timeElapsedCount == 1)
                    timeElapsedCount++;
                else
                    return;
            }

            // stop connections operating
            if (disposed)
                return;
            // Signalling timeoutEvent wakes the cycle blocked in WaitAny so it reports its missing
            // nodes. This tick resets the event only after taking lockInProgress, i.e. after that
            // cycle has seen the signal, and holding lockTimout keeps another tick from signalling
            // meanwhile.
            System.Threading.Monitor.Enter(lockTimout);
            timeoutEvent.Set();
            lock (lockInProgress)
            {
                timeoutEvent.Reset();
                System.Threading.Monitor.Exit(lockTimout);
                
            

            // handle timeout
            if (disposed)
                return;
            // Every enabled node is expected to answer this strobe.
            expResponses = (NodeConnection[])nodeConnections.Clone();
            try
            {   // send request
                // COB ID 0x400 | (ToolNode << 3) is a group 2 identifier with the tool's address
                // in bits 8..3 and message ID 0, the bit-strobe command; for example, ToolNode 5
                // gives 0x428. The payload is the strobe bits from the settings.
                canInterface.Active.Send(new CanOutgoing(RM.GetString("bitstrobe"),
                        0x400 | (settings.ToolNode << 3), settings.GetBitStrobeData()));
                // Cleared so the wait below ends only when the receive handler sees every answer
                // or the next tick signals timeoutEvent.
                noRespPending.Reset();

                // Index 0 means the next tick came first, so the timer interval acts as the
                // response deadline; index 1 means all nodes answered.
                int signaled = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { timeoutEvent, noRespPending });
                if (signaled == System.Threading.WaitHandle.WaitTimeout || signaled == 0)
                {
                    //real timeout time to handle it
                    bool notify = false;
                    lock (notifyNodeConnections)
                    {
                        // Null here means the receive handler finished the cycle just before this
                        // lock was taken, so nothing timed out.
                        if (expResponses == null)
                            return;

                        for (int i = 0; i < 64; i++)
                            if (expResponses[i] != null)
                            {
                                notifyNodeConnections[i] = NotifyNodeConnection.CreateTimeout(expResponses[i]);
                                notify = true;
                            }
                        expResponses = null;
                    }
                    if (notify) sendNotifications.Set();
                }
            }
            finally
            {
                // Frees this tick's slot so a later tick may run or queue.
                lock (lockTimeElapsedCount)
                {
                    timeElapsedCount--;
                }
                }

            }
        }
        /// <summary>
        /// Handle response from devices and check for completion
        /// </summary>
        /// <param name="incoming"></param>
        private void Active_PackageReceivedUnfiltered(Can.ICanIncoming[] incoming)
        {
            // The lock keeps response matching consistent with the timer handler's timeout sweep.
            lock (notifyNodeConnections)
            {
                // Frames arriving outside a cycle are ignored.
                if (expResponses == null)
                    return;
                bool notify = false;
                foreach (ICanIncoming package in incoming)
                {
                    // Keeps COB ID bits 10..6 and accepts frames equal to 0x380, group 1 message
                    // ID 14, the slave bit-strobe response; the low six bits give the answering
                    // node. For example, 0x3A5 gives node 37.
                    if ((package.COBID & 0x7C0) == 0x380)
                    {
                        int node = package.COBID & 0x3F;
                        // Nodes that are not enabled, or that already answered this cycle, are
                        // skipped, so duplicate responses are dropped.
                        if (expResponses[node] == null)
                        {
                            continue;
                        }
                        notifyNodeConnections[node] = NotifyNodeConnection.CreateReceived(expResponses[node], package.Data);
                        expResponses[node] = null;
                        notify = true;
                    }
                }

                if (notify) sendNotifications.Set();

                //check if completed
                for (int i = 0; i < 64; i++)
                    if (expResponses[i] != null)
                        return;
                // Reached only when no node is still awaited: later frames are ignored and the Set
                // below releases the waiting tick.
                expResponses = null;
            }
            noRespPending.Set();
        }

        private void NotificationThread()
        {
            try
            {
                // Scans the slots in a circle, resuming where the last scan stopped, and runs
                // until a full round past the last filled slot, so results added during the scan
                // are still picked up. Handlers run outside the lock.
                int i = 0;
                while (true)
                {
                    sendNotifications.WaitOne();
                    NotifyNodeConnection noConn = null;
                    // Example: starting at i = 10 with only slot 12 filled, the scan delivers 12,
                    // then wraps through 13..63 and 0..11 and stops at 12.
                    int lastIndex = i;
                    do
                    {
                        noConn = null;
                        lock (notifyNodeConnections)
                        {
                            if (notifyNodeConnections[i] != null)
                            {
                                lastIndex = i;
                                noConn = notifyNodeConnections[i];
                                notifyNodeConnections[i] = null;
                            }
                        }
                        if (noConn != null)
                        {
                            if (noConn.Type == NotifyNodeConnection.NotifyType.Received)
                                noConn.Connection.RaiseReceivedData(noConn.Data);
                            else if (noConn.Type == NotifyNodeConnection.NotifyType.Timeout)
                                noConn.Connection.RaiseTimeout();
                        }
                        i = ++i % 64;
                    } while (i != lastIndex);
                }
            }
            catch (System.Threading.ThreadAbortException) { }
        }
        #endregion

        /// <summary>
        /// Sets disposed before releasing anything, so timer ticks and setup that check the flag
        /// stop early.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #region "IDisposable Members"
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            lock (lockTimeElapsedCount)
            {
                // Setting timeoutEvent first wakes a cycle blocked in WaitAny before the handles
                // are closed.
                timeoutEvent.Set();
                timeoutEvent.Close();
                sendNotifications.Close();
                noRespPending.Close();
                canInterface.Active.PackageReceivedUnfiltered -= new Can.Delegates.CanIncoming(Active_PackageReceivedUnfiltered);
                // The thread catches the resulting ThreadAbortException and ends.
                if (notificationThread != null)
                    notificationThread.Abort();
                if (bitStrobeTimer != null)
                    bitStrobeTimer.Dispose();

                foreach (NodeConnection connection in nodeConnections)
                    if (connection != null)
                        connection.Dispose();
            }
        }
        #endregion

        #region "Nested type NodeConnection"
        /// <summary>
        /// Per-node side of the connection: it holds one device's bit-strobe allocation and
        /// re-raises that node's responses and timeouts to its own subscribers when called from the
        /// notification thread.
        /// </summary>
        public class NodeConnection : IDisposable
        {
            public class MessageEventArgs : EventArgs
            {
                private string message;

                public string Message
                {
                    get { return this.message; }
                }

                public MessageEventArgs(string message)
                {
                    this.message = message;
                }
            }

            public delegate void MessageEventHandler(object sender, MessageEventArgs args);
            public event DataEventHandler ReceivedData;
            public event MessageEventHandler MessageEvent;

            /// <summary>
            /// Reports a missed response as a message event carrying the localized timeout text
            /// rather than as data.
            /// </summary>
            public void RaiseTimeout()
            {
                if (this.MessageEvent != null)
                    this.MessageEvent(this, new MessageEventArgs(RM.GetString("timeout")));
            }
            public void RaiseReceivedData(byte[] data)
            {
                if (this.ReceivedData != null)
                    this.ReceivedData(this, new DataEventArgs(data));
            }

            private BitStrobeConnection connection;
            private IOConnectionSettings.BitStrobeNodeSettings nodeSettings;
            private int node;

            /// <summary>
            /// Bit-strobed connection allocated in Start and held until Dispose.
            /// </summary>
            private AllocateMscs bitStrobeMscs;

            private bool disposed = false;

            public NodeConnection(int node, BitStrobeConnection connection, IOConnectionSettings.BitStrobeNodeSettings nodeSettings)
            {
                this.node = node;
                this.connection = connection;
                this.nodeSettings = nodeSettings;
            }

            /// <summary>
            /// A temporary explicit-message connection, closed at the end of the using block,
            /// configures the device, while the bit-strobed connection allocated alongside it stays
            /// open.
            /// </summary>
            public void Start()
            {
                Config conPath = new Config(connection.canInterface, (byte)connection.settings.ToolNode, (byte)node);

                using (AllocateMscs mscs = new AllocateMscs(conPath, AllocateMscs.AllocationChoice.ExplicitMessage))
                {
                    bitStrobeMscs = new AllocateMscs(new Config(connection.canInterface, (byte)connection.settings.ToolNode, (byte)node),
                        AllocateMscs.AllocationChoice.BitStrobed);
                    try
                    {
                        // Attribute 14 of Connection object class 5, instance 3, is the produced
                        // connection path. It is written only when a custom path is configured,
                        // then read back to verify that the device accepted it.
                        if (!this.nodeSettings.DefaultProdConnPath)
                            new SetAttributeSingle(conPath, 5, 3, 14, (byte[])nodeSettings.ProdConnPath);
                        EPath producedPath = new EPath(new GetAttributeSingle(conPath, 5, 3, 14).Data);
                        if (!nodeSettings.DefaultProdConnPath && nodeSettings.ProdConnPath != producedPath)
                            throw new NodeConnectionException(node, RM.GetString("error.setProducedPathFailed"));

                        // Attribute 9 is the expected packet rate. The device replies with the
                        // value it applied, which must parse as a ushort and be above zero.
                        byte[] ret = new SetAttributeSingle(conPath, 5, 3, 9, ByteConverter.ToByteArray((ushort)connection.settings.PackageRate)).Data;
                        int packageRate = -1;
                        try { packageRate = ByteConverter.ToUShort(ret); }
                        catch { throw new NodeConnectionException(node, RM.GetString("error.setExpectedPacketRateFailed")); }

                        if (packageRate <= 0)
                            throw new NodeConnectionException(node, RM.GetString("error.setExpectedPacketRateFailed"));
                    }
                    catch
                    {
                        // Any failure releases the bit-strobe allocation before rethrowing, so a
                        // failed node holds no connection.
                        bitStrobeMscs.Dispose();
                        throw;
                    }
                }
            }

            /// <summary>
            /// Calls after the first do nothing.
            /// </summary>
            public void Dispose()
            {
                if (this.disposed)
                    return;
                this.disposed = true;
                System.GC.SuppressFinalize(this);

                if (this.bitStrobeMscs != null)
                    this.bitStrobeMscs.Dispose();
            }
        }

        #endregion

        #region "Nested type NodeConnectionException"
        /// <summary>
        /// Carries the failing node number so StartCommunication can name it in the abort message.
        /// </summary>
        class NodeConnectionException : ApplicationException
        {
            public int Node;
            public NodeConnectionException(int node, string message)
                : base(message)
            {
                this.Node = node;
            }
        }
        #endregion
    }
}
