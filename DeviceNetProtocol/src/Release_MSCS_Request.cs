/*
 * Recognizes a group 2, ID 6 frame of at least five bytes whose second byte carries service code
 * 0x4C, and lays out its bytes for display. Unlike the response classes, it reads raw frame bytes
 * at fixed positions instead of going through a parent DataBitmask: header, service, class,
 * instance, then the release choice.
 */
using System.Resources;
using CommBase.Protocol;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of Release_MSCS_Request.
    /// </summary>
    public class Release_MSCS_Request : IServiceDescription
    {
        #region Private Members

        private IDeviceNetPackage package;

        #endregion //Private Members

        #region Public Static Methods

        /// <summary>
        /// Needs at least five bytes, because GetFields reads indexes 0 through 4.
        /// </summary>
        public static bool Check(IDeviceNetPackage package)
        {
            if ((package.CommPackage.Data.Length < 5 || package.Group != 2) ||
                (package.ID != 0x06))
                return false;

            // The top bit of byte 1 is the request/response flag and is ignored here; only the
            // seven-bit code must equal 0x4C.
            int serviceCode = package.CommPackage.Data[1] & 0x7f;

            if (serviceCode != 0x4c)
                return false;

            return true;
        }

        #endregion //Public Static Methods

        #region IServiceDescription Members

        public Release_MSCS_Request(IDeviceNetPackage package)
        {
            this.package = package;
        }

        /// <summary>
        /// Masks follow the byte order of the raw frame, top byte first: byte 0 splits into frag,
        /// XID and MAC ID; byte 1 into R/R and service; then bytes 2, 3 and 4 each take a full
        /// byte.
        /// </summary>
        public IField[] GetFields()
        {
            return new IField[]
                    {
                        new Field(0x8000000000000000, RM.GetString("field.frag"), ((package.CommPackage.Data[0] >> 7) & 1).ToString(),
						                        string.Empty),
                        new Field(0x4000000000000000, RM.GetString("field.xid"), ((package.CommPackage.Data[0] >> 6) & 1).ToString(),
						                        string.Empty),
                        new Field(0x3f00000000000000, RM.GetString("field.macID"), (package.CommPackage.Data[0] & 0x3f).ToString("X"),
						                        string.Empty),
                        new Field(0x0080000000000000, RM.GetString("field.R/R"), ((package.CommPackage.Data[1] >> 7) & 1).ToString(),
						                        RM.GetString("field.desc.R/R2")),
                        new Field(0x007f000000000000, RM.GetString("field.serviceCode"), (package.CommPackage.Data[1] & 0x7f).ToString("X"),
						                        RM.GetString("field.desc.serviceCode1")),
                        new Field(0xff0000000000, RM.GetString("field.classID"), package.CommPackage.Data[2].ToString("X"),
						                        RM.GetString("field.desc.classID2")),
                        new Field(0xff00000000, RM.GetString("field.instanceID"), package.CommPackage.Data[3].ToString("X"),
						                        RM.GetString("field.desc.instanceID2")),
						new Field(0xff000000, RM.GetString("field.releaseChoice"), package.CommPackage.Data[4].ToString("X"),
						                        string.Empty)						
                    };
        }

        public string Description
        {
            // The same fixed text for every matching frame; no field values are inserted.
            get { return RM.GetString("releaseMSCS"); }
        }



        #endregion
    }
}
