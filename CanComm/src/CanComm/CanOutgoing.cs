/*
 * Represents one outgoing CAN frame: an identifier, a payload or remote-request length, a send
 * time and attached protocol decodings. Data frames copy the caller's payload, remote frames carry
 * only a length, and a third constructor takes another ICanOutgoing's fields. Clone copies the
 * time and Equals compares it.
 */
using System;
using System.Linq;

using CommBase;
using CommBase.Protocol;

using Can;

namespace CanComm
{
    public class CanOutgoing : Can.ICanOutgoing
    {
        private uint id;

        protected string name = string.Empty;

        protected int cobid;
        protected byte[] data;
        protected bool rtr;
        /// <summary>
        /// Defaults to 8 for data frames. The payload constructor does not take it from the payload
        /// length, so a 3-byte payload still reports 8.
        /// </summary>
        protected byte dlc = 8;

        private bool timeValid;
        private DateTime time = DateTime.Now;

        private IPackage protocolPackage;
        private IPackage deviceNet;

        public CanOutgoing(string name, int cobid, byte[] data)
        {
            this.name = name;
            this.cobid = cobid;
            if (data != null)
            {
                // Copying keeps later changes to the caller's array out of this frame; a null
                // payload leaves data null.
                this.data = new byte[data.Length];
                Array.Copy(data, this.data, data.Length);
            }
        }

        public CanOutgoing(string name, int cobid, byte dlc)
        {
            rtr = true;
            this.name = name;
            this.cobid = cobid;
            this.dlc = dlc;
        }

        public CanOutgoing(ICanOutgoing package)
        {
            name = package.Name;
            cobid = package.COBID;
            // Unlike the payload constructor, this keeps the array reference the source returns
            // instead of copying it.
            data = package.Data;
            rtr = package.RTR;
            dlc = package.DLC;
        }

        public uint ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
        }

        public int COBID => cobid;
        public byte[] Data => data;
        public bool RTR => rtr;
        public byte DLC => dlc;

        public DateTime Time
        {
            get { return time; }
            set
            {
                time = value;
                // Only this setter marks the time valid, so the construction-time default reads as
                // not valid.
                timeValid = true;
            }
        }

        public bool TimeValid => timeValid;

        public IPackage CanOpen
        {
            get { return protocolPackage; }
            set { protocolPackage = value; }
        }

        public IPackage DeviceNet
        {
            get { return deviceNet; }
            set { deviceNet = value; }
        }

        public int BrushIndex { get; set; }

        public void SetCanOpen(IPackage package)
        {
            CanOpen = package;
        }

        public void SetDeviceNet(IPackage package)
        {
            DeviceNet = package;
        }

        public object Clone()
        {
            // Going through the payload constructor gives the clone its own copy of the data. The
            // fields below then overwrite that constructor's rtr and dlc defaults.
            var package = new CanOutgoing(name, cobid, data);

            package.rtr = rtr;
            package.dlc = dlc;
            package.protocolPackage = protocolPackage;
            package.deviceNet = deviceNet;
            package.id = id;
            package.time = time;
            package.timeValid = timeValid;
            return package;
        }

        public override int GetHashCode()
        {
            // Equal frames always share a COBID, so hashing on it alone stays consistent with
            // Equals.
            return cobid;
        }

        public override bool Equals(object obj)
        {
            CanOutgoing package = (obj as CanOutgoing);
            if (package == null)
                return false;
            return Time == package.Time && COBID == package.COBID &&
                (Data == package.Data || (Data != null && package.Data != null && Data.SequenceEqual(package.Data)));
        }
    }
}
