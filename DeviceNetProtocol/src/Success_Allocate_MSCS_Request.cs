/*
 * Recognizes a group 2, ID 3 frame whose masked payload holds at least two bytes and whose first
 * byte carries service code 0x4B. It shows the R/R bit and service code, then splits the second
 * byte into a reserved high nibble and a message body format low nibble. Bit 7 is not tested, so
 * the R/R flag is displayed but not enforced by Check.
 */
using System.Resources;
using CommBase;
using CommBase.Protocol;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of Success_Allocate_MSCS_Request.
    /// </summary>
    public class Success_Allocate_MSCS_Request : IServiceDescription
    {
        #region Private Members

        private IDeviceNetPackage package;
        private ISubProtocol protocol;

        #endregion //Private Members

        #region Private Methods

        /// <summary>
        /// Payload after the parent protocol's bits, rebuilt from the raw frame on every read.
        /// </summary>
        private byte[] cleanData
        {
            get { return Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask); }
        }

        #endregion //Private Methods

        #region IServiceDescription Members

        /// <summary>
        /// Check rejects a null protocol; cleanData needs it to be non-null.
        /// </summary>
        public Success_Allocate_MSCS_Request(IDeviceNetPackage package, ISubProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;
        }

        /// <summary>
        /// Requires two payload bytes, because GetFields reads cleanData[1].
        /// </summary>
        public static bool Check(IDeviceNetPackage package, ISubProtocol protocol)
        {
            if (protocol == null)
                return false;

            if ((package.Group != 2 || package.ID != 3) ||
                 (Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask).Length < 2))
                return false;

            // Only the low seven bits are compared, so payload bytes 0x4B and 0xCB both match.
            int serviceCode = Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask)[0] & 0x7f;

            if (serviceCode != 0x4b)
                return false;

            return true;
        }

        /// <summary>
        /// Second byte, e.g. 0x03, shows as reserved 0 and message body format 3.
        /// </summary>
        public IField[] GetFields()
        {
            return new IField[]
                    {
                        new Field(0x8000000000000000, RM.GetString("field.R/R"), ((cleanData[0] >> 7) & 1).ToString(),
						                        RM.GetString("field.desc.R/R")),
                        new Field(0x7f00000000000000, RM.GetString("field.serviceCode"), (cleanData[0] & 0x7f).ToString("X"),
						                        RM.GetString("field.desc.serviceCode5")),
                        new Field(0x00f0000000000000, RM.GetString("field.reserved"), ((cleanData[1] >> 4) & 0xf).ToString("X"),
						                        RM.GetString("field.desc.reserved")),
                        new Field(0x000f000000000000, RM.GetString("field.actualMsgBodyFormat"), (cleanData[1] & 0xf).ToString("X"),
						                        RM.GetString("field.desc.actualMsgBodyFormat")),
                    };
        }

        public string Description
        {
            // The same fixed text for every matching frame.
            get { return RM.GetString("field.successAllocateMSCS"); }
        }



        #endregion
    }
}
