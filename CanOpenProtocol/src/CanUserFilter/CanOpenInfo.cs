using CanOpenProtocol;
using System;

namespace CanUserFilter
{
    public class CanOpenInfo
    {
        /// <summary>
        /// -1 marks a field that does not apply, for example index and sub-index on a PDO or any
        /// field when no package was given.
        /// </summary>
        private int node = -1;
        /// <summary>
        /// CANopen node number
        /// </summary>
        public int Node { get { return node; } }

        private int objectNumber = -1;
        /// <summary>
        /// PDO or SDO number
        /// </summary>
        public int Number { get { return objectNumber; } }

        private int index = -1;
        /// <summary>
        /// Index within object dictionary
        /// </summary>
        public int ObjIndex { get { return index; } }

        private int subIndex = -1;
        /// <summary>
        /// Sub index within object dictionary
        /// </summary>
        public int SubIndex { get { return subIndex; } }

        /// <summary>
        /// Not a CANopen type but to help organize and classify CANopen messages
        /// </summary>
        public enum KindOf
        {
            Unknown                 = 0,
            SdoDownloadInitiateRequest,
            SdoDownloadInitiateConfirm,
            SdoDownloadSegmentRequest,
            SdoDownloadSegmentConfirm,
            SdoUploadInitiateRequest,
            SdoUploadInitiateConfirm,
            SdoUploadSegmentRequest,
            SdoUploadSegmentConfirm,
            SdoAbortTransfer,
            PdoAccess,
            Emergency,
            Nmt,
            Sync,
            TimeStamp,
            NodeguardRequest,
            NodeguardResponse,
            HeartBeat,
            Invalid
        }
        
        private KindOf packageType = KindOf.Unknown;

        public KindOf PackageType { get { return packageType; }  }


        public bool IsSdo
        {
            // The range test depends on enum order: every Sdo member must sit between
            // SdoDownloadInitiateRequest and SdoAbortTransfer, so inserting a new kind inside that
            // span changes this result.
            get { return (packageType >= KindOf.SdoDownloadInitiateRequest && packageType <= KindOf.SdoAbortTransfer); }
       
        }

        public bool IsNodeGuard
        {
            // Heartbeat counts as node guarding here because HeartBeat directly follows the two
            // Nodeguard members; reordering the enum breaks this test.
            get { return (packageType >= KindOf.NodeguardRequest && packageType <= KindOf.HeartBeat); }
        }

        /// <summary>
        /// Create a CANopen info object from any possible CANopen message
        /// </summary>
        /// <param name="pack">Valid interface object to a CANopen message package</param>
        internal CanOpenInfo(ICanOpenPackage pack)
        {
            // A null package leaves every field at -1 and the kind at Unknown instead of throwing.
            if (pack == null)
                return;
            packageType = pack.KindOf;
            node = pack.Node;
            // The Pdo check runs first, so a package matching both types is read as a PDO without
            // index or sub-index.
            if (pack is Pdo)
                objectNumber = ((Pdo)pack).PdoNumber;
            else if ( pack is ISdoPackage)
            {
                objectNumber = ((ISdoPackage)pack).SdoNumber;
                index = ((ISdoPackage)pack).Index;
                subIndex = ((ISdoPackage)pack).Subindex;
            }
        }
    }
}
