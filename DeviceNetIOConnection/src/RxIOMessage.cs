/*
 * Collects one I/O message from CAN packages that carry a given cobID. The four-argument
 * constructor subscribes to CommEvent and blocks until the message completes, fails or times out.
 * The three-argument constructor with Process lets a caller feed package batches itself. An
 * expected length of up to 8 bytes is satisfied by a single package. Longer messages are
 * segmented: the first byte of each package is dropped and the remaining bytes are summed until
 * they reach the expected length. Completion is signalled through receivedEvent, and errors
 * through errorReceived.
 */
using System;
using System.Threading;
using CanComm;
using CommBase;
using DeviceNetProtocol.Communication;

namespace DeviceNetIOConnection
{
	public class RxIOMessage : IDisposable
	{
		private string name;
		private int cobID;
		private int expectedLength;

		/// <summary>
		/// Auto-reset, set on every accepted segment to wake the wait loop so it can recheck
		/// transmissionComplete.
		/// </summary>
		private AutoResetEvent receivedEvent = new AutoResetEvent(false);

		private bool bErrorReceived = false;
		private ICanPackage errorPackage;
		private string errorMessage;
		/// <summary>
		/// Manual reset, so the error stays signalled; it is listed first in WaitAny and is
		/// reported ahead of a received signal.
		/// </summary>
		private ManualResetEvent errorReceived = new ManualResetEvent(false);

		private bool transmissionComplete = false;

		private System.Collections.Generic.List<ICanPackage> receivedPackages = new System.Collections.Generic.List<ICanPackage>();

		private byte[] data = null;

		/// <summary>
		/// For segmented messages, counts payload bytes only, excluding each package's first byte.
		/// </summary>
		private int receivedDataLength = 0;
		
		public RxIOMessage(string name, int cobID, int expectedLength)
		{
			this.name = name;
			this.cobID = cobID;
			this.expectedLength = expectedLength;
		}

		public ICanPackage[] GetPackages()
		{
			return receivedPackages.ToArray();
		}

		public RxIOMessage(IConfig commConfig, string name, int cobID, int expectedLength) : this(name, cobID, expectedLength)
		{
			commConfig.CanInterface.CommEvent += new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);
			try
			{
				while(true)
				{
					// The timeout restarts on every wait, so it bounds the gap between segments
					// rather than the whole message.
					int i = WaitHandle.WaitAny(new WaitHandle[]{errorReceived, receivedEvent}, commConfig.Timeout, false);
					if (i == WaitHandle.WaitTimeout)
					{
						throw new DeviceNetProtocol.Communication.TimeoutException(string.Format(RM.GetString("error.TimedOut2"), name));
					}
					if (i == 0)
					{
						throw new ErrorException(errorMessage, errorPackage);
					}
					// A segment arrived but the message is still short, so the loop waits again.
					if (transmissionComplete)
						return;
				}
			}
			finally
			{
				// Detaching in finally keeps the handler from staying subscribed after a timeout
				// or error.
				commConfig.CanInterface.CommEvent -= new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);
			}
		}
		
		public bool Complete
		{
			get
			{
				// Stays false after an error even if transmissionComplete was also set.
				return transmissionComplete && !Error;
			}
		}

		public bool Error
		{
			get
			{
				lock(this)
				{
					return bErrorReceived;
				}
			}
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
		}

		/// <summary>
		/// Built on first read and cached. For example, an expected length of 12 with packages of 8
		/// and 6 bytes gives 7 + 5 = 12 data bytes.
		/// </summary>
		private byte[] Data
		{
			get
			{
				if (data == null)
				{
					// Fill data array
					if (expectedLength <= 8)
					{
						// take first package
						data = ((ICommPackage)receivedPackages[0]).Data;
					}
					else
					{
						// take complete package
						// Get length
						int length = 0;
						foreach(ICanPackage package in receivedPackages)
						{
							length += ((ICommPackage)package).Data.Length - 1;
						}
						data = new byte[length];
						int j = 0;
						foreach(ICanPackage package in receivedPackages)
						{
							Array.Copy(((ICommPackage)package).Data, 1, data, j, ((ICommPackage)package).Data.Length - 1);
							j = j + ((ICommPackage)package).Data.Length - 1;
						}
					}
				}
				return data;
			}
		}

		public byte[] GetData()
		{
			return Data;
		}


		#region communication callback evaluation

		/// <summary>
		/// evaluate the messages that are received, until the whole message is succesfully received => transmissionComplete.
		/// </summary>
		private void CanInterface_CommEvent(ICanPackage[] packages)
		{
			lock(this)
			{
				// Once finished or failed, later batches are ignored.
				if (transmissionComplete || bErrorReceived) // this package has already been received
				{
					return;
				}
			}
			foreach(ICanPackage package in packages)
			{
				if (package.COBID != cobID)
				{
					continue;
				}
				if (expectedLength > 8)
				{
					receivedPackages.Add(package);
					receivedDataLength = receivedDataLength + ((ICommPackage)package).Data.Length - 1;
					// Overshoot is an error: expected 12 with two 8-byte segments gives 7 + 7 =
					// 14.
					if (receivedDataLength > expectedLength) // Error, package too long
					{
						lock(this)
						{
							errorMessage = string.Format(RM.GetString("error.DataLength"), expectedLength);
							errorPackage = package;
							bErrorReceived = true;
							errorReceived.Set();
						}
						break;
					} // I/O package complete
					// Breaking here leaves any later packages in the batch unread, which
					// RxIOMessageFilter then hands to the next message.
					if (receivedDataLength == expectedLength)
					{
						lock(this)
						{
							transmissionComplete = true;
							receivedEvent.Set();
						}
						break;
					}
					// next segment required
					receivedEvent.Set();
				}
				else
				{
					// package complete	
					receivedPackages.Add(package);
					// A single package completes the message whatever its length; that length is
					// not compared with expectedLength.
					receivedDataLength = ((ICommPackage)package).Data.Length;
					lock(this)
					{
						transmissionComplete = true;
						receivedEvent.Set();
					}
					break;

				}
			}
		}

		#endregion

		/// <summary>
		/// Lets RxIOMessageFilter feed batches without subscribing to CommEvent.
		/// </summary>
		public void Process(ICanPackage[] packages)
		{
			this.CanInterface_CommEvent(packages);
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
				// Closes both wait handles.
				receivedEvent.Close();
				errorReceived.Close();
			}
		}
		#endregion
	}
}
