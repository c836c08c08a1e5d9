/*
 * Produces the text for a fragment acknowledgement from its FragmentationProtocol: the fragment
 * count, plus the status name when the status is not Success. It has no fields of its own;
 * GetFields yields null.
 */
using System;
using System.Text;
using CommBase.Protocol;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of FragmentAck.
    /// </summary>
    public class FragmentAck : IServiceDescription
    {
        #region Private Members

        private IDeviceNetPackage package;
        private FragmentationProtocol protocol;

        #endregion //Private Members

        /// <summary>
        /// The protocol must be the fragmentation layer of an acknowledgement frame, since
        /// Description reads its Count and AckStatus.
        /// </summary>
        public FragmentAck(IDeviceNetPackage package, FragmentationProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;
        }


        #region IServiceDescription Members

        public IField[] GetFields()
        {
            return null;
        }

        public string Description
        {
            get
            {
                // AckStatus also returns Invalid when the frame is not an acknowledgement or has
                // no status byte, so those cases take the "ack2" branch together with the Invalid
                // text.
                if (protocol.AckStatus == FragmentationProtocol.Ack.Success)
                    return string.Format(RM.GetString("ack"), protocol.Count);
                else
                    return string.Format(RM.GetString("ack2"), protocol.Count,
                                                    FragmentationProtocol.AckString(protocol.AckStatus));

            }
        }

        #endregion
    }
}
