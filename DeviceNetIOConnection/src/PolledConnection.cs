/*
 * Runs a polled I/O connection with one target node. Start hands StartCommunication to a
 * thread-pool thread, which sets up the link: it holds an explicit-messaging allocation only
 * during setup and a poll allocation for the connection's lifetime, optionally writes and re-reads
 * the produced and consumed paths, and reads the connection ids and sizes. It then sets the
 * package rate and starts a timer with that period. Each tick sends the current output data and
 * waits for the response, raising ReceivedData. Setup and poll failures surface only through
 * Aborted. The instance lock guards outputData, inProgress and disposed.
 */
using System;
using System.Threading;
using Eds.DeviceNet;
using CanComm;
using DeviceNetProtocol.Communication;

namespace DeviceNetIOConnection
{
	internal class PolledConnection : IConnection, IDisposable
	{
		private ActiveCanInterface canInterface;

		/// <summary>
		/// Sentinel meaning the device has not yet accepted a rate; SetOutputData trims only once
		/// actualPackageRate is above zero.
		/// </summary>
		private const int InvalidPackageRate = -1;

		// Data currently used for output
		private byte[] outputData;

		/// <summary>
		/// Holds the result of settings.Clone() taken in the constructor, read for node numbers,
		/// paths and rate.
		/// </summary>
		private IOConnectionSettings settings;

		/// <summary>
		/// Read from attribute 0x04 and used as the cobID the poll response must carry.
		/// </summary>
		private int producedConnID;

		/// <summary>
		/// Read from attribute 0x05 and used as the id the poll request is sent on.
		/// </summary>
		private int consumedConnID;

		/// <summary>
		/// Expected byte length of each poll response, passed to RxIOMessage.
		/// </summary>
		private int producedConnSize;

		/// <summary>
		/// Length the output data is cut or zero-padded to before polling.
		/// </summary>
		private int consumedConnSize;

		/// <summary>
		/// Also the timer period in milliseconds once setup succeeds.
		/// </summary>
		private int actualPackageRate = InvalidPackageRate;

		/// <summary>
		/// Released by Dispose, or by setup itself when Dispose ran first.
		/// </summary>
		private AllocateMscs polledMscs;

		/// <summary>
		/// Set while one poll exchange is running so overlapping timer ticks are skipped rather
		/// than queued.
		/// </summary>
		private bool inProgress = false;

		private Timer pollTimer;

		private bool disposed = false;

		#region public API

		/// <summary>
		/// Sets the output data that is currently produced
		/// </summary>
		public void SetOutputData(byte[] data)
		{
			lock(this)
			{
				// Cloning means later changes by the caller to their array do not alter what is
				// sent.
				outputData = (byte[])data.Clone();
				// Until the package rate is set the consumed size is not known;
				// StartCommunication trims once it has read it.
				if (actualPackageRate > 0)
				{
					// trim data
					TrimOutputData(consumedConnSize);
				}
			}
			// When trimming changed the length, TrimOutputData has already raised this event, so
			// listeners receive it twice.
			RaiseOutputDataChanged(outputData);
		}

		public event DataEventHandler OutputDataChanged;

		public event DataEventHandler ReceivedData;

		public event AbortEventHandler Aborted;

		public void Start()
		{
			// Returns at once; setup runs on a pool thread and reports failure only through
			// Aborted.
			new StartCommunicationDelegte(StartCommunication).BeginInvoke(null, null);
		}

		public delegate void StartCommunicationDelegte();

		#endregion


		#region constructor

		public PolledConnection(ActiveCanInterface canInterface, IOConnectionSettings settings)
		{
			this.canInterface = canInterface;
			this.settings = (IOConnectionSettings)settings.Clone();
			// Initial output comes from the settings; its length is corrected only after the
			// consumed size is read.
			outputData = (byte[]) settings.GetTransmitData().Clone();
		}

		#endregion

		private void StartCommunication()
		{
			try
			{
				DeviceNetProtocol.Communication.Config config = new DeviceNetProtocol.Communication.Config(canInterface, settings.ToolNode, settings.TargetNode);
				// The explicit allocation is released when this block ends, after the timer has
				// been started.
				using(new AllocateMscs(config, AllocateMscs.AllocationChoice.ExplicitMessaging))
				{
					polledMscs = new AllocateMscs(config, AllocateMscs.AllocationChoice.PollMessaging);
					// A written path is read back and compared as an EPath; a mismatch aborts
					// before any ids are read.
					if (!settings.DefaultProdConnPath)
					{
						new SetAttributeSingle(config, 0x05, 0x02, 0x0E, (byte[])settings.ProdConnPath);
						// Verify that the path is correct!
						if (settings.ProdConnPath != new Eds.DeviceNet.EPath(new GetAttributeSingle(config, 0x05, 0x02, 0x0E).Data))
						{
							RaiseAborted(RM.GetString("error.setProducedPathFailed"));
							return;
						}
					}
					if (!settings.DefaultConsConnPath)
					{
						new SetAttributeSingle(config, 0x05, 0x02, 0x10, (byte[])settings.ConsConnPath);
						// Verify that the path is correct!
						if (settings.ConsConnPath != new Eds.DeviceNet.EPath(new GetAttributeSingle(config, 0x05, 0x02, 0x10).Data))
						{
							RaiseAborted(RM.GetString("error.setConsumedPathFailed"));
							return;
						}
					}

					// Try to get the Connection Ids
					byte[] data = new GetAttributeSingle(config, 0x05, 0x02, 0x04).Data;
					producedConnID = ByteConverter.ToUShort(data);
					data = new GetAttributeSingle(config, 0x05, 0x02, 0x05).Data;
					consumedConnID = ByteConverter.ToUShort(data);

					// Get the produced and consumed connection size
					data = new GetAttributeSingle(config, 0x05, 0x02, 0x07).Data;
					producedConnSize = ByteConverter.ToUShort(data);
					data = new GetAttributeSingle(config, 0x05, 0x02, 0x08).Data;
					consumedConnSize = ByteConverter.ToUShort(data);

					// Set and verify the package rate.
					byte[] response = new SetAttributeSingle(config, 0x05, 0x02, 0x09, ByteConverter.ToByteArray((ushort)settings.PackageRate)).Data;
					// The reply to the set holds the rate the device actually applied, which may
					// differ from the requested one; an unparsable reply aborts.
					try
					{
						actualPackageRate = ByteConverter.ToUShort(response);
					}
					catch
					{
						RaiseAborted(RM.GetString("error.setExpectedPacketRateFailed2"));
						return;
					}
					// A zero rate is rejected and the sentinel restored so SetOutputData still
					// skips trimming.
					if (actualPackageRate <= 0)
					{
						RaiseAborted(RM.GetString("error.setExpectedPacketRateFailed2"));
						actualPackageRate = InvalidPackageRate;
						return;
					}

					// Resize the output data.
					TrimOutputData(consumedConnSize);

					// Checking disposed and creating the timer under the same lock Dispose takes
					// means either Dispose finds the timer or this code sees the flag.
					lock(this)
					{
						if (disposed)
						{
							polledMscs.Dispose();
							return;
						}
						// Due time 0 sends the first poll immediately, then every
						// actualPackageRate milliseconds.
						pollTimer = new Timer(new TimerCallback(TimeElapsed), null, 0, actualPackageRate);
					}
				}
			}
			catch (ThreadAbortException)
			{
				return;
			}
			catch (ErrorException e)
			{
				RaiseAborted(e.Message);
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

		/// <summary>
		/// Runs on a timer thread for each tick.
		/// </summary>
		private void TimeElapsed(object state)
		{
			lock(this)
			{
				if (disposed)
					return;
				if (inProgress)
					return;
				inProgress = true;
			}
			DeviceNetProtocol.Communication.Config config = new DeviceNetProtocol.Communication.Config(canInterface, settings.ToolNode, settings.TargetNode);
			// The request goes out on consumedConnID; RxIOMessage then blocks until
			// producedConnSize bytes arrive on producedConnID, or throws on timeout or error.
			try
			{
				// send poll request
				new TxIOMessage(config, RM.GetString("poll"), consumedConnID, outputData);
				// Wait for answer.
				byte[] data = new RxIOMessage(config, RM.GetString("pollResponse"), producedConnID, producedConnSize).GetData();
				RaiseReceivedData(data);
			}
			catch (ErrorException e)
			{
				// Disposing the timer stops all further polls after the first error or timeout.
				pollTimer.Dispose();
				RaiseAborted(e.Message);
			}
			catch (DeviceNetProtocol.Communication.TimeoutException)
			{
				pollTimer.Dispose();
				RaiseAborted(RM.GetString("error.TimedOut"));
			}
			finally
			{
				lock(this)
				{
					// Cleared in finally so the next tick can poll whether this exchange succeeded
					// or failed.
					inProgress = false;
				}
			}
		}

		/// <summary>
		/// Handlers run on the calling thread, which is a pool or timer thread here.
		/// </summary>
		private void RaiseAborted(string message)
		{
			if (Aborted != null)
			{
				Aborted(this, new AbortEventArgs(message));
			}
		}

		private void RaiseReceivedData(byte[] data)
		{
			if (ReceivedData != null)
			{
				ReceivedData(this, new DataEventArgs(data));
			}
		}

		private void RaiseOutputDataChanged(byte[] outputData)
		{
			if (OutputDataChanged != null)
			{
				OutputDataChanged(this, new DataEventArgs(outputData));
			}
		}

		private void TrimOutputData(int length)
		{
			lock(this)
			{
				// An unchanged length returns without raising OutputDataChanged.
				if (length == outputData.Length)
					return;
				// Trim data
				byte[] data = new byte[length];
				Array.Copy(outputData, 0, data, 0, Math.Min(outputData.Length, data.Length));
				outputData = data;
			}
			RaiseOutputDataChanged(outputData);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The flag is set once under the lock, so repeat calls return without disposing anything
		/// again.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock(this)
				{
					if (disposed)
						return;
					disposed = true;
				}
				if (pollTimer != null)
					pollTimer.Dispose();
				if (polledMscs != null)
					polledMscs.Dispose();
			}
		}

		#endregion
	}
}
