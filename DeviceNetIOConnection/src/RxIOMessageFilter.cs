/*
 * Turns the unfiltered CAN package stream into a sequence of I/O messages for one cobID. Each
 * incoming batch is fed to the current RxIOMessage through Process, and a message may span several
 * batches. When a message completes, Received is raised and the packages after its last one are
 * fed to a fresh RxIOMessage. The first error sets stopped and raises Aborted, and all later
 * batches are then ignored. Dispose detaches the handler attached in the constructor.
 */
using System;

using CanComm;

using DeviceNetProtocol.Communication;

namespace DeviceNetIOConnection
{
	internal class RxIOMessageFilter : IDisposable
	{
		private IConfig commConfig;
		private string name;
		private int cobID;
		private int expectedLength;

		/// <summary>
		/// Never reset; one error ends processing for this filter.
		/// </summary>
		private bool stopped = false;
		/// <summary>
		/// Message still being assembled; it carries over between batches while incomplete.
		/// </summary>
		private RxIOMessage inProgress = null;
		
		private bool disposed = false;

		public event RxIOMessageReceivedDelegate Received;
		public delegate void RxIOMessageReceivedDelegate(RxIOMessage rxIOMessage);

		public event AbortEventHandler Aborted;

		public RxIOMessageFilter(IConfig commConfig, string name, int cobID, int expectedLength)
		{
			this.commConfig = commConfig;
			this.name = name;
			this.cobID = cobID;
			this.expectedLength = expectedLength;
			// Stays attached until Dispose runs.
			commConfig.CanInterface.PackageReceivedUnfiltered += new Can.Delegates.CanIncoming(CanInterface_PackageReceivedUnfiltered);
		}

		private void RaiseAborted(string message)
		{
			if (Aborted != null)
			{
				Aborted(this, new AbortEventArgs(message));
			}
		}

		private void RaiseReceived(RxIOMessage rxIOMessage)
		{
			if (Received != null)
			{
				Received(rxIOMessage);
			}
		}

		#region communication callback evaluation

		// read and evaluate the messages that were received
		private void CanInterface_PackageReceivedUnfiltered(Can.ICanIncoming[] incoming)
		{
			lock(this)
			{
				if (disposed)
					return;
			}
			if (!stopped)
			{
				ICanPackage[] packages = incoming;
				while(true)
				{
					if (inProgress == null)
					{
						inProgress = new RxIOMessage(name, cobID, expectedLength);
					}
					inProgress.Process(packages);
					if (inProgress.Error)
					{
						stopped = true;
						RaiseAborted(inProgress.ErrorMessage);
						return;
					}
					if (inProgress.Complete)
					{
						RaiseReceived(inProgress);
					
						// add the remaining packages
						ICanPackage[] rest = inProgress.GetPackages();
						// Finds where the completed message ended in this batch; with 5 packages
						// ending at index 2, packages 3 and 4 start the next message.
						int i = Array.IndexOf(packages, rest[rest.Length - 1]);
						if (i < packages.Length - 1)
						{
							inProgress = null;
							ICanPackage[] next = new ICanPackage[packages.Length - i - 1];
							Array.Copy(packages, i+1, next, 0, next.Length);
							packages = next;
						} // finished
						else
						{
							inProgress = null;
							return;
						}
					}
					else
						return;
				}
			}
		}

		#endregion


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
				// The flag is set once under the lock; repeat calls return before unsubscribing
				// again.
				lock(this)
				{
					if (disposed)
						return;
					disposed = true;
				}
				if (inProgress != null)
					inProgress.Dispose();
				commConfig.CanInterface.PackageReceivedUnfiltered -= new Can.Delegates.CanIncoming(CanInterface_PackageReceivedUnfiltered);
			}
		}
		#endregion
	}
}
