/*
 * Recognizes explicit-messaging frames by group and ID, and decodes their first data byte into a
 * fragment flag, an XID bit and a six-bit MAC ID. When the fragment flag is set, SubProtocol hands
 * the following bits to a new FragmentationProtocol, whose masks are derived from this layer's
 * DataBitmask. StreamSegment compares this frame's header with the explicit layer found in another
 * frame's protocol chain, to decide whether that frame continues the same fragmented message.
 */
using System;
using System.Resources;
using CommBase.Protocol;
using CanComm;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of ExplicitMessagingProtocol.
    /// </summary>
    public class ExplicitMessagingProtocol : ISubProtocol
    {
        #region Private Members

        private DeviceNetPackage package;
        private byte[] data;

        #endregion //Private Members

        #region Public Static Methods

        /// <summary>
        /// Needs at least the header byte. Accepts group 2 with IDs 3, 4 or 6, and group 3 with IDs
        /// 5 or 6.
        /// </summary>
        public static bool Check(DeviceNetPackage package)
        {
            if (package.CommPackage.Data.Length < 1)
                return false;

            return (package.Group == 2 && (package.ID == 3 || package.ID == 4 || package.ID == 6)) ||
                    (package.Group == 3 && (package.ID == 5 || package.ID == 6));
        }

        #endregion //Public Static Methods

        #region ISubProtocol Members


        public ExplicitMessagingProtocol(DeviceNetPackage package)
        {
            this.package = package;

            // Check guarantees at least one byte, so len is at least zero; the copy skips the
            // header byte.
            int len = package.CommPackage.Data.Length - 1;
            data = new byte[len];
            Array.Copy(package.CommPackage.Data, 1, data, 0, len);
        }

        public string Name
        {
            get { return RM.GetString("explicitMessagingProtocol"); }
        }

        /// <summary>
        /// This layer claims every bit of the 64-bit view.
        /// </summary>
        public ulong ProtocolBitmask
        {
            get { return 0xffffffffffffffff; }
        }

        /// <summary>
        /// Clears the top byte (the header byte), so layers that mask with it start at the second
        /// data byte.
        /// </summary>
        public ulong DataBitmask
        {
            get { return 0xffffffffffffff; }
        }

        /// <summary>
        /// Bit 7 of the header. For example, header 0xC5 gives Frag 1, XID 1 and MacID 5.
        /// </summary>
        private int Frag
        {
            get
            {
                return (package.CommPackage.Data[0] & 0x80) >> 7;
            }
        }

        private int XID
        {
            get
            {
                return (package.CommPackage.Data[0] & 0x40) >> 6;
            }
        }

        /// <summary>
        /// Low six bits, range 0..63, shown in hex.
        /// </summary>
        private int MacID
        {
            get
            {
                return package.CommPackage.Data[0] & 0x3f;
            }
        }

        public IField[] GetFields()
        {
            return new IField[]
                {
                    new Field(0x8000000000000000, RM.GetString("field.frag"), Frag.ToString(), string.Empty),
                    new Field(0x4000000000000000, RM.GetString("field.xid"), XID.ToString(), string.Empty),
                    new Field(0x3f00000000000000, RM.GetString("field.macID"), MacID.ToString("X"), string.Empty)
                };
        }

        /// <summary>
        /// Builds a new FragmentationProtocol on every access, and only when the fragment bit is
        /// set and FragmentationProtocol.Check passes. Otherwise the chain ends at this layer with
        /// null.
        /// </summary>
        public ISubProtocol SubProtocol
        {
            get
            {
                if ((package.CommPackage.Data[0] & 0x80) == 0x80)
                {
                    if (FragmentationProtocol.Check(package, this))
                        return new FragmentationProtocol(package, this);
                }
                return null;
            }
        }

        /// <summary>
        /// Walks the other frame's sub-protocol chain until it finds its explicit-messaging layer,
        /// and gives up with false if there is none.
        /// </summary>
        public bool StreamSegment(ICanPackage canPackage)
        {
            DeviceNetPackage package = canPackage.DeviceNet as DeviceNetPackage;
            ISubProtocol protocol = package.SubProtocol;
            while (protocol != null && !(protocol is ExplicitMessagingProtocol))
            {
                protocol = protocol.SubProtocol;
            }
            if (protocol == null)
                return false;

            ExplicitMessagingProtocol emp = (ExplicitMessagingProtocol)protocol;

            // Both frames must be fragmented and carry the same XID and MAC ID; any mismatch means
            // the other frame belongs to a different message.
            if ((this.Frag != 1) || (emp.Frag != this.Frag) ||
                emp.XID != this.XID || emp.MacID != this.MacID)
                return false;

            // If this frame has a fragmentation layer, that layer decides the result from the
            // other frame's fragment type.
            if (this.SubProtocol != null)
                return this.SubProtocol.StreamSegment(canPackage);

            return true;
        }
        #endregion //ISubProtocol Members
    }
}
