/*
 * Holds the node settings from a DCF commissioning section and notifies listeners of edits: every
 * public setter except UnknownKeyValues compares the new value with the stored one, returns early
 * when they are equal, and otherwise stores it and raises ChangedEvent with a ChangedEle naming
 * the field. DeviceComissioningReader fills a new instance, DcfReader stores it, and
 * DcfObjectDirectory exposes it. Keys without a field of their own are kept in UnknownKeyValues,
 * whose setter raises no event.
 */
using System;
using Command;

namespace Eds.ObjDir
{
	/// <summary>
	/// Summary description for DeviceComissioning.
	/// </summary>
	public class DeviceComissioning : ObjDirInfo, IUnknownKeyValues
	{
		#region Private member

		/// <summary>
		/// Stored by the constructor and only exposed through the private CP property.
		/// </summary>
		private ICommandProcessor cp;

        /// <summary>
        /// Fields hold type defaults (0, null, false) until a setter runs, so an instance made
        /// without a section, as in DcfReader.CreateObjectDirectory, reports node ID 0.
        /// </summary>
        private byte nodeID;
		private string	nodeName;
		private ushort baudrate;
        private uint netNumber;
        private string networkName;
        private bool canOpenManager;
        private uint lssSerialNumber;
		private string	comment;
		#endregion

		//-------------------------------------------------------------------------------------------
		#region Properties

		private ICommandProcessor CP
		{
			get { return cp; }
		}

		#endregion

		// **************************************************************************************

		#region DeviceComissioningDelegate, DeviceComissioningEventArgs, ChangedEvent

		public delegate void DeviceComissioningDelegate(DeviceComissioning sender, DeviceComissioningEventArgs args);

		/// <summary>
		/// Tells a ChangedEvent handler which single property changed; one event is raised per
		/// changed property.
		/// </summary>
		public class DeviceComissioningEventArgs : EventArgs
		{
			public enum ChangedEle
			{
				NodeID,
				NodeName,
				Baudrate,
                NetNumber,
                NetworkName,
                CanOpenManager,
                LssSerialNumber,
                Comment
			};

			public ChangedEle Changed;

			public DeviceComissioningEventArgs(ChangedEle changed)
			{
				this.Changed = changed;
			}
		}

		/// <summary>
		/// Raised after the new value is stored, so handlers that read the property see the updated
		/// value.
		/// </summary>
		public event DeviceComissioningDelegate ChangedEvent;

		private void RaiseChangedEvent(DeviceComissioningEventArgs args)
		{
			// The null check skips raising when no handler is attached.
			if (ChangedEvent != null) ChangedEvent(this, args);
		}

		#endregion

		
		#region Unknown KeyValues
		/// <summary>
		/// Starts as an empty array rather than null, so an instance not read from a file still has
		/// a usable list.
		/// </summary>
		private KeyValue[] unknownKeyValues = new KeyValue[0];
		#endregion

		//______________________________________________________________________________________

		#region Constructors

		public DeviceComissioning(ICommandProcessor cp)
		{
			this.cp = cp;
		}

		#endregion

		//-------------------------------------------------------------------------------------------
		#region Public Properties

        public byte NodeID
        {
            get { return nodeID; }
            set
            {
                // Equal values return before the event, so assigning the same NodeID twice raises
                // it only once.
                if (value == nodeID) return;
                nodeID = value;
                RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.NodeID));
            }
        }

		public string NodeName
		{
			get { return nodeName; }
			set
			{
				// C# compares strings by value here, so an equal but separate string instance
				// raises no event.
				if (value == nodeName) return;
				nodeName = value;
				RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.NodeName));
			}
		}

		public ushort Baudrate
		{
			get { return baudrate; }
			set
			{
				if (value == baudrate) return;
				baudrate = value;
				RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.Baudrate));
			}
		}

        public uint NetNumber
        {
            get { return netNumber; }
            set
            {
                if (netNumber == value) return;
                netNumber = value;
                RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.NetNumber));
            }
        }

        public string NetworkName
        {
            get { return networkName; }
            set
            {
                if (networkName == value) return;
                networkName = value;
                RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.NetworkName));
            }
        }

        public bool CanOpenManager
        {
            get { return canOpenManager; }
            set
            {
                if (canOpenManager == value) return;
                canOpenManager = value;
                RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.CanOpenManager));
            }
        }

        public uint LssSerialNumber
        {
            get { return lssSerialNumber; }
            set
            {
                if (lssSerialNumber == value) return;
                lssSerialNumber = value;
                RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.LssSerialNumber));
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                // Holds the text DeviceComissioningReader takes from the line reader before the
                // section keys.
                if (comment == value) return;
                comment = value;
                RaiseChangedEvent(new DeviceComissioningEventArgs(DeviceComissioningEventArgs.ChangedEle.Comment));
            }
        }

		#endregion

		//-------------------------------------------------------------------------------------------

		#region IUnknownKeyValue

		public KeyValue[] UnknownKeyValues
		{
			get { return unknownKeyValues; }
			// Replaces the array reference without copying and without raising ChangedEvent.
			set { unknownKeyValues = value; }
		}

		#endregion
	}
}
