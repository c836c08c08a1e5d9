/*
 * Describes a DeviceNet error response message for display. Check decides whether a received
 * package is one, and an instance then splits its data into labelled fields and a one-line
 * description. Both paths pass the package data through Bitmask.GetData with the sub-protocol's
 * DataBitmask, then read the service byte, the general error code and the additional code. A
 * shared 256-entry table turns the general error code into text; the static constructor fills it
 * once, before any instance or static member runs. GetFields reads three data bytes without a
 * length check, and Check only passes packages that have them.
 */
using System.Resources;
using CommBase;
using CommBase.Protocol;

namespace DeviceNetProtocol
{
    /// <summary>
    /// Description of ErrorResponse.
    /// </summary>
    public class ErrorResponse : IServiceDescription
    {
        #region Private Static Members

        /// <summary>
        /// 256 entries so any general error byte indexes the table without a range check.
        /// </summary>
        private static readonly string[] ErrorCodes;

        #endregion //Private Static Members

        #region Private Members

        /// <summary>
        /// Package being described; all fields and the description are read from its
        /// CommPackage.Data.
        /// </summary>
        private IDeviceNetPackage package;
        /// <summary>
        /// Supplies DataBitmask, which selects the bytes of the raw frame that form the service
        /// data.
        /// </summary>
        private ISubProtocol protocol;

        #endregion //Private Members

        #region Private Methods

        /// <summary>
        /// Recomputed on every access, so each field built in GetFields makes its own
        /// Bitmask.GetData call. Index 0 is the service byte, 1 the general error code and 2 the
        /// additional code.
        /// </summary>
        private byte[] cleanData
        {
            get { return Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask); }
        }

        #endregion //Private Methods

        #region IServiceDescription Members

        /// <summary>
        /// Keeps references only; no data is read until GetFields or Description is used.
        /// </summary>
        public ErrorResponse(IDeviceNetPackage package, ISubProtocol protocol)
        {
            this.package = package;
            this.protocol = protocol;
        }

        static ErrorResponse()
        {
            // Every index from 0x00 to 0xFF is filled below, which keeps lookups by any byte value
            // non-null.
            ErrorCodes = new string[0x100];

            // Codes up to 0x2A get their own labels. The gaps share the single "reserved" key, so
            // they all show the same text.
            ErrorCodes[0x00] = RM.GetString("field.success");
            ErrorCodes[0x01] = RM.GetString("reserved");
            ErrorCodes[0x02] = RM.GetString("errorCodes.resourceUnavailable");
            ErrorCodes[0x03] = RM.GetString("reserved");
            ErrorCodes[0x04] = RM.GetString("errorCodes.pathSegmentError");
            ErrorCodes[0x05] = RM.GetString("errorCodes.pathDestinationUnknown");
            ErrorCodes[0x06] = RM.GetString("reserved");
            ErrorCodes[0x07] = RM.GetString("errorCodes.connectionLost");
            ErrorCodes[0x08] = RM.GetString("errorCodes.serviceNotSupported");
            ErrorCodes[0x09] = RM.GetString("errorCodes.invalidAttributeValue");
            ErrorCodes[0x0a] = RM.GetString("errorCodes.attributeListError");
            ErrorCodes[0x0b] = RM.GetString("errorCodes.alreadyInRequestedMode/state");
            ErrorCodes[0x0c] = RM.GetString("errorCodes.objectStateConflict");
            ErrorCodes[0x0d] = RM.GetString("errorCodes.objectAlreadyExists");
            ErrorCodes[0x0e] = RM.GetString("errorCodes.attributeNotSettable");
            ErrorCodes[0x0f] = RM.GetString("errorCodes.privilegeViolation");
            ErrorCodes[0x10] = RM.GetString("errorCodes.deviceStateConflict");
            ErrorCodes[0x11] = RM.GetString("errorCodes.replyDataTooLarge");
            ErrorCodes[0x12] = RM.GetString("reserved");
            ErrorCodes[0x13] = RM.GetString("errorCodes.notEnoughData");
            ErrorCodes[0x14] = RM.GetString("errorCodes.attributeNotSupported");
            ErrorCodes[0x15] = RM.GetString("errorCodes.tooMuchData");
            ErrorCodes[0x16] = RM.GetString("errorCodes.objectDoesNotExist");
            ErrorCodes[0x17] = RM.GetString("reserved");
            ErrorCodes[0x18] = RM.GetString("errorCodes.nostoredAttributeData");
            ErrorCodes[0x19] = RM.GetString("errorCodes.storeOperationFailure");
            ErrorCodes[0x1a] = RM.GetString("reserved");
            ErrorCodes[0x1b] = RM.GetString("reserved");
            ErrorCodes[0x1c] = RM.GetString("errorCodes.missingAttributeListEntryData");
            ErrorCodes[0x1d] = RM.GetString("errorCodes.invalidAttributeValueList");
            ErrorCodes[0x1e] = RM.GetString("reserved");
            ErrorCodes[0x1f] = RM.GetString("errorCodes.vendorSpecificError");
            ErrorCodes[0x20] = RM.GetString("errorCodes.invalidParameter");

            for (int i = 0x21; i <= 0x26; i++)
                ErrorCodes[i] = RM.GetString("reserved");

            ErrorCodes[0x27] = RM.GetString("errorCodes.unexpectedAttributeInList");
            ErrorCodes[0x28] = RM.GetString("errorCodes.invalidMemberID");
            ErrorCodes[0x29] = RM.GetString("errorCodes.memberNotSettable");
            ErrorCodes[0x2a] = RM.GetString("errorCodes.group2OnlyServerGeneralFailure");
			
			// Codes 0x2B to 0xCF are reserved; 0xD0 to 0xFF get a separate label for object-class
			// and service-specific errors.
			for (int i = 0x2b; i <= 0xCF; i++)
                ErrorCodes[i] = RM.GetString("reserved");
			
			for (int i = 0xD0; i <= 0xFF; i++)
                ErrorCodes[i] = RM.GetString("errorCodes.reservedForObjectClassAndServiceErrors");
        }

        #endregion //IServiceDescription Members
		
		#region Public Static Methods
		
		/// <summary>
		/// Returns false rather than throwing when protocol is null. The group and ID test runs
		/// before any data is inspected.
		/// </summary>
		public static bool Check(IDeviceNetPackage package, ISubProtocol protocol)
        {
            if (protocol == null)
                return false;

            // Only group 2 message ID 3 or group 3 message ID 5 pass; the service code test below
            // then decides the match.
            if (!((package.Group == 2 && package.ID == 3) ||
                  (package.Group == 3 && package.ID == 5)) ||
                (Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask).Length < 3))
                return false;

            // An error response is recognised by service code 0x14, with at least service, general
            // code and additional code bytes present.
            int serviceCode = Bitmask.GetData(package.CommPackage.Data, protocol.DataBitmask)[0] & 0x7f;

            // The 0x7f mask drops the top bit, which GetFields shows as R/R. A service byte of
            // 0x94 and one of 0x14 therefore give the same service code.
            if (serviceCode != (int)ExplicitInvokeService.ServiceCode.ErrorResponse)
                return false;

            return true;
        }
		
		#endregion //Public Static Methods

        #region IServiceDescription Members

        /// <summary>
        /// Returns four fields in a fixed order. Their masks cover bit 63, bits 56 to 62, bits 48
        /// to 55 and bits 40 to 47, matching the R/R bit, service code, general code and additional
        /// code laid over the first three data bytes.
        /// </summary>
        public IField[] GetFields()
        {
            // Example: data 0x94 0x08 0x00 gives R/R 1, service code "14", general code "8: "
            // followed by the table text for 0x08, and additional code "0". Hex output is not
            // zero-padded.
            return new IField[]
                    {
                        new Field(0x8000000000000000, RM.GetString("field.R/R"), ((cleanData[0] >> 7) & 1).ToString(),
						                        RM.GetString("field.desc.R/R")),
                        new Field(0x7f00000000000000, RM.GetString("field.serviceCode"), (cleanData[0] & 0x7f).ToString("X"),
						                        RM.GetString("field.desc.serviceCode6")),
                        new Field(0xff000000000000, RM.GetString("field.generalErrorCode"), cleanData[1].ToString("X") + ": " + 
						                        ErrorCodes[cleanData[1]], RM.GetString("field.desc.generalErrorCode")),
                        new Field(0xff0000000000, RM.GetString("field.additionalCode"), cleanData[2].ToString("X"),
						                        RM.GetString("field.desc.additionalCode"))
                    };
        }

        /// <summary>
        /// Inserts the table text for the general error code and then the additional code byte into
        /// the errorAdditionalCode format string.
        /// </summary>
        public string Description
        {
            // Data[2] is a byte, so the table lookup always stays within the 256 entries. The
            // frame must hold at least four bytes for Data[3] to be read.
            get
            {
                // Reads raw frame bytes 2 and 3 rather than cleanData, assuming one header byte
                // before the service byte.
                return string.Format(RM.GetString("errorAdditionalCode"), ErrorCodes[package.CommPackage.Data[2]], package.CommPackage.Data[3]);
            }
        } 



        #endregion

    }
}
