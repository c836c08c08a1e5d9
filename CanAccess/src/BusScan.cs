/*
 * Scans a CANopen bus for nodes over an online CAN interface and reports what it finds through one
 * Complete event. Start runs Scan on a delegate thread. Scan sends one request to each node number
 * from 1 to 127, collects replies for four seconds, and passes each responder's node number and
 * device type to DetectedNodes. DetectedNodes runs a ScanNode for each responder on its own
 * delegate thread, and nodes that succeed are added to the shared BusInfo through the Detected
 * event. The completed flag makes sure Complete is raised at most once, whether by the last
 * per-node scan, by Scan itself, or after a failure.
 */
using System;
using System.Text;
using System.Reflection;

using CanComm;
using CanOpenProtocol;
using CommBase;

namespace CanAccess
{
	public class BusScan
	{
		#region  private data
        /// <summary>
        /// Used only by Scan for the per-node message text format; other strings come through RM.
        /// </summary>
        private System.Resources.ResourceManager localResources = new System.Resources.ResourceManager("CanAccess.Local", Assembly.GetExecutingAssembly());

		//results
		private BusInfo busInfo = new BusInfo();

		private CanComm.ICanInterface canInterface;
		/// <summary>
		/// Shared with DetectedNodes and every ScanNode it creates; Scan and each ScanNode.Scan
		/// hold one increment while their wait is open.
		/// </summary>
		private WaitCount waitCount = new WaitCount();
		private DetectedNodes detectedNodes;

		/// <summary>
		/// Node n is addressed at 0x600 + n, so this inclusive range sends requests to 0x601
		/// through 0x67F.
		/// </summary>
		private const int MinNodeNumber = 1;
		private const int MaxNodeNumber = 127;

		/// <summary>
		/// Set once under lock(this) in detectedNodes_Complete; after that, later Detected
		/// callbacks are dropped and Complete is not raised again.
		/// </summary>
		private bool completed = false;
		#endregion

		#region public
		/// <summary>
		/// BusScan constructor
		/// </summary>
		/// <param name="canInterface">must be online</param>
		public BusScan(CanComm.ICanInterface canInterface)
		{
			// Checked before any field is set; the message comes from RM with the interface name
			// filled in.
			if (!canInterface.Online)
				throw new Exception(String.Format(RM.GetString("canInterfaceNotOnline"), canInterface.Name));
			this.canInterface = canInterface;
			// DetectedNodes gets the same waitCount and interface, so per-node scans share the
			// counter and the bus.
			detectedNodes = new DetectedNodes(waitCount, canInterface);
		}

		/// <summary>
		/// Result
		/// </summary>
		public CanOpenProtocol.BusInfo Result
		{
			get
			{
				// This is the live BusInfo that detectedNodes_Detected keeps filling, so it can
				// still change until Complete has been raised.
				return busInfo;
			}
		}

		/// <summary>
		///  Start begins scanning the bus.
		///  Complete fires when the scan is done
		/// </summary>

		public void Start()
		{
            log4net.LogManager.GetLogger("canopen_bus_scan").Info("start");

            // BeginInvoke makes Start return at once. The callback calls EndInvoke so that an
            // exception from Scan surfaces. On failure it logs the error and forces completion, so
            // subscribers still get Complete with whatever devices were gathered.
            ScanDelegate scan = new ScanDelegate(Scan);
            scan.BeginInvoke(canInterface, ar =>
            {
                try
                {
                    scan.EndInvoke(ar);
                }
                catch (Exception exc)
                {
                    log4net.LogManager.GetLogger("canopen_bus_scan").Error("scan failed", exc);
                    detectedNodes_Complete(this, null);
                }
            }, null);
		}

		/// <summary>
		/// Complete event arguments
		/// </summary>
		public class CompleteEventArgs : EventArgs
		{
			#region data
			private BusInfo result;
			#endregion

			public CompleteEventArgs(BusInfo result)
			{
				this.result = result;
			}
			/// <summary>
			/// Result
			/// </summary>
			public BusInfo Result
			{
				get
				{
					return result;
				}
			}
		}

		/// <summary>
		/// Complete delegate
		/// </summary>
		public delegate void CompleteEventHandler(object sender, CompleteEventArgs e);
		/// <summary>
		///  Complete event
		/// </summary>
		public event CompleteEventHandler Complete;

		/// <summary>
		/// RaiseComplete invokes the complete event
		/// </summary>
		/// <param name="args"></param>
		private void RaiseComplete(CompleteEventArgs args)
		{
            log4net.LogManager.GetLogger("canopen_bus_scan").Info("start");

            // Handlers run on whichever thread reached completion, which is the Scan thread or a
            // per-node scan thread, not the caller of Start.
            if (Complete != null)
				Complete(this, args);
		}
		#endregion

		#region private
		private delegate void ScanDelegate(ICanInterface canInterface);
		private void Scan(ICanInterface canInterface)
		{
            log4net.LogManager.GetLogger("canopen_bus_scan").Info("start");

            // Subscribed before any request goes out, so every detection has a handler.
            detectedNodes.Detected += new DetectedNodes.DetectedDelegate(detectedNodes_Detected);

			using (waitCount.Increment)
			{
				using (CanWait canWait = new CanWait(canInterface, new CanWait.CheckDelegate(IsResponse), new CanWait.CheckDelegate(IsError)))
				{
					// With these flags false, a reply neither ends the wait nor restarts its
					// timer, so replies are collected for the whole timeout set below.
					canWait.TerminateOnReceive = false;
					canWait.TerminateOnError = false;
					canWait.ResetTimeoutOnReceive = false;
					canWait.Received += new CanWait.ReceivedDelegate(canWait_Received);

					string format = localResources.GetString("busScanDlg.ScanNodeAtBaudrate");

					// All requests are sent back to back before waiting. Every node gets the same
					// payload and only the identifier changes; node 5, for example, goes to 0x605.
					for (int node = MinNodeNumber; node <= MaxNodeNumber; node++)
					{
						byte[] bytes = new byte[8] { 0x40, 0x00, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00 };
						CanOutgoing outgoing = new CanOutgoing(
							String.Format(format, node),
							0x600 + node,
							bytes);
						canInterface.Send(outgoing);
					}
					// The thread blocks here. Replies handled in canWait_Received during the wait
					// each queue a per-node scan.
					canWait.Timeout = 4000;
					canWait.WaitForTermination();

                    log4net.LogManager.GetLogger("canopen_bus_scan").Info("canWait returned. reason: " + canWait.TerminateReason.ToString());
				}
			}

			// Complete is subscribed only after the wait. The DetectInProgress check covers the
			// case where the per-node scans all finished before this point, or none were started.
			detectedNodes.Complete += new EventHandler(detectedNodes_Complete);

			if (!detectedNodes.DetectInProgress)
			{
				detectedNodes_Complete(this, null);
			}

            log4net.LogManager.GetLogger("canopen_bus_scan").Info("end");
		}

		private void detectedNodes_Detected(BusInfo.Device device)
		{
			lock(this)
			{
				// Detections that arrive once completed is set are dropped.
				if (completed)
					return;
			}

			try
			{
				busInfo.AddDevice(device);
			}
			catch (Exception exc)
			{
				// Any AddDevice exception is shown in a message box on the per-node thread instead
				// of propagating out of the per-node scan.
				System.Windows.Forms.MessageBox.Show(exc.Message);
			}
		}
		private void detectedNodes_Complete(object sender, EventArgs e)
		{
            log4net.LogManager.GetLogger("canopen_bus_scan").Info("start");

			// The lock makes the test-and-set atomic, so only the first caller raises Complete.
			// The callers are the normal path, the failure path in Start and the early check in
			// Scan.
			lock(this)
			{
				if (completed)
					return;
				completed = true;
			}

			RaiseComplete(new CompleteEventArgs(busInfo));
		}

		private bool IsResponse(Can.ICanIncoming package)
		{
			// Accepts identifiers 0x581 to 0x5FF, which is 0x580 + node for nodes 1 to 127. Frames
			// shorter than 4 bytes are rejected before bytes 1 to 3 are compared with the 0x00,
			// 0x10, 0x00 sent in every request.
			if (package.COBID < 0x581 || package.COBID > 0x5FF)
				return false;
			if (package.Data.Length < 4)
				return false;
			if ((package.Data[0] & 0x43) != 0x43)
				return false;
			if (package.Data[1] != 0x00 || package.Data[2] != 0x10 || package.Data[3] != 0x00)
				return false;
			return true;
		}
		private bool IsError(Can.ICanIncoming package)
		{
			return false;
		}

		/// <summary>
		/// Reads 4 − ((Data[0] &gt;&gt; 2) &amp; 3) bytes from offset 4, low byte first. For
		/// example, Data[0] = 0x4B gives (0x12 &amp; 3) = 2 bytes, and bytes 0x91, 0x01 yield
		/// 0x0191.
		/// </summary>
		private void canWait_Received(Can.ICanIncoming package)
		{
			if (package.COBID < 0x581 || package.COBID > 0x5FF)
				return;
			if ((package.Data[0] & 0x43) != 0x43)
				return;
			int nBytes = 4 - ((package.Data[0] >> 2) & 0x03);
			UInt32 deviceType = 0;
			for (int i = 0; i < nBytes; i++)
				deviceType |= (UInt32)package.Data[4 + i] << 8 * i;
			// The node number is the identifier minus 0x580, so 0x585 gives 5. Detect returns
			// right after queueing the per-node scan.
			detectedNodes.Detect(package.COBID - 0x580, deviceType);
		}
		#endregion

		#region classes
		/// <summary>
		/// Thread-safe counter. Each Increment token adds one when created and subtracts one when
		/// disposed, and Zero is raised when the count returns to zero.
		/// </summary>
		class WaitCount
		{
			#region Zero
			public event EventHandler Zero;

			/// <summary>
			/// RaiseZero invokes the Zero event
			/// </summary>
			private void RaiseZero()
			{
				if (Zero != null)
					Zero(this, new EventArgs());
			}
			#endregion

			private int count = 0;

			public IDisposable Increment
			{
				get
				{
					// Every read creates a new token that increments at once, so the result must
					// be disposed, as the using blocks do.
					return new IncrementClass(this);
				}
			}

			private class IncrementClass : IDisposable
			{
				private WaitCount waitCount;
				public IncrementClass(WaitCount waitCount)
				{
					this.waitCount = waitCount;
					System.Threading.Interlocked.Increment(ref waitCount.count);
				}
				#region IDisposable Members

				public void Dispose()
				{
					Dispose(true);
					GC.SuppressFinalize(this);
				}

				protected virtual void Dispose(bool disposing)
				{
					if (disposing)
					{
						// Only the decrement that reaches exactly zero raises Zero, and it does so
						// on the disposing thread.
						if (System.Threading.Interlocked.Decrement(ref waitCount.count) == 0)
							waitCount.RaiseZero();
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Performs all the aspects of scanning the can bus for devices
		/// After a device is detected, Detected event is emitted
		/// Once all detection is complete, Complete is emitted
		/// </summary>
		private class DetectedNodes
		{
			WaitCount waitCount;
			private CanComm.ICanInterface canInterface;

			#region Complete
			public event EventHandler Complete;

			private void RaiseComplete()
			{
                log4net.LogManager.GetLogger("canopen_bus_scan").Info("start");

                if (Complete != null)
					Complete(this, new EventArgs());
			}
			#endregion

			/// <summary>
			/// Counts per-node scans that are queued but not finished. Reaching zero in
			/// DetectedNode raises Complete.
			/// </summary>
			private int detectCount = 0;

			public bool DetectInProgress
			{
				get { return detectCount != 0; }
			}

			#region Detected
			/// <summary>
			/// Delegate for detected event
			/// </summary>
			public delegate void DetectedDelegate(BusInfo.Device device);

			/// <summary>
			///  Invoke <see cref="DetectedDelegate"/> when a device
			///  is detected that supports more than vendorid
			/// </summary>
			public event DetectedDelegate Detected;
			#endregion

			/// <summary>
			/// DetectedNodes constructor
			/// </summary>
			/// <param name="waitCount"></param>
			/// <param name="canInterface"></param>
			public DetectedNodes(WaitCount waitCount, CanComm.ICanInterface canInterface)
			{
				this.waitCount = waitCount;
				this.canInterface = canInterface;
			}
			/// <summary>
			/// call this when a device is detected.  Function will determine
			/// if the device supports more than this simple test
			/// 
			/// if so, detected event is fired
			/// </summary>
			/// <param name="nodeNumber"></param>
			/// <param name="deviceType"></param>
			public void Detect(int nodeNumber, UInt32 deviceType)
			{
                log4net.LogManager.GetLogger("canopen_bus_scan").Info(
                    String.Format("nodeNumber:{0}, deviceType:{1}", nodeNumber, deviceType));

                // Incremented before the asynchronous start, so DetectInProgress is already true
                // when Scan checks it after its wait.
                System.Threading.Interlocked.Increment(ref detectCount);

                log4net.LogManager.GetLogger("canopen_bus_scan").Info(
                    String.Format("detectCount: {0}", detectCount));

                // Each node is scanned on its own delegate thread, so several nodes are read at
                // the same time while the broadcast wait continues.
                new DetectNodeDelagate(DetectedNode).BeginInvoke(nodeNumber, deviceType, null, null);
			}

			private delegate void DetectNodeDelagate(int nodeNumber, UInt32 deviceType);
			private void DetectedNode(int nodeNumber, UInt32 deviceType)
			{
                log4net.LogManager.GetLogger("canopen_bus_scan").Info(
                    String.Format("nodeNumber:{0}, deviceType:{1}", nodeNumber, deviceType));

                try
                {
                    BusInfo.Device device = new BusInfo.Device();
                    device.NodeNumber = nodeNumber;
                    device.DeviceType = deviceType;
                    ScanNode scanner = new ScanNode(waitCount, canInterface, device);
                    scanner.Scan();
                    // Detected fires only when ScanNode ended with a Received termination; a node
                    // that times out is not reported.
                    if (scanner.Success)
                        if (Detected != null) Detected(device);
                }
                finally
                {
                    // The finally makes the count drop even if ScanNode throws, so a failing node
                    // does not hold back completion.
                    if (System.Threading.Interlocked.Decrement(ref detectCount) == 0)
                    {
                        log4net.LogManager.GetLogger("canopen_bus_scan").Info(
                            String.Format("detectCount: {0}", detectCount));

                        RaiseComplete();
                    }
                    else
                        log4net.LogManager.GetLogger("canopen_bus_scan").Info(
                            String.Format("detectCount: {0}", detectCount));
                }
            }

            /// <summary>
            /// Reads one node's identity values over its own CanWait. Scan sends two requests,
            /// canWait_Received fills the device from each reply and may send a product-code
            /// request, and the wait ends early once the required values are present.
            /// </summary>
            public class ScanNode
			{
				private CanComm.ICanInterface canInterface;
				private BusInfo.Device device;
				private WaitCount waitCount;
				public bool Success = false;

				public ScanNode(WaitCount waitCount, CanComm.ICanInterface canInterface, BusInfo.Device device)
				{
					this.waitCount = waitCount;
					this.device = device;
					this.canInterface = canInterface;
				}
				public delegate void ScanDelegate();
				
				/// <summary>
				/// Kept as a field so that canWait_Received can terminate the wait. nSubindex holds
				/// the count from the subindex-0 reply.
				/// </summary>
				CanWait canWait;
				int nSubindex = 0;

                /// <summary>
                /// Trigger a scan of a node
                /// </summary>
				public void Scan()
				{
                    log4net.LogManager.GetLogger("canopen_bus_scan").Info("start");

                    using (waitCount.Increment)
					{
						using (canWait = new CanWait(canInterface, new CanWait.CheckDelegate(IsResponse), new CanWait.CheckDelegate(IsError)))
						{
							canWait.TerminateOnReceive = false;
							canWait.TerminateOnError = false;
							canWait.ResetTimeoutOnReceive = false;
							canWait.Received += new CanWait.ReceivedDelegate(canWait_Received);

							//ask for number of identity entries
							var outgoingVendorID = new CanOutgoing(
								RM.GetString("send.scanIdentityObject"),
								0x600 + device.NodeNumber,
								new byte[8] { 0x40, 0x18, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00 });
							canInterface.Send(outgoingVendorID);

							//ask for vendor id
							var outgoingProductCode = new CanOutgoing(
								RM.GetString("send.scanVendorID"),
								0x600 + device.NodeNumber,
								new byte[8] { 0x40, 0x18, 0x10, 0x01, 0x00, 0x00, 0x00, 0x00 });
							canInterface.Send(outgoingProductCode);

                            canWait.Timeout = 4000;
							canWait.WaitForTermination();

                            log4net.LogManager.GetLogger("canopen_bus_scan").Info("canWait returned. reason: " + canWait.TerminateReason.ToString());

                            // True only if canWait_Received called Terminate with Received; a
                            // timeout leaves it false.
                            Success = canWait.TerminateReason == CanWait.Terminated.Received;
						}
					}
				}

				private bool IsResponse(Can.ICanIncoming package)
				{
					// Only frames from this node's 0x580 + node identifier with bytes 1 and 2
					// equal to 0x18, 0x10 pass. Byte 3 is left open so canWait_Received can
					// dispatch on it.
					if (package.COBID != (0x580 + device.NodeNumber))
						return false;
					if (package.Data.Length < 4)
						return false;
					if ((package.Data[0] & 0x43) != 0x43)
						return false;
					if (package.Data[1] != 0x18 || package.Data[2] != 0x10)
						return false;
					return true;
				}
				private bool IsError(Can.ICanIncoming package)
				{
					return false;
				}

				private void canWait_Received(Can.ICanIncoming package)
				{
					// Byte 3 picks the device field to fill; any other value returns without the
					// termination check.
					switch (package.Data[3])
					{
						case 0:
							nSubindex = (int)GetSdoData(package.Data);
							// A count of at least 2 means subindex 2 exists, so the product code
							// is requested from a separate delegate thread.
							if (nSubindex >= 2)
							{
								//ask for product code
								int node = device.NodeNumber;
								new SdoRead1018sub2Delegate(SdoRead1018sub2).BeginInvoke(node, null, null);
							}
							break;

						case 1:
							device.VendorID = GetSdoData(package.Data);
							break;
						case 2:
							device.ProductCode = GetSdoData(package.Data);
							break;
						case 3:
							device.RevisionNumber = GetSdoData(package.Data);
							break;
						case 4:
							device.SerialNumber = GetSdoData(package.Data);
							break;

						default:
							return;
					}
					// Ending the wait needs a valid vendor ID and product code plus a nonzero
					// count. A node that answers only the first two requests therefore runs to the
					// four-second timeout and is not reported.
					if (device.IsVendorIDValid &&
						device.IsProductCodeValid &&
						nSubindex > 0 &&
						(nSubindex < 2 || device.IsProductCodeValid)
						)
					{
						canWait.Terminate(CanWait.Terminated.Received);
					}
				}


				delegate void SdoRead1018sub2Delegate(int node);
				private void SdoRead1018sub2(int node)
				{
					canInterface.Send(new CanOutgoing(
						RM.GetString("send.scanProductCode"),
						0x600 + node, //node/client request
						new byte[8] { 0x40, 0x18, 0x10, 0x02, 0x00, 0x00, 0x00, 0x00 }));
				}

				/// <summary>
				/// Uses the same decoding as the outer canWait_Received. For example, data[0] =
				/// 0x43 gives (0x10 &amp; 3) = 0, so all 4 bytes are read.
				/// </summary>
				private UInt32 GetSdoData(byte[] data)
				{
					int nBytes = 4 - ((data[0] >> 2) & 0x03);
					UInt32 val = 0;
					for (int i = 0; i < nBytes; i++)
						val |= (UInt32)data[4 + i] << 8 * i;
					return val;
				}
			}
		}
		#endregion

	}
}
