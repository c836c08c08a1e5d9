/*
 * Takes frames and send results from whichever CAN adapter is selected, writes them to the CAN
 * log, and passes them through three worker threads joined by EventArrayList queues. The interface
 * callbacks fill the protocol queue. The protocol thread decodes each batch with the CANopen
 * (Protocol) and DeviceNet analyzers, then forwards the packages to the comm queue and their error
 * containers to the log queue. The comm thread raises CommEvent, and the log-window thread raises
 * CANEvent with all errors of the batch. ClearBuffers empties all three queues and sets a flag per
 * thread so that each drops the batch it wakes with. Replacing Active moves every interface
 * subscription to the new adapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Can;
using CommBase.Protocol;
using CanComm;
using CommBase;

namespace CanComm
{
	public class ActiveCanInterface : IDisposable
	{
		#region Fields
		/// <summary>
		/// Starts as the placeholder interface, so the Active setter can always detach and attach
		/// handlers without a null check.
		/// </summary>
		private ICanInterface active = new CANNulInterface();
		private IProtocol protocol = null;
		/// <summary>
		/// Read by the protocol thread on every batch; while null, DeviceNet analysis is skipped.
		/// </summary>
		public IProtocol DeviceNet = null;
		/// <summary>
		/// Filled by the interface callbacks; the protocol thread fills the comm and log queues
		/// from it.
		/// </summary>
		private ControlsBase.EventArrayList protocolEventArray = new ControlsBase.EventArrayList();
		private ControlsBase.EventArrayList commEventArray = new ControlsBase.EventArrayList();
		private ControlsBase.EventArrayList logEventArray = new ControlsBase.EventArrayList();
		private Thread protocolThread;
		private Thread commThread;
		private Thread logWndOutputThread;
		private string canLogFileName = String.Empty;
		private ICanLog canLog = new NulCanLog();
		/// <summary>
		/// Set together by ClearBuffers; each worker resets only its own flag and discards the
		/// batch it is holding.
		/// </summary>
		private bool clearingProtocol = false;
		private bool clearingComm = false;
		private bool clearingLog = false;
		private bool disposed = false;

		//Looks pointless; but do not remove! Those objects are used as lock objects here.
		private class LockMe
		{
		}
		private LockMe clearProtocolLock = new LockMe();
		private LockMe clearCommLock = new LockMe();
		private LockMe clearLogLock = new LockMe();
		private LockMe canLogLock = new LockMe();
		/// <summary>
		/// Set on the first received frame and never reset in this class.
		/// </summary>
		public static bool Incoming = false;

		/// <summary>
		/// Snapshot that CANStatusChanged compares against; it changes only when a status change is
		/// actually logged.
		/// </summary>
		private List<CanStatus> currentCanStatuses = new List<CanStatus>();
		#endregion

		#region Constructor

		/// <summary>
		/// The three workers start at once and loop until Dispose(true) aborts them. Priorities
		/// rank the comm thread highest and the log window lowest.
		/// </summary>
		public ActiveCanInterface()
		{
			protocolThread = new Thread(new ProtocolAnalyzeThread(protocolEventArray, commEventArray, logEventArray, this).ThreadMain);
			protocolThread.Name = "Analyze protocol";
			protocolThread.Priority = ThreadPriority.AboveNormal;
			protocolThread.Start();

			commThread = new Thread(new CommThread(commEventArray, this).ThreadMain);
			commThread.Name = "Communication thread";
			commThread.Priority = ThreadPriority.Highest;
			commThread.Start();

			logWndOutputThread = new Thread(new LogWndOutputThread(logEventArray, this).ThreadMain);
			logWndOutputThread.Name = "Update Log-Window";
			logWndOutputThread.Priority = ThreadPriority.Lowest;
			logWndOutputThread.Start();
		}
		#endregion

		#region Destructor
		~ActiveCanInterface()
		{
			Dispose(false);
		}
		#endregion

		#region Dispose
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region dispose code
		/// <summary>
		/// Assigning null to Active first detaches every handler and takes the adapter offline. The
		/// finalizer path does only that step and leaves the threads and the log as they are.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposed)
				return;
			this.Active = null;

			if (disposing) {
				if (logWndOutputThread != null)
					logWndOutputThread.Abort();
				logWndOutputThread = null;

				if (commThread != null)
					commThread.Abort();
				commThread = null;

				if (protocolThread != null)
					protocolThread.Abort();
				protocolThread = null;

				((IDisposable)(this.active)).Dispose();

				CloseCanLog();
			}
			disposed = true;

		}
		#endregion

		#region Protocol
		public IProtocol Protocol
		{
			get { return protocol; }
			set {
				// Holding the protocol thread's lock means a batch is never analysed with
				// half-swapped analyzers. Packages already queued for the old protocol are dropped
				// through ClearBuffers, which can take this lock again because monitors are
				// reentrant.
				lock (clearProtocolLock) {
					if (protocol != null)
						ClearBuffers();
					protocol = value;
				}
			}
		}
		#endregion

		#region Active
		public ICanInterface Active
		{
			get {
				if (disposed)
					return new CANNulInterface();
				return active;
			}
			// Order: unsubscribe from the old adapter, take it offline, swap, stamp the new
			// adapter's clock, subscribe. A null value becomes a fresh placeholder, so active is
			// never null.
			set {
				ICanInterfaceProvideStatusChange canInterface = this.active as ICanInterfaceProvideStatusChange;
				if (canInterface != null) {
					canInterface.CanStatusChanged -= this.CANStatusChanged;
				}

				this.active.PackageReceivedUnfiltered -= CANIncomingUnfiltered;
				this.active.PackageSent -= CANSent;
				this.active.PackageSendError -= CANSendError;

				if (this.active.Online)
					this.active.Online = false;
				if (value == null) {
					lock (this.active) {
						this.active = new CANNulInterface();
					}
				} else {
					this.active = value;
				}
				ICanInterfaceSettings timeableCanInterface = this.active as ICanInterfaceSettings;
				if (timeableCanInterface != null) {
					timeableCanInterface.SetCurrentTime(DateTime.Now);
				}
				this.active.PackageReceivedUnfiltered += CANIncomingUnfiltered;
				this.active.PackageSent += CANSent;
				this.active.PackageSendError += CANSendError;

				canInterface = this.active as ICanInterfaceProvideStatusChange;
				if (canInterface != null) {
					canInterface.CanStatusChanged += this.CANStatusChanged;
				}
			}
		}

		public bool IsActive
		{
			// Compares the exact runtime type, so only the placeholder counts as inactive.
			get { return (active.GetType() != typeof(CANNulInterface)); }
		}
		#endregion
		#region CAN log
		public ICanLog CanLog
		{
			// The internal placeholder is hidden from callers as null.
			get {
				lock (canLogLock) {
					if (canLog is NulCanLog)
						return null;
					return canLog;
				}
			}
			set {
				// The previous log is disposed before the new one is stored, under the same lock
				// the callbacks use while writing.
				lock (canLogLock) {
					if (canLog != null)
						canLog.Dispose();

					if (value == null)
						canLog = new NulCanLog();
					else
						canLog = value;
				}
			}
		}
		/// <summary>
		/// Disposes the current log and leaves the placeholder and an empty file name, so later
		/// writes go nowhere.
		/// </summary>
		private void CloseCanLog()
		{
			lock (canLogLock) {
				canLog.Dispose();
				canLogFileName = String.Empty;
				canLog = new NulCanLog();
			}
		}
		#endregion

		#region Events / Listeners
		//Comm thread
		public delegate void CommEventDelegate(ICanPackage[] packages);
		public event CommEventDelegate CommEvent;

		public class ProtocolErrorArgs : EventArgs
		{
			public enum ProtocolType
			{
				CanOpen, DeviceNet
			}

			private ProtocolType protocol;
			public ProtocolType Protocol { get { return protocol; } }
			public IError[] GetErrors() { return errors; }
			private IError[] errors;
			public ProtocolErrorArgs(ProtocolType protocol, IError[] errors)
			{
				this.protocol = protocol;
				this.errors = errors;
			}
		}
		public delegate void ProtocolErrorDelegate(object sender, ProtocolErrorArgs args);
		public event ProtocolErrorDelegate ProtocolErrorEvent;

		/// <summary>
		/// Built by the protocol thread with one entry per package, same index. The log thread
		/// reads it to gather errors per protocol.
		/// </summary>
		public class PackageErrorContainer
		{
			private ICanPackage package;
			public ICanPackage Package { get { return this.package; } }
			private IError[] canOpenErrors;
			public IError[] CanOpenErrors { 
				get { return this.canOpenErrors; } 
				set { this.canOpenErrors = value; }
			}
			private IError[] deviceNetErrors;
			public IError[] DeviceNetErrors { 
				get { return this.deviceNetErrors; } 
				set { this.deviceNetErrors = value; }
			}
			public PackageErrorContainer(ICanPackage package)
			{
				this.package = package;
			}
		}
		public delegate void CANEventDelegate(ICanPackage[] packages, IError[] canOpenErrors, IError[] deviceNetErrors);
		public event CANEventDelegate CANEvent;

		//From CAN interface
		public event Can.Delegates.CanOutgoing PackageSent;
		public event Can.Delegates.CanOutgoingError PackageSendError;
		public event Can.Delegates.CanIncoming PackageReceivedUnfiltered;
		public event Can.Delegates.CanStatusChanged CanStatusChanged;

		private void RaisePackageSent(ICanOutgoing outgoing)
		{
			if (PackageSent != null)
				PackageSent(outgoing);
		}
		private void RaisePackageSendError(Can.ICanOutgoingErr outgoing)
		{
			if (PackageSendError != null)
				PackageSendError(outgoing);
		}
		private void RaisePackageReceivedUnfiltered(ICanIncoming[] incoming)
		{
			if (PackageReceivedUnfiltered != null)
				PackageReceivedUnfiltered(incoming);
		}
		private void RaiseCanStatusChanged(CanStatus[] status)
		{ 
			// The handlers run on a thread-pool thread so the adapter's thread is not
			// held up.
			Can.Delegates.CanStatusChanged handler = CanStatusChanged;
			if (handler != null)
				ThreadPool.QueueUserWorkItem(delegate {
					try {
						// A handler exception would otherwise escape on a pool thread and end the
						// process, so it is logged instead.
						handler(status);
					} catch (Exception ex) {
						log4net.LogManager.GetLogger("CanStatusChanged").Error(ex);
					}
				});
		}
		private void RaiseProtocolError(ProtocolErrorArgs.ProtocolType protocol, IError[] errors)
		{
			if (ProtocolErrorEvent != null)
				ProtocolErrorEvent(this, new ProtocolErrorArgs(protocol, errors));
		}
		#endregion

		#region Receive package

		//this event is called by the active CAN interface. 
		//Take, analyze, copy to listboxes...
		public void CANIncomingUnfiltered(ICanIncoming[] incoming)
		{
			Incoming = true;
			// The lock stops CanLog's setter or CloseCanLog from disposing the log during this
			// write.
			lock (canLogLock) {
				canLog.Received(incoming);
			}
			RaisePackageReceivedUnfiltered(incoming);
			// Enqueuing wakes the protocol thread; listeners above have already been called
			// synchronously on the adapter's thread.
			this.protocolEventArray.AddRange(incoming);
		}
		public void CANSent(ICanOutgoing outgoing)
		{
			lock (canLogLock) {
				canLog.Sent(outgoing);
			}
			RaisePackageSent(outgoing);
			this.protocolEventArray.Add(outgoing);
		}
		public void CANSendError(ICanOutgoingErr outgoing)
		{
            // ID is set to 0 before listeners and the queue see the failed package.
            outgoing.ID = 0;
            RaisePackageSendError(outgoing);
			this.protocolEventArray.Add(outgoing); //only for the log
		}

		public void CANStatusChanged(CanStatus[] status)
		{
			// Returning early also leaves currentCanStatuses unchanged, so the next comparison is
			// against the last logged state.
			if (ApplicationSettings.Settings.Instance.ShowBusStatusChangesInCanLog == false) {
				return;
			}

			//Compare it with the old status
			string message = String.Empty;

			//Lenghts do NOT match:
			if (!(this.currentCanStatuses.Count == status.Length)) {
				//Offline -> online
				if (status.Length == 0) { message = "Offline";
				} else { message = "Online"; }
			//Lengths do match!
			}
			else {
				// Entries are paired by index. With old {A=1,B=1} and new {A=1,B=2}, message
				// becomes "B: 2"; several changes are joined with no separator.
				for (int i = 0; i < status.Length; i++) {
					if (this.currentCanStatuses[i].Value != status[i].Value) {
						message += status[i].Name + ": " + status[i].Value;
					}
				}
				//Is message still empty?
				if (String.IsNullOrEmpty(message)) {
					return;
				}

			}

			lock (this.canLogLock) {
				this.canLog.Comment(new BusStatusChangePacket {
					Message = message
				});
			}

			// A copy is kept, so later changes to the caller's array do not alter the snapshot.
			this.currentCanStatuses = new List<CanStatus>(status);
			RaiseCanStatusChanged(status);
		}
		#endregion

		#region Receive Thread
		//the comm thread signals a comm event and calls this method.
		private void RaiseCommEvent(ICanPackage[] packages)
		{
			if (CommEvent != null)
				CommEvent(packages);
		}
		public void RaiseCANEvent(ICanPackage[] packages, IError[] canOpenErrors, IError[] deviceNetErrors)
		{
			if (CANEvent != null)
				CANEvent(packages, canOpenErrors, deviceNetErrors);
		}
		#endregion

		#region Clear buffers
		public void ClearBuffers()
		{
			// Takes all three worker locks, so no worker is mid-batch. Force wakes each waiting
			// thread with an empty batch, which its flag then makes it discard.
			lock (clearProtocolLock) {
				lock (clearCommLock) {
					lock (clearLogLock) {
						clearingProtocol = clearingComm = clearingLog = true;
						protocolEventArray.Clear();
						commEventArray.Clear();
						logEventArray.Clear();
						protocolEventArray.Force();
						commEventArray.Force();
						logEventArray.Force();
					}
				}
			}
		}
		#endregion

		#region Events
		//Protocol thread
		private class ProtocolAnalyzeThread
		{
			private ControlsBase.EventArrayList protocolEventArray;
			private ControlsBase.EventArrayList commEventArray;
			private ControlsBase.EventArrayList logEventArray;
			ActiveCanInterface activeCanInterface;
			public ProtocolAnalyzeThread(ControlsBase.EventArrayList protocolEventArray,
				ControlsBase.EventArrayList commEventArray,
				ControlsBase.EventArrayList logEventArray,
				ActiveCanInterface activeCanInterface)
			{
				this.protocolEventArray = protocolEventArray;
				this.commEventArray = commEventArray;
				this.logEventArray = logEventArray;
				this.activeCanInterface = activeCanInterface;
			}

			//Protocol thread
			public void ThreadMain()
			{
				while (true) {
					// Blocks until packages are queued or Force is called, then returns the batch
					// gathered so far.
					ArrayList packages = protocolEventArray.Wait();
					lock (activeCanInterface.clearProtocolLock) {
						if (activeCanInterface.clearingProtocol) {
							activeCanInterface.clearingProtocol = false;
							continue;
						}
						bool onlyIncoming = false;
						PackageErrorContainer[] containers = new PackageErrorContainer[packages.Count];
						for (int i = 0; i < containers.Length; i++) containers[i] = new PackageErrorContainer((ICanPackage)packages[i]);

						// Frames that failed to send are not analysed. The decoded result is
						// stored on the package itself, and its errors go on the matching
						// container.
						if (activeCanInterface.Protocol != null) {
							int j = 0;
							for (int _i = packages.Count, i = 0; i < _i; i++) {
								ICanPackage package = (ICanPackage)packages[i];
								if (!(package is ICanOutgoingErr || (onlyIncoming && (package is ICanOutgoing)))) {
									IError[] errors;
									package.SetCanOpen(activeCanInterface.Protocol.Analyze(package, out errors));
									containers[j].CanOpenErrors = errors;
								}
								j++;
							}
						}
						if (activeCanInterface.DeviceNet != null) {
							int j = 0;
							for (int _i = packages.Count, i = 0; i < _i; i++) {
								ICanPackage package = (ICanPackage)packages[i];
								if (!(package is ICanOutgoingErr || (onlyIncoming && (package is ICanOutgoing)))) {
									IError[] errors;
									package.SetDeviceNet(activeCanInterface.DeviceNet.Analyze(package, out errors));
									containers[j].DeviceNetErrors = errors;
								}
								j++;
							}
						}
						// Forwarding happens after both analyzers, so comm and log listeners see
						// decoded packages.
						commEventArray.AddRange(packages);
						logEventArray.AddRange(containers);
				}
			}
			}
		}

		//Listeners
		//Comm thread
		private class CommThread
		{
			ControlsBase.EventArrayList commEventArray;
			ActiveCanInterface activeCANInterface;
			public CommThread(ControlsBase.EventArrayList commEventArray, ActiveCanInterface activeCANInterface)
			{
				this.activeCANInterface = activeCANInterface;
				this.commEventArray = commEventArray;
			}
			public void ThreadMain()
			{
				while (true) {
					ArrayList packages = commEventArray.Wait();
					lock (activeCANInterface.clearCommLock) {
						if (activeCANInterface.clearingComm) {
							activeCANInterface.clearingComm = false;
							continue;
						}
						// The typed array is built only when someone listens.
						if (activeCANInterface.CommEvent != null) {
							activeCANInterface.RaiseCommEvent((ICanPackage[])packages.ToArray(typeof(ICanPackage)));
						}
					}
				}
			}
		}

		private class LogWndOutputThread
		{
			private ControlsBase.EventArrayList packageArray;
			private ActiveCanInterface activeCANInterface;

			public LogWndOutputThread(ControlsBase.EventArrayList packageArray, ActiveCanInterface activeCANInterface)
			{
				this.packageArray = packageArray;
				this.activeCANInterface = activeCANInterface;
			}

			//Log window thread
			public void ThreadMain()
			{
				while (true) {
					ArrayList packages = packageArray.Wait();
					int length = packages.Count;
					ICanPackage[] cans = new ICanPackage[length];
					// The package array is built outside the lock; only the checks and the raise
					// hold clearLogLock.
					for (int i = 0; i < length; i++) cans[i] = ((PackageErrorContainer)packages[i]).Package;

					lock (this.activeCANInterface.clearLogLock) {
						try {
							if (activeCANInterface.clearingLog) {
								activeCANInterface.clearingLog = false;
								continue;
							}
							// Skips the empty batch a Force produces when no clear flag is
							// pending.
							if (length == 0) {
								continue;
							}

							#region errors
							// commOpenCompleResult gathers CANopen errors and commOpenResult
							// DeviceNet errors, flattened across the whole batch.
							ArrayList commOpenCompleResult = new ArrayList();
							ArrayList commOpenResult = new ArrayList();
							for (int i = 0; i < length; i++) {
								PackageErrorContainer container = (PackageErrorContainer)packages[i];
								if (container.CanOpenErrors != null)
									commOpenCompleResult.AddRange(container.CanOpenErrors);
								if (container.DeviceNetErrors != null)
									commOpenResult.AddRange(container.DeviceNetErrors);
							}
							#endregion

							//Inform the view
							activeCANInterface.RaiseCANEvent(cans, (IError[])commOpenCompleResult.ToArray(typeof(IError)), (IError[])commOpenResult.ToArray(typeof(IError)));
						} catch (ThreadAbortException) {
							//do nothing, just pass it on
							throw;
						} catch (Exception ex2) {
							// After the error is logged and shown, the loop goes on waiting; only
							// an abort ends the thread.
							ILog log = log4net.LogManager.GetLogger("LogWindowOutputThread");
							log.Error(ex2);

							MessageBox.Show(ex2.StackTrace, ex2.Message);
						}
					}
				}
			}
		}
		#endregion
	}
}
