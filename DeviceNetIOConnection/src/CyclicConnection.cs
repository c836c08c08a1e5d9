/*
 * Sets up one cyclic or change-of-state I/O connection to the target node on a background thread
 * and forwards each produced message through ReceivedData. StartCommunication opens a temporary
 * explicit-message connection, allocates the I/O connection, sets and checks the produced path
 * when asked, reads the produced connection ID and size to build a receive filter, then writes the
 * expected packet rate. When acknowledgement is on, each filtered message is acknowledged before
 * its data is passed on. Setup errors, failed acknowledgements and filter aborts all surface
 * through Aborted, and the instance lock keeps Dispose and filter creation apart.
 */
using System;
using System.Text;
using Eds.DeviceNet;
using DeviceNetProtocol;
using DeviceNetProtocol.Communication;
using Can;
using CanComm;
using CommBase;

namespace DeviceNetIOConnection
{
        /// <summary>
        /// A single cyclic or change-of-state connection to settings.TargetNode; received data is
        /// passed on through ReceivedData.
        /// </summary>
        internal class CyclicConnection : IConnection, IDisposable
        {
            private CanComm.ActiveCanInterface canInterface;
            private IOConnectionSettings settings;

            private AllocateMscs cyclicMscs;
            private RxIOMessageFilter rxIOMessageFilter;

            private ushort producedConnID;
            private ushort producedConnSize;

            private bool disposed = false;

            public CyclicConnection(CanComm.ActiveCanInterface canInterface, IOConnectionSettings settings)
            {
                this.canInterface = canInterface;
                // Cloned so later edits to the caller's settings do not change a connection
                // already being set up.
                this.settings = (IOConnectionSettings)settings.Clone();
            }

            private void StartCommunication()
            {
                try
                {
                    Config conPath = new Config(canInterface, (byte)settings.ToolNode, (byte)settings.TargetNode);

                    // The explicit-message connection is released when this block ends, including
                    // on the early returns below, while cyclicMscs stays allocated until Dispose.
                    using (AllocateMscs mscs = new AllocateMscs(conPath, AllocateMscs.AllocationChoice.ExplicitMessage))
                    {
                        //setup connection
                        //need to do explicit setup via DeviceNet
                        AllocateMscs.AllocationChoice type;
                        // Any connection type other than ChangeOfState is allocated as CyclicIo.
                        if (settings.Type == IOConnectionSettings.ConnectionType.ChangeOfState)
                            type = AllocateMscs.AllocationChoice.ChangeOfState;
                        else
                            type = AllocateMscs.AllocationChoice.CyclicIo;

                        // NoAck is added only when acknowledgement is turned off in the settings.
                        cyclicMscs = new AllocateMscs(conPath, type |
                            (settings.Acknowledged ? 0 : AllocateMscs.AllocationChoice.NoAck));

                        if (!settings.DefaultProdConnPath)
                        {
                            // Class 5 instance 4 is the DeviceNet Connection object's
                            // change-of-state/cyclic instance; attribute 14 is its produced
                            // connection path, and attributes 4, 7 and 9 below are produced
                            // connection ID, produced connection size and expected packet rate.
                            new SetAttributeSingle(conPath, 5, 4, 14, (byte[])settings.ProdConnPath);
                            // Read back to confirm the device accepted the path; on a mismatch the
                            // connection is aborted before any filter is created.
                            if (settings.ProdConnPath != new EPath(new GetAttributeSingle(conPath, 5, 4, 14).Data))
                            {
                                RaiseAborted(RM.GetString("error.setProducedPathFailed"));
                                return;
                            }
                        }
                        // The produced connection ID and size decide which incoming messages the
                        // filter takes for this connection.
                        producedConnID = ByteConverter.ToUShort(new GetAttributeSingle(conPath, 5, 4, 4).Data);
                        producedConnSize = ByteConverter.ToUShort(new GetAttributeSingle(conPath, 5, 4, 7).Data);
                        // Shares the instance lock with Dispose, so the disposed check and the
                        // filter creation cannot interleave with disposal.
                        lock (this)
                        {
                            if (disposed)
                            {
                                // Dispose has already begun, so the allocation is released here
                                // and no filter is attached.
                                cyclicMscs.Dispose();
                                return;
                            }
                            rxIOMessageFilter = new RxIOMessageFilter(conPath, RM.GetString("cyclic"), producedConnID, producedConnSize);
                            rxIOMessageFilter.Received += new RxIOMessageFilter.RxIOMessageReceivedDelegate(rxIOMessageFilter_Received);
                            rxIOMessageFilter.Aborted += new AbortEventHandler(rxIOMessageFilter_Aborted);
                        }


                        // Written last, once the filter is attached, so that the first produced
                        // message is not lost.
                        byte[] ret = new SetAttributeSingle(conPath, 5, 4, 9, ByteConverter.ToByteArray((ushort)settings.PackageRate)).Data;

                        // nothing to do while waiting for messages
                    }
                }
                catch (ErrorException ex)
                {
                    // Device-reported errors are passed on with their own message, without a node
                    // prefix.
                    RaiseAborted(ex.Message);
                }
                catch (DeviceNetProtocol.Communication.TimeoutException)
                {
                    RaiseAborted(RM.GetString("error.TimedOut"));
                }
                catch (Exception e)
                {
                    RaiseAborted(e.Message);
                }
            }

            void rxIOMessageFilter_Received(RxIOMessage rxIOMessage)
            {
                // With acknowledgement on, a message's data is passed on only if its acknowledge
                // was sent.
                if (settings.Acknowledged)
                {
                    // Master's acknowledge identifier, 0x402 | (target node << 3); for example
                    // node 10 gives 0x452. The data is sent on only after the acknowledge goes out.
                    if (!canInterface.Active.Send(new CanOutgoing(RM.GetString("cyclicAck"),
                        0x402 | (settings.TargetNode << 3), new byte[0])))
                    {
                        // The data of this message is dropped; it is not raised through
                        // ReceivedData.
                        RaiseAborted(RM.GetString("error.sendingAckFailed"));
                        return;
                    }
                }

                RaiseReceivedData(rxIOMessage.GetData());

            }
            void rxIOMessageFilter_Aborted(object sender, AbortEventArgs args)
            {
                RaiseAborted(args.Message);
            }

            /// <summary>
            /// Returns at once; setup runs on a thread-pool thread, and its exceptions are caught
            /// inside StartCommunication and turned into Aborted events.
            /// </summary>
            public void Start()
            {
                new PolledConnection.StartCommunicationDelegte(this.StartCommunication).BeginInvoke(null, null);
            }

            /// <summary>
            /// Output data is ignored; OutputDataChanged is never raised from this method.
            /// </summary>
            public void SetOutputData(byte[] data)
            {
                //Data not allowed to be changed within a cyclic connection
            }

            public event DataEventHandler OutputDataChanged;
            public event DataEventHandler ReceivedData;
            public event AbortEventHandler Aborted;

            private void RaiseAborted(string message)
            {
                if (this.Aborted != null)
                    this.Aborted(this, new AbortEventArgs(message));
            }
            private void RaiseReceivedData(byte[] data)
            {
                if (this.ReceivedData != null)
                    this.ReceivedData(this, new DataEventArgs(data));
            }

            protected virtual void OnOutputDataChanged(DataEventArgs args)
            {
                if (this.OutputDataChanged != null)
                    this.OutputDataChanged(this, args);
            }

            #region IDisposable Members

            public void Dispose()
            {
                // The flag is set under the same lock StartCommunication checks before creating
                // the filter, so a later setup step sees it and backs out.
                lock (this)
                {
                    if (this.disposed)
                        return;
                    this.disposed = true;
                }
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }

            /// <summary>
            /// With disposing false nothing is released; Dispose() always passes true.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The filter is still null if setup failed before reaching it or Dispose ran
                    // first.
                    if (rxIOMessageFilter != null)
                        rxIOMessageFilter.Dispose();

                    if (this.cyclicMscs != null)
                        this.cyclicMscs.Dispose();
                }
            }

            #endregion
        }
}
