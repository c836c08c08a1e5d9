/*
 * Decodes an explicit request (service code, class, instance and service data) from a DeviceNet
 * frame, after dropping the bits the enclosing sub-protocol owns. Check decides whether a frame
 * qualifies: group 2, ID 4, at least three payload bytes, and the top bit of the first payload
 * byte clear. Every property re-derives the payload from the raw frame through the parent
 * protocol's DataBitmask, so nothing is cached between calls. GetFields and Description format
 * those values for display. The static code-to-name table is also used by ServiceResponse to name
 * response codes.
 */
using System;
using System.Resources;
using CommBase;
using CommBase.Protocol;
using ControlsBase;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of ExplicitInvokeService.
    /// </summary>
    public class ExplicitInvokeService : IServiceDescription
    {
        #region Enums

        /// <summary>
        /// Each value equals the index the static constructor fills in serviceNames, e.g.
        /// Get_Attribute_Single = 0x0E is the slot given "getAttributeSingle".
        /// </summary>
        public enum ServiceCode
        {
            Get_Attributes_All = 0x01,
            Set_Attributes_All = 0x02,
            Reset = 0x05,
            Start = 0x06,
            Stop = 0x07,
            Create = 0x08,
            Delete = 0x09,
            Apply_Attributes = 0x0D,
            Get_Attribute_Single = 0x0E,
            Set_Attribute_Single = 0x10,
            Find_Next_Object_Instance = 0x11,
            ErrorResponse = 0x14,
            Restore = 0x15,
            Save = 0x16,
            NOP = 0x17,
			GetMember = 0x18,
			SetMember = 0x19,
			InsertMember = 0x1A,
			RemoveMember = 0x1B

        };

        #endregion

        #region Static Members

        /// <summary>
        /// Size of the name table. Service yields seven bits (0..0x7F), so codes 32..127 fall
        /// outside the table and get an empty name from ServiceCodeName.
        /// </summary>
        private static int MAX_SERVICES = 32;

        /// <summary>
        /// Localized names indexed directly by service code; filled once by the static constructor.
        /// </summary>
        private static readonly String[] serviceNames;

        #endregion

        #region Private Members

        /// <summary>
        /// Raw frame; every read goes back to its CommPackage.Data.
        /// </summary>
        private IDeviceNetPackage package;
        /// <summary>
        /// Supplies the DataBitmask that selects which bytes of the frame belong to this service.
        /// </summary>
        private ISubProtocol protocol;

        #endregion //Private Members

        #region Static Methods

        /// <summary>
        /// Every slot starts as "reserved" so that unlisted codes such as 0x03 still return a
        /// non-empty name; the known codes are then written over those defaults.
        /// </summary>
        static ExplicitInvokeService()
        {
            serviceNames = new String[MAX_SERVICES];

            for (int i = 0; i < MAX_SERVICES; i++)
                serviceNames[i] = RM.GetString("reserved");

            serviceNames[0x01] = RM.GetString("getAttributesAll");
            serviceNames[0x02] = RM.GetString("setAttributesAll");
            serviceNames[0x05] = RM.GetString("reset");
            serviceNames[0x06] = RM.GetString("start");
            serviceNames[0x07] = RM.GetString("stop");
            serviceNames[0x08] = RM.GetString("create");
            serviceNames[0x09] = RM.GetString("delete");
            serviceNames[0x0D] = RM.GetString("applyAttributes");
            serviceNames[0x0E] = RM.GetString("getAttributeSingle");
            serviceNames[0x0F] = RM.GetString("reserved");
            serviceNames[0x10] = RM.GetString("setAttributeSingle");
            serviceNames[0x11] = RM.GetString("findNextObjectInstance");
            serviceNames[0x14] = RM.GetString("errorResponse");
            serviceNames[0x15] = RM.GetString("restore");
            serviceNames[0x16] = RM.GetString("save");
            serviceNames[0x17] = RM.GetString("nop");
            serviceNames[0x18] = RM.GetString("getMember");
            serviceNames[0x19] = RM.GetString("setMember");
            serviceNames[0x1A] = RM.GetString("insertMember");
            serviceNames[0x1B] = RM.GetString("removeMember");

        }

        /// <summary>
        /// Returns an empty string rather than throwing for codes outside 0..31. Description relies
        /// on that empty result to choose its second format string; for example 0x4B (75) gives an
        /// empty string.
        /// </summary>
        public static string ServiceCodeName(int service)
        {
            if (service < 0 || service >= MAX_SERVICES)
                return String.Empty;

            return serviceNames[service];
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Second payload byte, so the class ID is limited to 8 bits here.
        /// </summary>
        public int Class
        {
            get { return cleanData[1]; }
        }

        public int Instance
        {
            get { return cleanData[2]; }
        }

        /// <summary>
        /// The low seven bits of the first payload byte; bit 7 is the request/response flag. For
        /// example, 0x0E and 0x8E both give 0x0E.
        /// </summary>
        public int Service
        {
            get { return cleanData[0] & 0x7F; }
        }

        /// <summary>
        /// Everything after the service, class and instance bytes. Check guarantees at least three
        /// bytes, so the copy is empty rather than negative-sized when exactly three are present.
        /// </summary>
        public byte[] ServiceData
        {
            get
            {
                byte[] returnVal = new Byte[cleanData.Length - 3];
                Array.Copy(cleanData, 3, returnVal, 0, returnVal.Length);
                return returnVal;
            }
        }

        #endregion //Public Methods

        #region Private Methods

        /// <summary>
        /// Recomputed on every access by masking the raw frame with the parent's DataBitmask, so
        /// each property call repeats the extraction.
        /// </summary>
        private byte[] cleanData
        {
            get { return Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask); }
        }

        #endregion //Private Methods

        #region IServiceDescription Members

        /// <summary>
        /// Check rejects a null protocol. An instance built with a null protocol fails on any
        /// member that reads cleanData.
        /// </summary>
        public ExplicitInvokeService(IDeviceNetPackage package, ISubProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;
        }
        #region ISubProtocol Members

        /// <summary>
        /// Accepts only group 2, ID 4 frames whose masked payload holds at least three bytes and
        /// whose request/response bit is 0. Frames with that bit set are left to ServiceResponse.
        /// </summary>
        public static bool Check(IDeviceNetPackage package, ISubProtocol protocol)
        {
            if (protocol == null)
                return false;

            if ((package.Group != 2 || package.ID != 4) ||
                (Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask).Length < 3))
                return false;

            if ((Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask)[0] & 0x80) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Each mask marks the field's bits in a 64-bit view where the first payload byte fills the
        /// top eight bits: bit 7 of byte 0, the rest of byte 0, byte 1 (class), byte 2 (instance),
        /// then the low five bytes for service data.
        /// </summary>
        public IField[] GetFields()
        {
            return new IField[]
                    {
                        new Field(0x8000000000000000, RM.GetString("field.R/R"), ((cleanData[0] >> 7) & 1).ToString(),
						                        RM.GetString("field.desc.R/R2")),
                        new Field(0x7f00000000000000, RM.GetString("field.serviceCode"), string.Format("{0:X}; {1}", Service, ServiceCodeName(Service)),
						                        RM.GetString("field.desc.serviceCode3")),
                        new Field(0xff000000000000, RM.GetString("field.classID"), Class.ToString("X"),
						                        RM.GetString("field.desc.classID")),
                        new Field(0xff0000000000, RM.GetString("field.instanceID"), Instance.ToString("X"),
						                        RM.GetString("field.desc.instanceID")),
						new Field(0xffffffffff, RM.GetString("field.serviceData"), StringToBinary.ToString(ServiceData),
						                        RM.GetString("field.desc.serviceData"))
                    };
        }

        /// <summary>
        /// Every code from 0 to 31 has a non-empty name ("reserved" at worst), so "invoke1" is used
        /// for those codes. "invoke2" without a name is reached only for codes 32..127.
        /// </summary>
        public string Description
        {
            get
            {
                string serviceName = ServiceCodeName(Service);
                if (serviceName.Length > 0)
                    return string.Format(RM.GetString("invoke1"), serviceName, Service, Class, Instance);
                else
                    return string.Format(RM.GetString("invoke2"), Service, Class, Instance);
            }
        }



        #endregion
   
        #endregion
    }
}
