/*
 * Holds one received CAN frame: its identifier, time, data length and payload, plus the CANopen
 * and DeviceNet results the analyzers attach to it. One constructor builds a remote request that
 * has a length but no payload. The other builds a data frame whose length comes from the payload.
 */
using System;
using CommBase;
using CommBase.Protocol;


namespace CanComm
{
	public class CanIncoming : Can.ICanIncoming
	{
        /// <summary>
        /// A single empty array shared by all remote frames, so their Data is never null.
        /// </summary>
        private static byte[] dummyData = new byte[0];


		/// <summary>
		/// A remote request: len is kept as DLC while Data stays empty.
		/// </summary>
		public CanIncoming(int p_COBID, byte len, DateTime time)
		{
			cobid = p_COBID;
			this.time = time;
			dlc = len;
			rtr = true;
            data = dummyData;
		}


		public CanIncoming(int p_COBID, byte[] data, DateTime time)
		{
			cobid = p_COBID;
			this.data = data;
			// A null payload gives DLC 0 with Data still null. The byte cast wraps longer arrays,
			// e.g. 300 bytes gives 44.
			dlc = (byte)((data != null) ? data.Length : 0);
			this.time = time;
		}
		#region ID
		private uint id;
		public uint ID { get { return id; } set { id = value; } }
		#endregion

		#region Data
		private byte[] data;
		public byte[] Data { get { return data; } }
		private int cobid = 0;
		public int COBID { get { return cobid; } }
		#endregion

		#region Time
		private DateTime time;
		public DateTime Time { get { return time; } set { time = value; } }
		public bool TimeValid { get { return true; } }
		#endregion

		#region RTR
		private bool rtr = false;
		public bool RTR { get { return rtr; } }
		#endregion

		#region DLC
		private byte dlc;
		public byte DLC { get { return dlc; } }
		#endregion

		#region Protocols
		private IPackage protocolPackage;
		public IPackage CanOpen { get { return protocolPackage; } set { protocolPackage = value; } }


		/// <summary>
		///  DeviceNet.
		/// </summary>
		private IPackage deviceNet;
		public IPackage DeviceNet { get { return deviceNet; } set { deviceNet = value; } }
		#endregion

		#region Brush-Index
		public int BrushIndex { get; set; }
		#endregion

		#region Set Protocol
		public void SetCanOpen(IPackage package)
		{
			CanOpen = package;
		}

		public void SetDeviceNet(IPackage package)
		{
			DeviceNet = package;
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Shallow copy that shares the payload array and analyzer results. rtr and dlc are
			// copied explicitly because the constructor derives them from data.
			CanIncoming p = new CanIncoming(cobid, data, time);
			p.rtr = rtr;
			p.dlc = dlc;
			p.protocolPackage = protocolPackage;
			p.deviceNet = deviceNet;
			p.id = id;
			return p;
		}
		#endregion

		public override int GetHashCode()
		{
			// Uses COBID only; Equals requires matching COBID, so equal frames always share a
			// hash.
			return cobid;
		}

		public override bool Equals(object obj)
		{
			CanIncoming other = obj as CanIncoming;
			if (other == null)
				return false;
			// Data uses ==, which compares array references, so two frames with equal bytes in
			// different arrays are not equal.
			return ((Time == other.Time) && (COBID == other.COBID) && (Data == other.Data));
		}
	}
}
