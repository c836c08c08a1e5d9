/*
 * Packet type codes for the main channel. Several names also exist in
 * ControlCommunication.PacketType with other numbers, such as Acknowledge 0x01 here versus 8
 * there. FileTransferRequest 0x32 and FileTransferResponse 0x33 match 50 and 51 there.
 */
namespace QuanoTia
{
    public enum PacketType
    {
        Invalid = 0x00,
        Acknowledge = 0x01,
        StartupFirmware = 0x02,
        StartupRequestFromSysatix = 0x03,
        StartupRequestToSysatix = 0x04,
        FirmwareUpdate = 0x05,
        FirmwareUpdateControlFromSysatix = 0x06,
        FirmwareUpdateControlToSysatix = 0x07,
        ReadWriteValue = 0x08,
        ControlCanCoupler = 0x09,
        SysaTixState = 0x0A,
        SdoRequestControl = 0x0B,
        SdoRequestStatus = 0x0C,
        RealTimeClock = 0x0D,

        Can20aData = 0x14,
        Can20bData = 0x15,

        CouplerState = 0x1E,
        
        SysaTixSidState = 0x28,
        SidState = 0x29,

        FileTransferRequest = 0x32,
        FileTransferResponse = 0x33,
    }
}
