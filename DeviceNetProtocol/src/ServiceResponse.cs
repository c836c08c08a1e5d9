/*
 * Decodes an explicit response from the payload that remains after the parent protocol's
 * DataBitmask. Check accepts group 2, ID 3 frames whose first payload byte has bit 7 set. Service
 * and ResponseData split that payload, and GetFields and Description name the code through
 * ExplicitInvokeService's shared table.
 */
using System;
using System.Text;
using CommBase;
using CommBase.Protocol;
using ControlsBase;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of ServiceResponse.
    /// </summary>
    public class ServiceResponse : IServiceDescription
    {
        #region Private Members

        private IDeviceNetPackage package;
        private ISubProtocol protocol;

        #endregion //Private Members

        #region Private Properties

        /// <summary>
        /// Re-extracted from the raw frame on each access, using the parent's mask.
        /// </summary>
        private byte[] cleanData
        {
            get { return Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask); }
        }

        #endregion //Private Properties

        #region Public Properities

        /// <summary>
        /// Low seven bits of the first payload byte; bit 7 is the response flag that Check
        /// requires.
        /// </summary>
        public int Service
        {
            get { return cleanData[0] & 0x7f; }
        }

        /// <summary>
        /// Check guarantees at least one payload byte, so a one-byte response yields an empty
        /// array.
        /// </summary>
        public byte[] ResponseData
        {
            get
            {
                byte[] returnVal = new byte[cleanData.Length - 1];
                Array.Copy(cleanData, 1, returnVal, 0, returnVal.Length);
                return returnVal;
            }
        }

        #endregion //Public Properties

        #region IServiceDescription Members

        public ServiceResponse(IDeviceNetPackage package, ISubProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;
        }

        /// <summary>
        /// A null parent is rejected here, since the mask comes from it.
        /// </summary>
        public static bool Check(IDeviceNetPackage package, ISubProtocol protocol)
        {
            if (protocol == null)
                return false;

            if ((package.Group != 2 || package.ID != 3) ||
                (Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask).Length < 1))
                return false;

            // Only frames with the request/response bit set count as responses here; a clear bit
            // is left to ExplicitInvokeService.
            if ((Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask)[0] & 0x80) != 0x80)
                return false;

            return true;
        }

        /// <summary>
        /// The data mask 0x00ffffffffffffff covers every byte after the first, matching
        /// ResponseData.
        /// </summary>
        public IField[] GetFields()
        {
            return new IField[]
                    {
                        new Field(0x8000000000000000, RM.GetString("field.R/R"), ((cleanData[0] >> 7) & 1).ToString(),
						                        RM.GetString("field.desc.R/R")),
                        new Field(0x7f00000000000000, RM.GetString("field.serviceCode"), string.Format("{0:X}; {1}", Service, ExplicitInvokeService.ServiceCodeName(Service)),
						                        RM.GetString("field.desc.serviceCode4")),
						new Field(0xffffffffffffff, RM.GetString("field.responseData"), StringToBinary.ToString(ResponseData),
						                        RM.GetString("field.desc.responseData"))
                    };
        }

        /// <summary>
        /// Codes 32 and above, e.g. 0x4B (75), have no table entry and use "serviceResponse2"
        /// without a name.
        /// </summary>
        public string Description
        {
            get
            {
                string serviceName = ExplicitInvokeService.ServiceCodeName(Service);
                if (serviceName.Length > 0)
                    return string.Format(RM.GetString("serviceResponse"), serviceName, Service);
                else
                    return string.Format(RM.GetString("serviceResponse2"), Service);
            }
        }



        #endregion
    }
}
