/*
 * Finds a working bit rate by cycling an interface through its supported baud rates until any
 * frame arrives. Construction subscribes to the unfiltered receive event and starts a thread that,
 * holding a lock on the interface, sets each rate, goes online, waits ScanTime and goes offline,
 * looping endlessly. The first received frame stops the scan, takes the interface offline and
 * reports the rate then in force through the callback. Dispose runs the same shutdown without
 * reporting.
 */
using System;
using System.Threading;

namespace CanComm {
	public class DetectBaudRate : IDisposable 
	{

		public delegate void DetectedDelegate(ICanInterface canInterface, IBaudRate baudRate);
		DetectedDelegate detected;	

		ICanInterface canInterface;
		Thread detectThread;
		/// <summary>
		/// Milliseconds each rate stays online waiting for traffic before the next one is tried.
		/// </summary>
		int ScanTime = 200;
		bool attached = false;
		AutoResetEvent abortScan = new AutoResetEvent(false);
		bool disposed = false;

		public DetectBaudRate(ICanInterface canInterface, DetectedDelegate detected)
		{
			this.canInterface = canInterface;
			this.detected = detected;
			Attach();
		}
		
		~DetectBaudRate()
		{
			Dispose(false);
		}
		
		void Attach()
		{
			if(attached)
				return;
			canInterface.PackageReceivedUnfiltered +=new Can.Delegates.CanIncoming(canInterface_PackageReceivedUnfiltered);
			attached = true;
			detectThread = new Thread(new ThreadStart(Detect));
			detectThread.Start();
		}

		void Detach()
		{
			abortScan.Set();
			
			if(!attached)
				return;

			if(detectThread!=null)
			{
				detectThread.Abort();
				detectThread = null;
			}

			canInterface.PackageReceivedUnfiltered -= new Can.Delegates.CanIncoming(canInterface_PackageReceivedUnfiltered );
			attached = false;
		}

		void RaiseDetected(ICanInterface canInterface, IBaudRate baudRate)
		{
			if(detected!=null)
				detected(canInterface, baudRate);
		}
		
		void Detect()
		{
			try
			{
				lock(canInterface)
				{
					while(true)
					{
						foreach(IBaudRate baudRate in canInterface.SupportedBaudRates)
						{
							if(abortScan.WaitOne(0, false))
								return;
							canInterface.BaudRate = baudRate;
							canInterface.Online = true;
							// A signal during the wait returns with the interface still online at
							// the current rate, so the frame handler reads the rate that received
							// traffic.
							if(abortScan.WaitOne(this.ScanTime, false))
								return;
							canInterface.Online = false;
						}
					}					
				}
			}
			catch(ThreadAbortException)
			{}
		}

		void canInterface_PackageReceivedUnfiltered(Can.ICanIncoming[] incoming)
		{
			Detach();
			// The empty lock blocks until Detect has left its locked loop, so BaudRate is no
			// longer being changed when it is read below.
			lock(canInterface)
			{
			}
			canInterface.Online = false;
			RaiseDetected(canInterface, canInterface.BaudRate);
		}

		#region IDispoable
		
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		void Dispose(bool disposing)
		{
			if (disposed)
				return;
									
			Detach();

			lock(canInterface)
			{
			}
			canInterface.Online = false;
			abortScan.Close();
			disposed = true;
		}
		#endregion	
	}
	
}
