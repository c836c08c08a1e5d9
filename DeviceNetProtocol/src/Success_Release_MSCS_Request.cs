/*
 * Recognizes a group 2, ID 3 frame whose masked payload starts with service code 0x4C, and shows
 * only its R/R bit and service code. The payload comes from the parent protocol's DataBitmask, and
 * a single byte is enough to match.
 */
using System.Resources;
using CommBase;
using CommBase.Protocol;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of Success_Release_MSCS_Request.
    /// </summary>
    public class Success_Release_MSCS_Request : IServiceDescription
    {
        #region Private Members

        private IDeviceNetPackage package;
        private ISubProtocol protocol;

        #endregion //Private Members

        #region Private Methods

        /// <summary>
        /// Recomputed from the raw frame with the parent's mask each time it is read.
        /// </summary>
        private byte[] cleanData
        {
            get { return Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask); }
        }

        #endregion //Private Methods

        #region IServiceDescription Members

        /// <summary>
        /// Check rejects a null protocol, and every member here reads cleanData through it.
        /// </summary>
        public Success_Release_MSCS_Request(IDeviceNetPackage package, ISubProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;
        }

        /// <summary>
        /// One payload byte suffices, since GetFields reads only cleanData[0].
        /// </summary>
        public static bool Check(IDeviceNetPackage package, ISubProtocol protocol)
        {
            if (protocol == null)
                return false;

            if ((package.Group != 2 || package.ID != 3) ||
                (Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask).Length < 1))
                return false;

            // Bit 7 is masked off, so 0x4C matches with the R/R bit either set or clear.
            int serviceCode = Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask)[0] & 0x7f;

            if (serviceCode != 0x4c)
                return false;

            return true;
        }

        /// <summary>
        /// Both fields come from the first payload byte: bit 7 and the low seven bits.
        /// </summary>
        public IField[] GetFields()
        {
            return new IField[]
                    {
                        new Field(0x8000000000000000, RM.GetString("field.R/R"), ((cleanData[0] >> 7) & 1).ToString(),
						                        RM.GetString("field.desc.R/R")),
                        new Field(0x7f00000000000000, RM.GetString("field.serviceCode"), (cleanData[0] & 0x7f).ToString("X"),
						                        RM.GetString("field.desc.serviceCode1"))
                    };
        }

        public string Description
        {
            // Fixed text; no values from the frame are included.
            get { return RM.GetString("field.successReleaseMSCS"); }
        }



        #endregion
    }
}
