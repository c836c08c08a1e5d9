/*
 * Decodes the fragmentation byte that follows the parent protocol's bits. Its top two bits give
 * the fragment type and its low six bits the count; for acknowledgements, the next byte holds a
 * status. Given a parent, the constructor locates that byte through the parent's DataBitmask. It
 * then builds its own DataBitmask by clearing 8 bits (16 for an acknowledgement), so deeper layers
 * see only what follows. StreamSegment accepts a continuation frame only when that frame's
 * fragmentation layer is Middle, Last or Ack.
 */
using System;
using System.Collections;
using System.Resources;
using CommBase;
using CommBase.Protocol;

namespace DeviceNetProtocol
{
    public class FragmentationProtocol : ISubProtocol
    {
        #region Public Enums

        /// <summary>
        /// Values 0..3 match the two-bit type field.
        /// </summary>
        public enum Fragment
        {
            First = 0,
            Middle = 1,
            Last = 2,
            Ack = 3,
            Invalid = 4
        }

        /// <summary>
        /// Status byte values. Only 0 and 1 are read as themselves, and any other byte value
        /// becomes Reserved; Invalid stands for "no status available".
        /// </summary>
        public enum Ack
        {
            Success = 0,
            TooMuchData = 1,
            Reserved = 2,
            Invalid = 3
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Needs the byte at the parent's first data-byte index to exist, because Type and Count
        /// read it.
        /// </summary>
        public static bool Check(DeviceNetPackage package, ISubProtocol protocol)
        {
            if (protocol == null)
                return false;
            
			// b is the index of the first byte the parent leaves as data, as computed by
			// Bitmask.FirstByte.
			int b = protocol != null ? Bitmask.FirstByte(protocol.DataBitmask) : 0;
            if (package.CommPackage.Data.Length < b + 1)
                return false;
            
            return true;
        }

        /// <summary>
        /// Without a parent the fragmentation byte is byte 0, so one byte is enough.
        /// </summary>
        public static bool Check(DeviceNetPackage package)
        {
            if (package.CommPackage.Data.Length < 1)
                return false;
            
            return true;
        }

        #endregion

        #region Private Members

        private ISubProtocol protocol;
        private DeviceNetPackage package;
        /// <summary>
        /// These defaults hold for the parentless constructor: byte 0 is the fragmentation byte,
        /// and the data mask excludes only the top byte.
        /// </summary>
        private ulong protocolBitmask = 0xffffffffffffffff;
        private ulong dataBitmask = 0xffffffffffffff;
        private int firstByte = 0;

        #endregion

        #region Constructors

        public FragmentationProtocol(DeviceNetPackage package)
        {
            this.package = package;
        }

        /// <summary>
        /// firstByte must be set before the loop, because the loop bound reads Type, which reads
        /// Data[firstByte]. Bits are counted from the most significant end, hence 63 - i. For
        /// example, if FirstBit returns 8, a non-acknowledgement clears bits 8..15 and turns
        /// 0x00ffffffffffffff into 0x0000ffffffffffff.
        /// </summary>
        public FragmentationProtocol(DeviceNetPackage package, ISubProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;

            if (protocol != null)
            {
                firstByte = Bitmask.FirstByte(protocol.DataBitmask);
                protocolBitmask = protocol.DataBitmask;
                dataBitmask = protocolBitmask;
                int j = Bitmask.FirstBit(protocolBitmask);

                for (int i = j; i < j + ((Type == Fragment.Ack) ? 16 : 8); i++)
                {
                    ulong check = ~(((ulong)1) << (63 - i));
                    dataBitmask &= check;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Invalid and any other value share the "invalid1" text.
        /// </summary>
        public static string AckString(Ack ack)
        {
            switch (ack)
            {
                case Ack.Success:
                    return RM.GetString("field.success");
                case Ack.TooMuchData:
                    return RM.GetString("errorCodes.tooMuchData");
                case Ack.Reserved:
                    return RM.GetString("reserved");
                case Ack.Invalid:
                    return RM.GetString("invalid1");
                default:
                    return RM.GetString("invalid1");
            }
        }

        /// <summary>
        /// Returns Invalid for non-acknowledgement frames, or when no byte follows the
        /// fragmentation byte. Any status byte other than 0 or 1 (e.g. 0x05) reports Reserved.
        /// </summary>
        public Ack AckStatus
        {
            get
            {
                if (Type != Fragment.Ack || package.CommPackage.Data.Length <= firstByte + 1)
                    return Ack.Invalid;

                switch (package.CommPackage.Data[firstByte + 1])
                {
                    case (int)Ack.Success:
                        return Ack.Success;
                    case (int)Ack.TooMuchData:
                        return Ack.TooMuchData;
                    default:
                        return Ack.Reserved;
                }
            }
        }

        private string TypeString
        {
            get
            {
                switch (Type)
                {
                    case Fragment.First:
                        return RM.GetString("type.first");
                    case Fragment.Middle:
                        return RM.GetString("type.middle");
                    case Fragment.Last:
                        return RM.GetString("type.last");
                    case Fragment.Ack:
                        return RM.GetString("type.acknowledge");
                    case Fragment.Invalid:
                        return RM.GetString("invalid1");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Top two bits of the fragmentation byte. For example, 0x85 gives 2 (Last) with count 5.
        /// The two-bit result always hits one of the first four cases.
        /// </summary>
        public Fragment Type
        {
            get
            {
                int v = (package.CommPackage.Data[firstByte] >> 6) & 0x03;
                switch (v)
                {
                    case (int)Fragment.First:
                        return Fragment.First;
                    case (int)Fragment.Middle:
                        return Fragment.Middle;
                    case (int)Fragment.Last:
                        return Fragment.Last;
                    case (int)Fragment.Ack:
                        return Fragment.Ack;
                    default:
                        return Fragment.Invalid;
                }
            }
        }

        /// <summary>
        /// Low six bits, range 0..63.
        /// </summary>
        public int Count
        {
            get { return package.CommPackage.Data[firstByte] & 0x3F; }
        }

        #endregion

        #region ISubProtocol Members

        public string Name
        {
            get { return RM.GetString("fragmentationProtocol"); }
        }

        public ulong ProtocolBitmask
        {
            get { return protocolBitmask; }
        }

        public ulong DataBitmask
        {
            get { return dataBitmask; }
        }

        /// <summary>
        /// For a First fragment, only a count of 0 or 0x3F is accepted; any other count gets
        /// "countTextInvalid" appended to the shown value. The masks are fixed to the top one or
        /// two bytes of the view, whatever firstByte is. The status field is added only when the
        /// status byte is present.
        /// </summary>
        public IField[] GetFields()
        {
            string count = string.Empty;
            if (Type == Fragment.First)
            {
                if (Count != 0x00 && Count != 0x3f)
                    count = RM.GetString("countTextInvalid");
            }

            ArrayList fields = new ArrayList();
            fields.Add(new Field(0xc000000000000000, RM.GetString("field.fragmentType"), ((package.CommPackage.Data[firstByte] >> 6) & 0x03).ToString()
                + "; " + TypeString, string.Empty));
            fields.Add(new Field(0x3f00000000000000, RM.GetString("field.fragmentCount"), (package.CommPackage.Data[firstByte] & 0x3f).ToString() + count, string.Empty));

            if (Type == Fragment.Ack)
            {
                if (package.CommPackage.Data.Length > firstByte + 1)
                {
                    string ackType;
                    switch (package.CommPackage.Data[firstByte + 1])
                    {
                        case (int)Ack.Success:
                            ackType = RM.GetString("status.success");
                            break;
                        case (int)Ack.TooMuchData:
                            ackType = RM.GetString("status.tooMuchData");
                            break;
                        default:
                            ackType = RM.GetString("status.reserved");
                            break;
                    }
                    fields.Add(new Field(0xff000000000000, RM.GetString("field.ackStatus"), string.Format("{0:X}; {1}", package.CommPackage.Data[firstByte + 1], ackType), string.Empty));
                }
            }

            return (IField[])fields.ToArray(typeof(IField));
        }

        public ISubProtocol SubProtocol
        {
            // This layer always ends the chain, so the delegation branch in StreamSegment is not
            // taken and matching frames return true.
            get { return null; }
        }

        /// <summary>
        /// Finds the fragmentation layer in the other frame's chain. A First fragment, or no
        /// fragmentation layer at all, returns false; Middle, Last and Ack frames are accepted.
        /// </summary>
        public bool StreamSegment(CanComm.ICanPackage canPackage)
        {
            DeviceNetPackage package = canPackage.DeviceNet as DeviceNetPackage;

            if (package == null)
                return false;

            ISubProtocol protocol = package.SubProtocol;

            if (protocol == null)
                return false;

            while (protocol != null && !(protocol is FragmentationProtocol))
            {
                protocol = protocol.SubProtocol;
            }

            if (protocol == null)
                return false;

            FragmentationProtocol fp = (FragmentationProtocol)protocol;

            if ((fp.Type == FragmentationProtocol.Fragment.Ack) ||
                (fp.Type == FragmentationProtocol.Fragment.Middle) ||
                (fp.Type == FragmentationProtocol.Fragment.Last))
            {
                if (this.SubProtocol != null)
                    return this.SubProtocol.StreamSegment(canPackage);

                return true;
            }
            else
                return false;
        }

        #endregion

    }
}
