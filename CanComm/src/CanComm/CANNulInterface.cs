/*
 * Stands in for a real adapter whenever none is selected, and is what ActiveCanInterface returns
 * after disposal. It is never online, reports no status entries and no baud rates, and never
 * raises its events. Send reports success without transmitting. Save returns an empty string and
 * Load ignores its input.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using CommBase;
using CanComm;

namespace CanComm
{
	internal class CANNulInterface : ICanInterface
	{
		public CANNulInterface() { }

		#region Events
		public event Can.Delegates.CanOutgoing PackageSent;
		public event Can.Delegates.CanOutgoingError PackageSendError;
		public event Can.Delegates.CanIncoming PackageReceivedUnfiltered;
		public event Can.Delegates.CanStatusChanged CanStatusChanged;
		#endregion

		#region Name and so on
		/// <summary>
		/// The display name comes from the "offline" resource string.
		/// </summary>
		public string Name { get { return RM.GetString("offline"); } }
		public string Manufacturer { get { return string.Empty; } }
		public string Info { get { return string.Empty; } }
		#endregion

		#region Send
		/// <summary>
		/// Returns true without raising PackageSent, so nothing reaches the log or the protocol
		/// queue.
		/// </summary>
		public bool Send(Can.ICanOutgoing package)
		{
			//Otherwise the compiler will complain these events are not used.
			if ((PackageSent != null) && (PackageSendError != null) && (PackageReceivedUnfiltered != null) && (CanStatusChanged != null)) {
				int t = 1;
				if (t == 1) {
				}
			}
			return true;
		}
		#endregion

		#region GetStatus
		public CanStatus[] GetStatus()
		{
			return new CanStatus[0];
		}
		#endregion

		#region GetWarningLevel
		public WarningLevel GetWarningLevel(out string warning)
		{
			warning = String.Empty;
			return WarningLevel.OK;
		}
		#endregion

		#region Reset
		public void Reset()
		{
		}
		#endregion

		#region Detect bitrate

		/// <summary>
		/// Baud rate returned by BaudRate and DetectBaudrate: 0 bps, scan order 0, and setters and
		/// actions that do nothing.
		/// </summary>
		private class BaudRateOffline : IBaudRate
		{
			public string Name { get { return RM.GetString("offline"); } }
			public int Bps { get { return 0; } set { } }
			public uint ScanOrder { get { return 0; } }
            public bool IsUserDefined { get => false; }

			public void Select() { }

			public void Change() { }
		}
		#endregion

		#region Baudrate
		public IBaudRate[] SupportedBaudRates { get { return new IBaudRate[0]; } }
		public IBaudRate BaudRate { get { return new BaudRateOffline(); } set { } }
		public bool Passive { get { return false; } set { } }
		public bool TxEcho { get { return false; } set { } }
		/// <summary>
		/// Always false, so the Active setter never needs to switch the placeholder offline.
		/// </summary>
		public bool Online { get { return false; } set { } }
		#endregion

		#region Save/Load

		public string Save()
		{
			return string.Empty;
		}
		#endregion
        public void Load(string xmlString)
        {}

		#region Controller type

		/// <summary>
		/// Reports every controller type as supported and active; assignments are ignored.
		/// </summary>
		public bool CAN20B
		{
			get { return true; }
		}
		public bool CAN20AoB
		{
			get { return true; }
		}
		public bool CAN20AuB
		{
			get { return true; }
		}
		public bool CAN20Aactive
		{
			get { return true; }
			set { return; }
		}
		public bool CAN20Bactive
		{
			get { return true; }
			set { return; }
		}
		#endregion

		#region BaudrateDetection
		/// <summary>
		/// Returns the offline rate whatever the timeout, matching BaudrateDetectionCapable
		/// returning false.
		/// </summary>
		public IBaudRate DetectBaudrate(int timeout)
		{
			return new BaudRateOffline();
		}
		public bool BaudrateDetectionCapable()
		{
			return false;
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
			if (disposing) {
			}
		}

		#endregion

		#region ISerializable Members

		protected CANNulInterface(SerializationInfo info, StreamingContext context)
		{
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Has no state, so a clone is just a new instance.
		/// </summary>
		public object Clone()
		{
			return new CANNulInterface();
		}

		#endregion

	}
}
