/*
 * Maps the SDO status telegram onto the inherited data buffer: the channel byte at offset 3, a
 * 16-bit status at 4–5, a 32-bit SDO error code at 6–9, two 32-bit data counters at 10–13 and
 * 14–17, and the checksum at 18–19, all little-endian. Each enum property is a typed view over a
 * raw underscore field, so both forms write the same bytes. The nested enums list the status and
 * error codes the telegram can carry, and their numeric values are what appears on the wire.
 */
using Tools;

namespace QuanoTia.V02
{
    public class SdoRequestStatusPacket : ValbeVanPacket, IHaveCheckSum, INeedAcknowledge
    {
        public SdoRequestStatusPacket()
            : base(PacketType.SdoRequestStatus)
        {
        }

        public byte _ID
        {
            get => data[3];
            set => data[3] = value;
        }

        /// <summary>
        /// This field identifies this packet and should be established by a matching sequence number
        /// These acknowledge packets are not designed to match the request IDs to a running communication
        /// </summary>
        public SdoChannelEnum SdoChannel
        {
            get => (SdoChannelEnum)_ID;
            set => _ID = (byte)value;
        }

        /// <summary>
        /// Status is held in 16 bits although StatusEnum is int-based; every listed status fits,
        /// the largest being 0xFF12.
        /// </summary>
        public ushort _Status
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 4);
            set => EndianHelpers.SetUInt16LittleEndian(data, 4, value);
        }

        /// <summary>
        /// This field specifies the status of the SDO Channel. The possible states and the returned
        /// values are described below. The statuses whose code begins with Abort are returned to the user
        /// using the message boxes.
        /// </summary>
        public StatusEnum Status
        {
            get => (StatusEnum)_Status;
            set => _Status = (ushort)value;
        }

        public uint _SdoError
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 6);
            set => EndianHelpers.SetUInt32LittleEndian(data, 6, value);
        }

        /// <summary>
        /// The unsigned wire value is cast through int, the enum's underlying type; for example,
        /// 0x05040000 on the wire reads as ProtocolTimeout.
        /// </summary>
        public SdoErrorEnum SdoError
        {
            get => (SdoErrorEnum)(int)_SdoError;
            set => _SdoError = (uint)value;
        }

        /// <summary>
        /// CompleteData and SubmittedData are plain unsigned 32-bit counters, and no relation
        /// between them is enforced here.
        /// </summary>
        public uint CompleteData
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 10);
            set => EndianHelpers.SetUInt32LittleEndian(data, 10, value);
        }

        public uint SubmittedData
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 14);
            set => EndianHelpers.SetUInt32LittleEndian(data, 14, value);
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 18);
            set => EndianHelpers.SetUInt16LittleEndian(data, 18, value);
        }

        /// <summary>
        /// Codes are composed as (class &lt;&lt; 24) + (group &lt;&lt; 16) + detail, giving 32-bit
        /// values whose top byte is 5 for communication errors, 6 for object errors and 8 for
        /// general errors.
        /// </summary>
        public enum SdoErrorEnum : int
        {
            None = 0,

            #region Communication Errors

            GeneralProtocolError = 5 << 24,
            ToggleBitNotAlternated = (5 << 24) + (3 << 16),
            ProtocolTimeout = (5 << 24) + (4 << 16),

            /// <summary>
            /// Example: (5 &lt;&lt; 24) + (4 &lt;&lt; 16) + 1 = 0x05040001, one above
            /// ProtocolTimeout's 0x05040000; the rest of this group counts up from there.
            /// </summary>
            ClientOrServerCommandSpecifierNotValidOrUnknown = (5 << 24) + (4 << 16) + 1,
            InvalidBlockSize = (5 << 24) + (4 << 16) + 2,
            InvalidSequenceNumber = (5 << 24) + (4 << 16) + 3,
            CrcError = (5 << 24) + (4 << 16) + 4,
            OutOfMemory = (5 << 24) + (4 << 16) + 5,

            #endregion Communication Errors

            #region Object Errors

            UnsupportedAccessToObject = (6 << 24) + (1 << 16),
            AttemptToReadAWriteOnlyObject = (6 << 24) + (1 << 16) + 1,
            AttemptToWriteAReadOnlyObject = (6 << 24) + (1 << 16) + 2,
            ObjectDoesNotExistInOBD = (6 << 24) + (2 << 16),
            /// <summary>
            /// The detail part here is written in decimal: 65 is 0x41, so this code is 0x06040041.
            /// </summary>
            ObjectCanNotBeMapped = (6 << 24) + (4 << 16) + 65,
            MappedObjectToLong = (6 << 24) + (4 << 16) + 66,
            GeneralParameterIncompatibility = (6 << 24) + (4 << 16) + 67,
            GeneralInternalIncompatibility = (6 << 24) + (4 << 16) + 71,

            AccessFailedDueHardwareError = (6 << 24) + (6 << 16),

            LengthOfServiceParameterNotMatch = (6 << 24) + (7 << 16) + 16,
            LengthOfServiceParameterTooHigh = (6 << 24) + (7 << 16) + 18,
            LengthOfServiceParameterTooLow = (6 << 24) + (7 << 16) + 19,

            SubIndexDoesNotExist = (6 << 24) + (9 << 16) + 17,

            InvalidValueForParameter = (6 << 24) + (9 << 16) + 48,
            ValueOfParameterTooHigh = (6 << 24) + (9 << 16) + 49,
            ValueOfParameterTooLow = (6 << 24) + (9 << 16) + 50,
            MaximumValueLessThanMinimumValue = (6 << 24) + (9 << 16) + 54,

            ResourceNotAvailable = (6 << 24) + (10 << 16) + 35,

            #endregion Object Errors

            #region General Errors (0x08xx)

            /// <summary>
            /// Codes in this class have no group byte; for example, (8 &lt;&lt; 24) + 32 =
            /// 0x08000020.
            /// </summary>
            GeneralError = 8 << 24,
            DataNotTransfered = (8 << 24) + 32,
            DataNotTransferedLocalControl = (8 << 24) + 33,
            DataNotTransferedDeviceState = (8 << 24) + 34,
            ObjectDictionaryGenerationFails = (8 << 24) + 35,

            #endregion General Errors (0x08xx)

            /// <summary>
            /// int.MaxValue (0x7FFFFFFF) lies above every class built by the shift pattern, so it
            /// cannot collide with any code listed here.
            /// </summary>
            SdoChannelBusy = int.MaxValue
        }

        //Warning: This has to match the definitions in cynelio.c
        public enum StatusEnum : int
        {
            /// <summary>
            /// Values 0–2 describe channel activity, while the finished and abort codes share the
            /// high byte 0xFF and run from 0xFF00 to 0xFF12.
            /// </summary>
            Idle = 0,
            DownloadRunning = 1,
            UploadRunning = 2,
            RequestFinished = 0xFF00, //SSDO_REQUEST_FINISHED
            AbortUser = 0xFF01, //SSDO_ABORT_USER
            AbortSdoFailure = 0xFF02, //SSDO_ABORT_ERROR
            AbortFileExists = 0xFF03, //SSDO_ABORT_FILE_EXISTS
            AbortFileMissing = 0xFF04, //SSDO_ABORT_FILE_MISSING
            AbortFileLengthCorrupted = 0xFF05, //SSDO_ABORT_FILE_LENGTH
            AbortFileWrite = 0xFF06, //SSDO_ABORT_FILE_WRITE
            AbortCreateNotPossible = 0xFF07, //SSDO_ABORT_CREATE
            AbortSetCanControllerMissing = 0xFF08, //SSDO_ABORT_NO_CONFIG
            AbortWrongID = 0xFF09, //SSDO_ABORT_WRONG_ID
            AbortWrongNodeAddressDevice = 0xFF0a, //SSDO_ABORT_DEVADDRESS
            AbortWrongNodeAddressMaster = 0xFF0b, //SSDO_ABORT_MASTERADDRESS
            AbortWrongIndex = 0xFF0c, //SSDO_ABORT_WRONG_INDEX
            AbortWrongSubIndex = 0xFF0d, //SSDO_ABORT_WRONG_SUBINDEX
            AbortMissingDriveLabel = 0xFF0e, //SSDO_ABORT_MISSING_LABEL
            AbortMissingDirectory = 0xFF0f, //SSDO_ABORT_MISSING_DIR
            AbortMissingFilename = 0xFF10, //SSDO_ABORT_MISSING_FILE
            AbortCanInitFailure = 0xFF11, //SSDO_ABORT_CAN_INIT_ERROR
            AbortFileAlreadyInUse= 0xFF12//SSDO_ABORT_FILE_USED
        }
    }
}
